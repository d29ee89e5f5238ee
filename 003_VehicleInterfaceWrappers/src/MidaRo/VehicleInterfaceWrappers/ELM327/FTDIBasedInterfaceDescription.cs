using System.Xml.Linq;
using MidaRo.Infrastructure;
namespace MidaRo.VehicleInterfaceWrappers.ELM327;

/// <summary>
///  Represents description of an FTDI-based interface. Those chips have unique
///  serial numbers assigned, and the description itself consists of the name and serial number.
///  Last used baud rate is also persisted here in order to use the same configuration, when the same interface is connected the next time.
/// </summary>
public abstract class FTDIBasedInterfaceDescription : IVehicleInterfaceDescription, IXmlPersistable
{
    #region Members

    private string m_name;
    private string m_serialNumber;
    private int m_lastBaudRate;

    #endregion

    /// <summary>
    /// Instantiates the object from its XML representation.
    /// </summary>
    /// <param name="element">Element to load from.</param>
    public FTDIBasedInterfaceDescription(XElement element)
    {
        // Fields are filled only from the element; a missing child leaves the matching value null,
        // or zero for the baud rate.
        LoadFromXml(element);
    }

    /// <summary>
    /// Instantiates a new description.
    /// </summary>
    /// <param name="name">Reported device name.</param>
    /// <param name="serialNumber">Device serial number.</param>
    public FTDIBasedInterfaceDescription(string name, string serialNumber)
    {
        Name = name;
        SerialNumber = serialNumber;
    }

    public string Name
    {
        get { return m_name; }
        private set { m_name = value; }
    }
    public string SerialNumber
    {
        get { return m_serialNumber; }
        private set { m_serialNumber = value; }
    }
    public abstract string Vendor { get; }
    public VehicleInterfaceType InterfaceType
    {
        get { return VehicleInterfaceType.USB; }
    }
    public int LastBaudRate
    {
        get { return m_lastBaudRate; }
        set { m_lastBaudRate = value; }
    }
    public void LoadFromXml(XElement element)
    {
        // Missing elements read as null through the explicit string conversion, so a partial
        // record still loads.
        SerialNumber = (string)element.Element(Elements.SerialNumber);
        Name = (string)element.Element(Elements.DeviceName);
        // Read as nullable so an absent or older record yields 0 instead of throwing; 0 means no
        // baud rate was stored yet.
        int? lastBaudRate = (int?)element.Element(Elements.LastBaudRate);
        LastBaudRate = lastBaudRate.GetValueOrDefault();
    }
    public void SaveToXml(XElement element)
    {
        // SetElementValue adds or replaces each child, so saving twice into the same element never
        // duplicates entries.
        element.SetElementValue(Elements.SerialNumber, SerialNumber);
        element.SetElementValue(Elements.DeviceName, Name);
        element.SetElementValue(Elements.LastBaudRate, LastBaudRate);
    }
    /// <summary>
    /// Identity is the serial number alone, so the same adapter matches its stored description even
    /// if its name differs.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj is FTDIBasedInterfaceDescription)
        {
            return (obj as FTDIBasedInterfaceDescription).SerialNumber == SerialNumber;
        }
        return base.Equals(obj);
    }
    public override int GetHashCode()
    {
        // Must stay consistent with Equals; two null serials compare equal and both hash to 0.
        return SerialNumber != null ? SerialNumber.GetHashCode() : 0;
    }
    public override string ToString()
    {
        return Name;
    }
}
