/*
 * Describes one J2534 pass-thru driver, read either from its registry key or from saved XML, and
 * written back to XML with the same three fields. Identity rests on the DLL path alone, so Equals
 * and GetHashCode agree, and a description restored from XML matches the one found in the registry
 * for the same driver.
 */
using System.Xml.Linq;
using Microsoft.Win32;
using MidaRo.Infrastructure;

namespace MidaRo.VehicleInterfaceWrappers.J2534
{
    /// <summary>
    /// A pass-thru driver as registered under HKLM\Software\PassThruSupport.04.04\&lt;device&gt;:
    /// the values Name, Vendor and FunctionLibrary (the driver DLL). Two descriptions are equal
    /// when they name the same driver DLL.
    /// </summary>
    public class J2534InterfaceDescription : IVehicleInterfaceDescription, IXmlPersistable
    {
        /// <summary>
        /// A missing registry value leaves the property null, because GetValue returns null for an
        /// absent name and casting null to string keeps it null.
        /// </summary>
        public J2534InterfaceDescription(RegistryKey deviceKey)
        {
            Name = (string)deviceKey.GetValue("Name");
            Vendor = (string)deviceKey.GetValue("Vendor");
            DLLPath = (string)deviceKey.GetValue("FunctionLibrary");
        }

        public J2534InterfaceDescription(XElement element)
        {
            LoadFromXml(element);
        }

        public string Name { get; private set; }

        public string Vendor { get; private set; }

        public string DLLPath { get; private set; }

        /// <summary>
        /// Every J2534 driver is reported as USB.
        /// </summary>
        public VehicleInterfaceType InterfaceType
        {
            get { return VehicleInterfaceType.USB; }
        }

        public void LoadFromXml(XElement element)
        {
            Name = (string)element.Element("Name");
            Vendor = (string)element.Element("Vendor");
            DLLPath = (string)element.Element("DLLPath");
        }

        public void SaveToXml(XElement element)
        {
            element.SetElementValue("Name", Name);
            element.SetElementValue("Vendor", Vendor);
            element.SetElementValue("DLLPath", DLLPath);
        }

        public override bool Equals(object obj)
        {
            var other = obj as J2534InterfaceDescription;
            // An object of any other type falls back to the base Equals, which is reference
            // equality.
            return other != null ? other.DLLPath == DLLPath : base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // A null path hashes to 0, which keeps two descriptions with null paths equal and
            // hashed alike.
            return DLLPath != null ? DLLPath.GetHashCode() : 0;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
