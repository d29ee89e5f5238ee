/*
 * Describes one USB interface by FTDI serial number, display name and last used baud rate, and
 * persists these as child elements of an XML element. Two descriptions are equal when their serial
 * numbers match; name and baud rate play no part in equality or hashing.
 */
using System;
using System.Xml.Linq;
using MidaRo.Infrastructure;

namespace MidaRo.VehicleInterfaceWrappers.ELM327
{
    public class OBDLinkSXInterfaceDescription : IVehicleInterfaceDescription, IXmlPersistable
    {
        /// <summary>
        /// The start of the FTDI device description of an OBDLink SX.
        /// </summary>
        public const string OBDLinkSXDevicePrefix = "OBDLink SX";

        public OBDLinkSXInterfaceDescription(XElement element)
        {
            this.LoadFromXml(element);
        }

        public OBDLinkSXInterfaceDescription(string name, string serialNumber)
        {
            this.SetName(name);
            this.SetSerialNumber(serialNumber);
        }

        public string Name
        {
            get
            {
                return this._name;
            }
        }

        private void SetName(string name)
        {
            this._name = name;
        }

        public string SerialNumber
        {
            get
            {
                return this._serialNumber;
            }
        }

        private void SetSerialNumber(string serialNumber)
        {
            this._serialNumber = serialNumber;
        }

        public string Vendor
        {
            get
            {
                return "ELM327";
            }
        }

        public VehicleInterfaceType InterfaceType
        {
            get
            {
                return VehicleInterfaceType.USB;
            }
        }

        public int LastBaudRate
        {
            get
            {
                return this._lastBaudRate;
            }

            set
            {
                this._lastBaudRate = value;
            }
        }

        public void LoadFromXml(XElement element)
        {
            this.SetSerialNumber((string)element.Element("SerialNumber"));
            this.SetName((string)element.Element("Name"));
            // A missing LastBaudRate element loads as 0. Missing SerialNumber or Name elements
            // load as null through the explicit string conversion.
            this.LastBaudRate = (int?)element.Element("LastBaudRate") ?? 0;
        }

        public void SaveToXml(XElement element)
        {
            // Writes the same three element names that LoadFromXml reads, so a saved description
            // loads back. A null serial number or name removes that element instead of writing an
            // empty one, and it then loads back as null.
            element.SetElementValue("SerialNumber", this.SerialNumber);
            element.SetElementValue("Name", this.Name);
            element.SetElementValue("LastBaudRate", this.LastBaudRate);
        }

        public override bool Equals(object obj)
        {
            if (obj is OBDLinkSXInterfaceDescription)
            {
                return (obj as OBDLinkSXInterfaceDescription).SerialNumber == this.SerialNumber;
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// Hashes the serial number, as Equals compares it, so equal descriptions hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return this.SerialNumber != null ? this.SerialNumber.GetHashCode() : 0;
        }

        /// <summary>
        /// Shows the name, which is null when the XML held no Name element.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }

        private string _name;

        private string _serialNumber;

        private int _lastBaudRate;
    }
}
