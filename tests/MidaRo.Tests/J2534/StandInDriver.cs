using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using MidaRo.OBDServices.Managers;
using MidaRo.VehicleInterfaceWrappers;
using Xunit;

namespace MidaRo.Tests.J2534
{
    /// <summary>
    /// Registers the stand-in pass-thru driver (stubs/J2534, built by .ci/run) in Mono's registry where
    /// J2534Enumerator looks, and removes it with the stand-in ECU's data afterwards.
    /// </summary>
    internal static class StandInDriver
    {
        private const string DeviceKey = @"Software\PassThruSupport.04.04\MidaRo stand-in";

        internal static string DriverPath()
        {
            var directory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(directory.FullName, "MidaRo.sln")))
                directory = directory.Parent;
            return Path.Combine(directory.FullName, "stubs", "J2534", "bin", "libmidaro-passthru.so");
        }

        internal static void Register()
        {
            string driver = DriverPath();
            Assert.True(File.Exists(driver), "Build the stand-in driver first: make -C stubs/J2534");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(DeviceKey))
            {
                key.SetValue("Name", "MidaRo stand-in");
                key.SetValue("Vendor", "MidaRo");
                key.SetValue("FunctionLibrary", driver);
            }
        }

        /// <summary>
        /// The registered driver as the program lists it.
        /// </summary>
        internal static IVehicleInterfaceDescription Description()
        {
            return VehicleInterfaceManager.GetAllInterfaces().Single(d => d.Name == "MidaRo stand-in");
        }

        /// <summary>
        /// Chooses the registered driver from the listed interfaces and opens it as the program does,
        /// with an ECU holding the given data.
        /// </summary>
        internal static IVehicleInterface Open(string ecuData)
        {
            Environment.SetEnvironmentVariable("MIDARO_J2534_ECU", ecuData);
            IVehicleInterface vehicleInterface = VehicleInterfaceManager.CreateVehicleInterface(Description());
            vehicleInterface.Initialize(0x7E0, 0x7E8);
            return vehicleInterface;
        }

        internal static void Unregister()
        {
            Registry.LocalMachine.DeleteSubKeyTree(DeviceKey, false);
            Environment.SetEnvironmentVariable("MIDARO_J2534_ECU", null);
        }
    }
}
