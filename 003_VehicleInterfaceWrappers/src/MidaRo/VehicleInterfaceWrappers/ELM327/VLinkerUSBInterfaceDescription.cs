/*
 * FTDI-based description whose vendor comes from ELM327Constants.VGateVendor; equality still
 * compares serial numbers alone, so it equals any FTDI description sharing that serial.
 */
using System.Xml.Linq;
namespace MidaRo.VehicleInterfaceWrappers.ELM327;

public class VLinkerUSBInterfaceDescription : FTDIBasedInterfaceDescription
{
    public VLinkerUSBInterfaceDescription(XElement element)
        : base(element)
    {
    }

    public VLinkerUSBInterfaceDescription(string name, string serialNumber)
        : base(name, serialNumber)
    {
    }

    public override string Vendor
    {
        get { return ELM327Constants.VGateVendor; }
    }
}
