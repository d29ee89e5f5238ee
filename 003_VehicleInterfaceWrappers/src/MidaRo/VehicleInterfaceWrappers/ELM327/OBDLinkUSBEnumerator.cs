/*
 * Keeps FTDI devices whose description is one of two fixed names and describes each as an
 * OBDLinkUSBInterfaceDescription built from the reported description and serial number.
 */
using System.Collections.Generic;
using FTD2XX_NET;
namespace MidaRo.VehicleInterfaceWrappers.ELM327;

public class OBDLinkUSBEnumerator : FTDIDeviceNameEnumerator
{
    protected override IEnumerable<string> AllowedDeviceNames
    {
        get { return new[] { "OBDLink SX USB", "OBDLink LX Bluetooth" }; }
    }
    protected override IVehicleInterfaceDescription GetVehicleInterfaceDescription(FTDI.FT_DEVICE_INFO_NODE device)
    {
        return new OBDLinkUSBInterfaceDescription(device.Description, device.SerialNumber);
    }
}
