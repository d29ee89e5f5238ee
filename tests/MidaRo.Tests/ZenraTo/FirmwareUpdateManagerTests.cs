/*
 * Runs the OBDLink SX firmware update end to end against a BootloaderStandIn on a pty.
 * FTD2XX_DEVICES is pointed at the pty's host end, so OBDLinkSXEnumerator lists exactly that
 * adapter. A firmware file is then written where OBDLinkSXFirmwareUpdateManager loads it, beside
 * the manager's assembly. The test checks the uploaded image, the log and the progress events, and
 * then that a file for another device ID is refused. readlink over /proc/self/fd confirms that no
 * descriptor of this process still holds the port. The finally block clears the variable and
 * deletes the firmware file, because both outlive the test otherwise.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using MidaRo.VehicleInterfaceWrappers.ELM327;
using Xunit;
using ZenraTo;

namespace MidaRo.Tests.ZenraTo
{
    /// <summary>
    /// The adapter firmware update as the settings screen runs it: the OBDLink SX listed through
    /// the FTDI driver (its stand-in pointed at the pty by FTD2XX_DEVICES), then
    /// OBDLinkSXFirmwareUpdateManager with the firmware file beside its assembly.
    /// </summary>
    [Collection("Device environment")]
    public class FirmwareUpdateManagerTests
    {
        private class Recorder : MidaRo.Infrastructure.ILogger
        {
            /// <summary>
            /// A queue keeps the messages in arrival order, so the last logged line can be checked.
            /// </summary>
            public readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();
            public void Log(string message) { Lines.Enqueue(message); }
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int readlink(string path, byte[] buffer, int size);

        private static string Target(string link)
        {
            var buffer = new byte[256];
            // readlink returns the link's byte count without a terminator, or -1 on failure, which
            // becomes null here. Targets longer than 256 bytes are cut short.
            int length = readlink(link, buffer, buffer.Length);
            return length < 0 ? null : Encoding.ASCII.GetString(buffer, 0, length);
        }

        /// <summary>
        /// How many of this process's file descriptors have the port open.
        /// </summary>
        private static int OpenHandles(string port)
        {
            string device = Target(port);
            // The port path is a link. Each fd entry whose target equals the port's target counts
            // as an open handle.
            return Directory.GetFiles("/proc/self/fd").Count(fd => Target(fd) == device);
        }

        [Fact]
        public void Updater_uploads_the_adapters_firmware_and_refuses_a_file_for_another_device()
        {
            // CodeBase is a URI, so it is converted to a local path before taking the directory
            // where the manager's firmware file goes.
            string firmwarePath = Path.Combine(Path.GetDirectoryName(new Uri(typeof(OBDLinkSXFirmwareUpdateManager).Assembly.CodeBase).LocalPath), "STNx2.v429.binENC");
            using (var standIn = new BootloaderStandIn(""))
            {
                Environment.SetEnvironmentVariable("FTD2XX_DEVICES", "ZT0001|OBDLink SX USB|" + standIn.HostPort);
                try
                {
                    var adapter = (OBDLinkSXInterfaceDescription)new OBDLinkSXEnumerator().EnumerateInterfaces().Single();
                    adapter.LastBaudRate = 500000;
                    byte[] image = BootloaderStandIn.TestImage(5000);
                    BootloaderStandIn.WriteFirmwareFile(firmwarePath, image, DeviceID.OBDLink_SX);

                    var progress = new ConcurrentBag<int>();
                    var log = new Recorder();
                    var manager = new OBDLinkSXFirmwareUpdateManager(adapter, log);
                    manager.UpdateProgress += (s, e) => progress.Add(e.ProgressPercent);
                    manager.UploadFirmware();

                    Assert.Equal(image, standIn.Image);
                    Assert.Equal("Done", log.Lines.Last());
                    // Progress events can still arrive after UploadFirmware returns, so this waits
                    // up to 50 × 20 ms for the 100 percent event.
                    for (int i = 0; i < 50 && !progress.Contains(100); i++)
                    {
                        Thread.Sleep(20);
                    }
                    Assert.Equal(100, progress.Max());
                    Assert.True(progress.Count > 3);

                    BootloaderStandIn.WriteFirmwareFile(firmwarePath, BootloaderStandIn.TestImage(100), DeviceID.OBDLink_S);
                    // The second manager is built without a logger and must fail before writing,
                    // as the unchanged image below shows.
                    var refused = Assert.Throws<OperationErrorException>(() => new OBDLinkSXFirmwareUpdateManager(adapter).UploadFirmware());
                    Assert.Contains("not intended for device", refused.Message);
                    Assert.Equal(image, standIn.Image);
                    // The refused attempt releases the port as the finished one does.
                    Assert.Equal(0, OpenHandles(standIn.HostPort));
                }
                finally
                {
                    Environment.SetEnvironmentVariable("FTD2XX_DEVICES", null);
                    File.Delete(firmwarePath);
                }
            }
        }
    }
}
