/*
 * Lists the FTDI devices whose description starts with the OBDLink SX prefix and wraps each
 * device's description and serial number in an interface description.
 */
namespace MidaRo.VehicleInterfaceWrappers.ELM327
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using FTD2XX_NET;

    public class OBDLinkSXEnumerator : IVehicleInterfaceEnumerator
    {
        public IEnumerable<IVehicleInterfaceDescription> EnumerateInterfaces()
        {
            try
            {
                var obdSxInterfaces
                    = new List<OBDLinkSXInterfaceDescription>();

                FTDI.FT_DEVICE_INFO_NODE[] ftd2xxDevices = FtdiDeviceLocator.GetDevices();

                // The prefix match ignores case using the current culture's casing rules.
                var obdSxFtd2xxDevices
                    = ftd2xxDevices.Where(device =>
                         device.Description.StartsWith(
                                                OBDLinkSXInterfaceDescription.OBDLinkSXDevicePrefix, 
                                                StringComparison.CurrentCultureIgnoreCase));

                foreach (var node in obdSxFtd2xxDevices)
                {
                    obdSxInterfaces.Add(new OBDLinkSXInterfaceDescription(node.Description,
                                                                                  node.SerialNumber));
                }

                return obdSxInterfaces;
            }
            catch { }

            // Reached only after an exception was swallowed; any entries added before the failure
            // are discarded and an empty sequence is returned.
            return Enumerable.Empty<IVehicleInterfaceDescription>();
        }
    }
}
