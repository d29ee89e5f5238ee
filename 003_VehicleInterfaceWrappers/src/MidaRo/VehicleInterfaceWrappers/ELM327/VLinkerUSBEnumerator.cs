/*
 * Keeps only FTDI devices whose description equals ELM327Constants.VLinkerOBDDeviceName and wraps
 * each in a VLinkerUSBInterfaceDescription built from its description and serial number.
 */
using System.Collections.Generic;
using FTD2XX_NET;
namespace MidaRo.VehicleInterfaceWrappers.ELM327;

public class VLinkerUSBEnumerator : FTDIDeviceNameEnumerator
{
    protected override IEnumerable<string> AllowedDeviceNames
    {
        get { return new[] { ELM327Constants.VLinkerOBDDeviceName }; }
    }
    protected override IVehicleInterfaceDescription GetVehicleInterfaceDescription(FTDI.FT_DEVICE_INFO_NODE device)
    {
        return new VLinkerUSBInterfaceDescription(device.Description, device.SerialNumber);
    }
}
