using System;
using System.IO;
using Microsoft.Win32;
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

        internal static void Register()
        {
            var directory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(directory.FullName, "MidaRo.sln")))
                directory = directory.Parent;
            string driver = Path.Combine(directory.FullName, "stubs", "J2534", "bin", "libmidaro-passthru.so");
            Assert.True(File.Exists(driver), "Build the stand-in driver first: make -C stubs/J2534");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(DeviceKey))
            {
                key.SetValue("Name", "MidaRo stand-in");
                key.SetValue("Vendor", "MidaRo");
                key.SetValue("FunctionLibrary", driver);
            }
        }

        internal static void Unregister()
        {
            Registry.LocalMachine.DeleteSubKeyTree(DeviceKey, false);
            Environment.SetEnvironmentVariable("MIDARO_J2534_ECU", null);
        }
    }
}
