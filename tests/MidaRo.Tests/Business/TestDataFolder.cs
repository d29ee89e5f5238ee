using System;
using System.IO;

namespace MidaRo.Tests.Business
{
    /// <summary>
    /// Points the program's data folder (local application data, which Mono takes from
    /// XDG_DATA_HOME) at a fresh temporary folder for this test run.
    /// </summary>
    internal static class TestDataFolder
    {
        private static readonly string root = Path.Combine(Path.GetTempPath(), "midaro-tests-" + Guid.NewGuid().ToString("N"));

        static TestDataFolder()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", root);
        }

        public static string Use()
        {
            return MidaRo.Business.Common.StorageManager.BaseStoragePath;
        }
    }
}
