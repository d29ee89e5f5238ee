/*
 * Lists FTDI devices from FtdiDeviceLocator whose description exactly equals one of the names a
 * subclass allows, and builds an interface description for each match through the subclass's
 * factory method, in the locator's order.
 */
using System.Collections.Generic;
using System.Linq;
using FTD2XX_NET;
namespace MidaRo.VehicleInterfaceWrappers.ELM327;

public abstract class FTDIDeviceNameEnumerator : IVehicleInterfaceEnumerator
{
    protected abstract IEnumerable<string> AllowedDeviceNames { get; }
    protected abstract IVehicleInterfaceDescription GetVehicleInterfaceDescription(FTDI.FT_DEVICE_INFO_NODE device);
    public IEnumerable<IVehicleInterfaceDescription> EnumerateInterfaces()
    {
        try
        {
            List<IVehicleInterfaceDescription> retVal = new List<IVehicleInterfaceDescription>();
            var enumerator = FtdiDeviceLocator.GetDevices()
                .Where(_ => AllowedDeviceNames.Contains(_.Description))
                .GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    var description = enumerator.Current;
                    retVal.Add(GetVehicleInterfaceDescription(description));
                }
            }
            finally
            {
                enumerator.Dispose();
            }
            return retVal;
        }
        catch { }
        // Reached only when something in the try block throws, including the subclass factory; any
        // list built so far is dropped and callers get an empty sequence.
        return Enumerable.Empty<IVehicleInterfaceDescription>();
    }
}
