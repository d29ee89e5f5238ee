using System;
using System.Collections.Generic;
using System.Linq;
using MidaRo.VehicleInterfaceWrappers.ELM327;
using MidaRo.VehicleInterfaceWrappers.J2534;

namespace MidaRo.VehicleInterfaceWrappers
{
    /// <summary>
    /// Lists the adapters every enumerator finds and opens the one chosen.
    /// </summary>
    public static class VehicleInterfaceManager
    {
        /// <summary>
        /// Baud rates an OBDLink SX is probed at: its default, the ELM327 default, and the rate
        /// the connection switches it to.
        /// </summary>
        private static readonly int[] OBDLinkSXBaudRates = { 115200, 38400, 500000 };

        private static IEnumerable<IVehicleInterfaceEnumerator> GetEnumerators()
        {
            yield return new OBDLinkSXEnumerator();
            yield return new OBDLinkUSBEnumerator();
            yield return new VLinkerUSBEnumerator();
            yield return new BluetoothELM327Enumerator();
            yield return new J2534Enumerator();
        }

        public static IEnumerable<IVehicleInterfaceDescription> GetAllInterfaces()
        {
            return GetEnumerators().SelectMany(enumerator => enumerator.EnumerateInterfaces()).ToArray();
        }

        /// <summary>
        /// Builds the interface for a listed description; Initialize opens it. With a
        /// loggingConfiguration, an OBDLink SX logs its traffic.
        /// </summary>
        public static IVehicleInterface CreateVehicleInterface(IVehicleInterfaceDescription description, LoggingConfiguration loggingConfiguration = null)
        {
            if (description is J2534InterfaceDescription j2534)
                return new J2534Interface(j2534);
            if (description is OBDLinkSXInterfaceDescription obdLinkSX)
                return new VehicleInterface(new OBDLinkSXConnection(obdLinkSX, OBDLinkSXBaudRates, loggingConfiguration), description);
            if (description is FTDIBasedInterfaceDescription ftdi)
                return new VehicleInterface(new FTDISerialTransport(ftdi), description);
            if (description is BluetoothELM327InterfaceDescription bluetooth)
                return new VehicleInterface(new BluetoothTransport(bluetooth), description);
            throw new ArgumentException("Unknown vehicle interface: " + description, nameof(description));
        }
    }
}
