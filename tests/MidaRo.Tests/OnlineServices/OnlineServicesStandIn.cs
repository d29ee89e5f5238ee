using System;
using System.Diagnostics;
using System.IO;

namespace MidaRo.Tests.OnlineServices
{
    /// <summary>
    /// Starts the online services stand-in (stubs/OnlineServices) on the program's default
    /// address, with a tunes folder and an update manifest in a fresh temporary folder.
    /// </summary>
    internal sealed class OnlineServicesStandIn : IDisposable
    {
        private Process process;

        public string Folder { get; private set; }

        public string TunesFolder { get; private set; }

        public string ManifestPath { get; private set; }

        public OnlineServicesStandIn()
        {
            // Eight hex characters of a new GUID keep the folders of separate instances apart.
            Folder = Path.Combine(Path.GetTempPath(), "online-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            TunesFolder = Path.Combine(Folder, "tunes");
            Directory.CreateDirectory(TunesFolder);
            ManifestPath = Path.Combine(Folder, "manifest.xml");
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OnlineServices.exe");
            process = Process.Start(new ProcessStartInfo("mono", exe + " --tunes " + TunesFolder + " --update " + ManifestPath)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            // The first output line must begin with "ready"; ReadLine returns null if the process
            // ends first, and either way the error output goes into the exception.
            string ready = process.StandardOutput.ReadLine();
            if (ready == null || !ready.StartsWith("ready", StringComparison.Ordinal))
            {
                throw new InvalidOperationException("Stand-in did not start: " + process.StandardError.ReadToEnd());
            }
        }

        /// <summary>
        /// Writes the manifest of an update of that version, with a file of that many bytes.
        /// </summary>
        public byte[] PublishUpdate(Version version, int size)
        {
            var data = new byte[size];
            // Seeding with the size makes the bytes repeatable for a given size; the returned
            // array lets tests compare the downloaded file.
            new Random(size).NextBytes(data);
            File.WriteAllBytes(Path.Combine(Folder, "MidaRoSetup.exe"), data);
            File.WriteAllText(ManifestPath, "<Update Version='" + version + "' ReleaseDate='2026-11-30' FileName='MidaRoSetup.exe' IsCritical='true'><ReleaseNotes>Faster flashing</ReleaseNotes></Update>");
            return data;
        }

        public void Stop()
        {
            if (process != null)
            {
                process.Kill();
                // Waits up to 5 s for the killed process; clearing the field makes later calls,
                // including the one from Dispose, do nothing.
                process.WaitForExit(5000);
                process.Dispose();
                process = null;
            }
        }

        public void Dispose()
        {
            Stop();
            try
            {
                // An IOException while deleting is ignored and leaves the folder behind.
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
