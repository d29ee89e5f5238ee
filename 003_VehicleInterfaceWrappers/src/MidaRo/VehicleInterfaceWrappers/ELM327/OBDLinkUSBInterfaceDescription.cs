/*
 * FTDI-based description with a fixed vendor string; name, serial number, baud rate, XML
 * persistence and serial-number equality all come from the base class.
 */
using System.Xml.Linq;
namespace MidaRo.VehicleInterfaceWrappers.ELM327;

public class OBDLinkUSBInterfaceDescription : FTDIBasedInterfaceDescription
{
    public OBDLinkUSBInterfaceDescription(XElement element)
        : base(element)
    {
    }

    public OBDLinkUSBInterfaceDescription(string name, string serialNumber)
        : base(name, serialNumber)
    {
    }

    public override string Vendor
    {
        get { return "ScanTool"; }
    }
}
