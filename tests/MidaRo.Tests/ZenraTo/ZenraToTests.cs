/*
 * Exercises the ZenraTo client, aliased Bootloader, against BootloaderStandIn processes whose
 * options set chunk limits, injected faults, a feature key, a version history or a TCP endpoint.
 * Connect opens the pty's host end through DeviceDiscoverer.GetDevice and attaches the device's
 * Stream and Resetter. Upload writes a one-image firmware file to a temporary path, opens it with
 * FirmwareFile and uploads its FirmwareSet with 1024 as the size argument. The facts check both
 * sides: the client's IsIdle, IsActive and IsConnected state, and the image file the process
 * wrote.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cyreza.CyrezaLib;
using Cyreza.FirmwareUpdate;
using Xunit;
using ZenraTo;
using ZenraTo.Commands;
using ZenraTo.Firmware;
using Bootloader = ZenraTo.ZenraTo;

namespace MidaRo.Tests.ZenraTo
{
    /// <summary>
    /// The bootloader jobs through the ZenraTo class, on a device opened as the updater opens it
    /// (DeviceDiscoverer.GetDevice, OBDLink SX), against the stand-in bootloader over a pty.
    /// </summary>
    [Collection("Device environment")]
    public class ZenraToTests
    {
        private static Bootloader Connect(BootloaderStandIn standIn, out Device device)
        {
            // The device is opened at 115200 baud as an OBDLink SX; the returned device is kept so
            // its Resetter can be reused when reconnecting.
            device = new DeviceDiscoverer().GetDevice(standIn.HostPort, 115200, DeviceID.OBDLink_SX);
            var bootloader = new Bootloader();
            bootloader.Connect(device.Stream, device.Resetter);
            return bootloader;
        }

        private static void Upload(Bootloader bootloader, byte[] image)
        {
            string path = Path.GetTempFileName();
            try
            {
                BootloaderStandIn.WriteFirmwareFile(path, image, DeviceID.OBDLink_SX);
                using (var file = new FirmwareFile(path))
                {
                    file.Open();
                    // IsValid is asserted so that a bad file layout fails here rather than as an
                    // upload error.
                    Assert.True(file.IsValid);
                    bootloader.UploadFirmware(file.FirmwareSet, 1024);
                }
            }
            finally
            {
                // The file is deleted in finally because several facts expect Upload to throw.
                File.Delete(path);
            }
        }

        [Fact]
        public void Connect_reads_device_info_and_upload_leaves_the_image_on_the_device()
        {
            using (var standIn = new BootloaderStandIn("--max-chunk 512"))
            {
                Device device;
                var bootloader = Connect(standIn, out device);
                var info = bootloader.GetDeviceInfo();
                Assert.Equal("3.2", info.BootloaderVersion.Value.ToString());
                Assert.Equal(DeviceID.OBDLink_SX, info.ID.Value);
                Assert.Equal("OBDLink SX stand-in", info.DeviceName.Value);
                // A freshly started process holds no image, so no valid firmware is reported
                // before the upload.
                Assert.False(info.ValidFirmwarePresent.Value);

                byte[] image = BootloaderStandIn.TestImage(3000);
                Upload(bootloader, image);

                Assert.Equal(image, standIn.Image);
                info = bootloader.GetDeviceInfo();
                Assert.True(info.ValidFirmwarePresent.Value);
                Assert.Equal("STANDIN", info.FwInfo.Value.Designator);
            }
        }

        [Fact]
        public void A_set_follows_the_next_image_and_on_a_verification_nack_the_error_image()
        {
            // Three different lengths make the image comparison tell which image ended up on the
            // device.
            byte[] check = BootloaderStandIn.TestImage(50), normal = BootloaderStandIn.TestImage(300), fallback = BootloaderStandIn.TestImage(200);
            foreach (bool verificationFails in new[] { false, true })
            {
                using (var standIn = new BootloaderStandIn(verificationFails ? "--fault 31:nack90" : ""))
                {
                    Device device;
                    var bootloader = Connect(standIn, out device);
                    string path = BootloaderStandIn.WriteFirmwareFile(Path.GetTempFileName(), new[] { DeviceID.OBDLink_SX },
                        new BootloaderStandIn.Entry(1, 1, 2, check), new BootloaderStandIn.Entry(0, -1, -1, normal), new BootloaderStandIn.Entry(0, -1, -1, fallback));
                    using (var file = new FirmwareFile(path))
                    {
                        file.Open();
                        bootloader.UploadFirmware(file.FirmwareSet, 1024);
                    }
                    File.Delete(path);
                    Assert.Equal(verificationFails ? fallback : normal, standIn.Image);
                }
            }

            // A next index past the list fails the upload and leaves the bootloader idle.
            using (var standIn = new BootloaderStandIn(""))
            {
                Device device;
                var bootloader = Connect(standIn, out device);
                // A Next of 5 points past a one-entry list.
                string path = BootloaderStandIn.WriteFirmwareFile(Path.GetTempFileName(), new[] { DeviceID.OBDLink_SX }, new BootloaderStandIn.Entry(0, 5, -1, normal));
                using (var file = new FirmwareFile(path))
                {
                    file.Open();
                    Assert.Throws<OperationErrorException>(() => bootloader.UploadFirmware(file.FirmwareSet, 1024));
                }
                File.Delete(path);
                Assert.True(bootloader.IsIdle);
                // The failed upload leaves the connection usable: GetFeatures still returns its 16
                // flags.
                Assert.Equal(16, bootloader.GetFeatures().Length);
            }
        }

        [Fact]
        public void A_firmware_window_is_read_from_its_offset()
        {
            // The window starts at offset 4 and is 8 bytes long, so ReadBytes(20) returns only
            // bytes 4 to 11 and never reads past the window.
            var firmware = new FirmwareStream(new MemoryStream(Enumerable.Range(0, 16).Select(i => (byte)i).ToArray()), 4, 8);
            Assert.Equal(new byte[] { 4, 5, 6, 7, 8, 9, 10, 11 }, firmware.ReadBytes(20));
        }

        [Fact]
        public void Reading_the_device_info_during_an_upload_keeps_the_bootloader_busy()
        {
            using (var standIn = new BootloaderStandIn("--max-chunk 64"))
            {
                Device device;
                var bootloader = Connect(standIn, out device);
                // 500 chunks of at most 64 bytes keep the upload running long enough to be caught
                // in progress.
                byte[] image = BootloaderStandIn.TestImage(64 * 500);
                var upload = Task.Run(() => Upload(bootloader, image));
                // This spins until the upload has left the idle state, or has already ended, so
                // that GetDeviceInfo runs during the upload.
                while (bootloader.IsIdle && !upload.IsCompleted)
                {
                    Thread.Sleep(1);
                }

                bootloader.GetDeviceInfo();
                // IsActive is captured right after the info read, before the assertions, so it
                // reflects the state during the upload.
                bool busy = bootloader.IsActive;
                Assert.False(upload.IsCompleted);
                Assert.True(busy);
                upload.Wait();
                Assert.Equal(image, standIn.Image);
            }
        }

        [Fact]
        public void Erase_removes_the_firmware()
        {
            using (var standIn = new BootloaderStandIn(""))
            {
                Device device;
                var bootloader = Connect(standIn, out device);
                Upload(bootloader, BootloaderStandIn.TestImage(100));

                bootloader.EraseFirmware();

                Assert.False(bootloader.GetDeviceInfo().ValidFirmwarePresent.Value);
                // The result must be empty rather than null, which means the process keeps an
                // empty image file after an erase.
                Assert.Empty(standIn.Image);
            }
        }

        [Fact]
        public void EnableFeature_takes_the_devices_key_only()
        {
            // The key bytes are i*17 for i = 1 to 16, truncated to a byte.
            var key = Enumerable.Range(1, 16).Select(i => (byte)(i * 17)).ToArray();
            // BitConverter.ToString separates bytes with dashes, which are removed to give one hex
            // string. The "=5" is the feature this key enables, as the return value and the flags
            // below show.
            using (var standIn = new BootloaderStandIn("--key " + BitConverter.ToString(key).Replace("-", "") + "=5"))
            {
                Device device;
                var bootloader = Connect(standIn, out device);

                var wrong = Assert.Throws<OperationErrorException>(() => bootloader.EnableFeature(new Int128(new byte[16])));
                Assert.Equal(ErrorCode.Authentication, wrong.ErrorCode);
                // A rejected key enables no feature.
                Assert.DoesNotContain(true, bootloader.GetFeatures());

                Assert.Equal(5, bootloader.EnableFeature(new Int128(key)));
                var features = bootloader.GetFeatures();
                Assert.Equal(16, features.Length);
                Assert.Equal(new[] { 5 }, Enumerable.Range(0, 16).Where(i => features[i]));
            }
        }

        [Fact]
        public void VersionHistory_is_read_page_by_page()
        {
            using (var standIn = new BootloaderStandIn("--history 30"))
            {
                Device device;
                var history = Connect(standIn, out device).GetVersionHistory();
                Assert.Equal(Enumerable.Range(0, 30).Select(i => (uint)(0x10000000 + i)), history.Select(e => e.Value));
            }
        }

        [Fact]
        public void Disconnect_starts_the_user_firmware_and_connect_resets_back_into_the_bootloader()
        {
            using (var standIn = new BootloaderStandIn(""))
            {
                Device device;
                var bootloader = Connect(standIn, out device);
                // StartUserFw(null) is expected to throw NotSupportedException, even though
                // disconnecting does start the user firmware.
                Assert.Throws<NotSupportedException>(() => bootloader.StartUserFw(null));
                Upload(bootloader, BootloaderStandIn.TestImage(100));
                bootloader.Disconnect();
                Assert.False(bootloader.IsConnected);

                // The user firmware ignores packets; only the resetter's command brings the
                // bootloader back.
                bootloader.Connect(device.Stream, device.Resetter);
                Assert.True(bootloader.IsConnected);
                Assert.True(bootloader.GetDeviceInfo().ValidFirmwarePresent.Value);
            }
        }

        [Fact]
        public void AbortCurrentOperation_stops_an_upload_between_chunks()
        {
            using (var standIn = new BootloaderStandIn("--max-chunk 64"))
            {
                Device device;
                var bootloader = Connect(standIn, out device);
                // The handler aborts on every progress event. An abort is cancelled at the next
                // chunk boundary, and failures from aborting while nothing is running are
                // swallowed.
                bootloader.ProgressUpdate += (s, e) =>
                {
                    // Late progress of the connect may come in before the upload has begun.
                    try
                    {
                        bootloader.AbortCurrentOperation();
                    }
                    catch (Exception)
                    {
                    }
                };
                Assert.Throws<OperationCanceledException>(() => Upload(bootloader, BootloaderStandIn.TestImage(64 * 1000)));
                Assert.True(bootloader.IsIdle);
                // An aborted upload leaves no valid firmware on the device.
                Assert.False(bootloader.GetDeviceInfo().ValidFirmwarePresent.Value);
            }
        }

        [Fact]
        public void A_response_with_a_bad_crc_fails_the_operation_but_keeps_the_connection()
        {
            using (var standIn = new BootloaderStandIn("--fault 2A:crc"))
            {
                Device device;
                var bootloader = Connect(standIn, out device);
                // The first GetFeatures fails, but the retry below succeeds, so the corrupted CRC
                // hit only the first response.
                var e = Assert.Throws<OperationErrorException>(() => bootloader.GetFeatures());
                Assert.Equal("CRC mismatch", e.Message);
                Assert.True(bootloader.IsConnected);
                Assert.Equal(16, bootloader.GetFeatures().Length);
            }
        }

        [Fact]
        public void Crc_nacks_and_timeouts_are_retried_until_the_retries_run_out()
        {
            // The faults with a count of 2 are absorbed by retries, so GetFeatures and
            // GetVersionHistory succeed. The fault with a count of 3 is not, so EraseFirmware
            // fails with a StreamException.
            using (var standIn = new BootloaderStandIn("--fault 2A:nack01:2 --fault 2D:silent:2 --fault 21:silent:3"))
            {
                Device device;
                var bootloader = Connect(standIn, out device);
                Assert.Equal(16, bootloader.GetFeatures().Length);
                Assert.Equal(30, bootloader.GetVersionHistory().Length);

                Assert.Throws<StreamException>(() => bootloader.EraseFirmware());
                // A stream failure drops the connection, and later calls throw
                // InvalidOperationException instead of reaching the device. This differs from the
                // nacks below, which keep the connection.
                Assert.False(bootloader.IsConnected);
                Assert.Throws<InvalidOperationException>(() => bootloader.GetFeatures());
            }
        }

        [Fact]
        public void Nack_codes_end_the_operation_with_the_devices_error()
        {
            using (var standIn = new BootloaderStandIn("--fault 31:nack30 --fault 2A:nack10 --fault 21:nack2A"))
            {
                Device device;
                var bootloader = Connect(standIn, out device);

                var sequence = Assert.Throws<OperationErrorException>(() => Upload(bootloader, BootloaderStandIn.TestImage(100)));
                // The nack from upload is reported with ErrorCode.Sequence.
                Assert.Equal(ErrorCode.Sequence, sequence.ErrorCode);

                var unknown = Assert.Throws<OperationErrorException>(() => bootloader.GetFeatures());
                // The GetFeatures nack is reported with an InvalidResponseReceivedException as its
                // inner exception.
                Assert.IsType<InvalidResponseReceivedException>(unknown.InnerException);

                Assert.Throws<OperationErrorException>(() => bootloader.EraseFirmware());
                // Every nack ends the current operation but leaves the connection open.
                Assert.True(bootloader.IsConnected);
            }
        }

        [Fact]
        public void A_WiFi_adapter_is_found_by_its_announcement_and_reached_over_tcp()
        {
            // "--id" sets the device ID the process reports, and tcp: true puts the process on a
            // TCP port instead of a pty.
            using (var standIn = new BootloaderStandIn("--id 1152", tcp: true))
            {
                // FallbackAddress is given, but discovery must reach the process's own port, as
                // the port comparison below requires.
                var discoverer = new DeviceDiscoverer { FallbackAddress = new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 1) };
                var device = discoverer.DiscoverDevice(DeviceID.OBDLink_MX_WiFi);
                Assert.Equal(standIn.TcpPort, discoverer.CurrentAddress.Port);

                var bootloader = new Bootloader();
                bootloader.Connect(device.Stream, device.Resetter);
                Assert.Equal(DeviceID.OBDLink_MX_WiFi, bootloader.GetDeviceInfo().ID.Value);
                // The TCP stream is closed before Dispose kills the process.
                device.Stream.Close();
            }
        }
    }
}
