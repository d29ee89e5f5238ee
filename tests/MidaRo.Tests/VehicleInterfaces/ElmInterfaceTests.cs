/*
 * Exercises the ELM327 driver the way the program assembles it, against a scripted peer on a
 * loopback port or a pty pair. Device lists come from environment variables that are set before an
 * interface is opened and cleared afterwards, because the tests share one collection. Each test
 * scripts its replies first, opens an interface with 0x7E0/0x7E8 ids, and then checks what the OBD
 * managers return and what commands the peer received. Dispose releases the interface before
 * stopping the peer and clearing the Bluetooth variable.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using MidaRo.OBDServices.Managers;
using MidaRo.OBDServices.Services;
using MidaRo.VehicleInterfaceWrappers;
using MidaRo.VehicleInterfaceWrappers.ELM327;
using Xunit;

namespace MidaRo.Tests.VehicleInterfaces
{
    /// <summary>
    /// The ELM327 path as the program builds it: VehicleInterfaceManager lists the Bluetooth
    /// stand-in device, builds a VehicleInterface over it, and the OBD managers talk through it to
    /// a scripted adapter (ElmPeer).
    /// </summary>
    [Collection("Device environment")]
    public sealed class ElmInterfaceTests : IDisposable
    {
        private const string Vin = "1G1JC5444R7252367";
        /// <summary>
        /// Each test instance gets its own peer, so scripted replies and received commands never
        /// carry over between tests.
        /// </summary>
        private readonly ElmPeer peer = new ElmPeer();
        /// <summary>
        /// Kept here so that Dispose can release whatever Open or a test created, even after a
        /// failed assertion.
        /// </summary>
        private IVehicleInterface vehicleInterface;

        public ElmInterfaceTests()
        {
            // The entry is address|name|endpoint, pointing the listed Bluetooth device at this
            // peer's port.
            Environment.SetEnvironmentVariable("INTHEHAND_BLUETOOTH_DEVICES", "0011223344AA|OBDII|127.0.0.1:" + peer.Port);
        }

        public void Dispose()
        {
            vehicleInterface?.Dispose();
            peer.Dispose();
            Environment.SetEnvironmentVariable("INTHEHAND_BLUETOOTH_DEVICES", null);
        }

        /// <summary>
        /// Text becomes upper-case hex pairs with no separators; for example, "AB" becomes "4142".
        /// </summary>
        private static string Hex(string text) => BitConverter.ToString(Encoding.ASCII.GetBytes(text)).Replace("-", "");

        private IVehicleInterface Open()
        {
            // Single fails if the variable yields no Bluetooth interface or more than one.
            var description = VehicleInterfaceManager.GetAllInterfaces().Single(d => d.InterfaceType == VehicleInterfaceType.Bluetooth);
            vehicleInterface = VehicleInterfaceManager.CreateVehicleInterface(description);
            // The second id is the one later reported on each response.
            vehicleInterface.Initialize(0x7E0, 0x7E8);
            return vehicleInterface;
        }

        [Fact]
        public void ReadsVinCalibrationIdAndRpmFromTheCar()
        {
            // In OBD mode 09, "49" is the positive reply and "02" the VIN information type, so the
            // VIN bytes follow.
            peer.Reply("0902", "490201" + Hex(Vin));
            // The trailing zero bytes are padding, and the returned ID stops before them.
            peer.Reply("0904", "490401" + Hex("CAL0123456789") + "000000");
            // Spaces between the hex bytes are accepted.
            peer.Reply("010C", "41 0C 1A F8");
            var vi = Open();

            var diagnostics = new DiagnosticServiceManager(vi);
            Assert.Equal(Vin, diagnostics.ReadVIN());
            Assert.Equal("CAL0123456789", diagnostics.ReadCalibrationID());
            // 0x1AF8 is 6904, and 6904 / 4 gives 1726 rpm.
            Assert.Equal(1726.0, new EmissionsDataLogger(vi).GetEngineRPM());
            // Detection probes STI, then AT@1; requests go out as plain upper-case hex.
            Assert.Equal(new[] { "STI", "AT@1", "1270959306" }, peer.Received.Take(3));
            Assert.Contains("0902", peer.Received);
            Assert.Contains("010C", peer.Received);
        }

        [Fact]
        public void UsbAdapterOpensThroughItsFTDIComPort()
        {
            using (var usb = new ElmPeer(Path.Combine(Path.GetTempPath(), "elm-" + Guid.NewGuid().ToString("N"))))
            {
                // This lists the USB adapter at the pty end that the driver opens; the finally
                // block clears it so later tests do not see the device.
                Environment.SetEnvironmentVariable("FTD2XX_DEVICES", "VL0003|vLinker OBD|" + usb.HostPort);
                try
                {
                    usb.Reply("0902", "490201" + Hex(Vin));
                    var vLinker = VehicleInterfaceManager.GetAllInterfaces().OfType<VLinkerUSBInterfaceDescription>().Single();
                    vehicleInterface = VehicleInterfaceManager.CreateVehicleInterface(vLinker);
                    vehicleInterface.Initialize(0x7E0, 0x7E8);

                    Assert.Equal(Vin, new DiagnosticServiceManager(vehicleInterface).ReadVIN());
                    // The USB interface reports ReliableConnection, which the Bluetooth one in the
                    // firmware test does not.
                    Assert.True(vehicleInterface.GetCapabilities().HasFlag(VehicleInterfaceCapabilities.ReliableConnection));
                    // 38400 is the rate the peer's side of the pty was opened with.
                    Assert.Equal(38400, vLinker.LastBaudRate);
                    // Disposed inside the using, so the interface closes before the pty pair is
                    // torn down.
                    vehicleInterface.Dispose();
                }
                finally
                {
                    Environment.SetEnvironmentVariable("FTD2XX_DEVICES", null);
                }
            }
        }

        [Fact]
        public void LateBytesAreDroppedBeforeTheNextCommandWhenTheTrafficIsLogged()
        {
            string directory = Path.Combine(Path.GetTempPath(), "elm-" + Guid.NewGuid().ToString("N"));
            using (var usb = new ElmPeer(directory))
            {
                Environment.SetEnvironmentVariable("FTD2XX_DEVICES", "SX0009|OBDLink SX|" + usb.HostPort);
                try
                {
                    usb.Reply("010C", "410C1AF8");
                    var sx = VehicleInterfaceManager.GetAllInterfaces().OfType<OBDLinkSXInterfaceDescription>().Single();
                    sx.LastBaudRate = 500000;
                    // With a log path set, the traffic is logged, which is the case the test name
                    // is about.
                    vehicleInterface = VehicleInterfaceManager.CreateVehicleInterface(sx, new LoggingConfiguration { LogPath = Path.Combine(directory, "log") });
                    vehicleInterface.Initialize(0x7E0, 0x7E8);

                    // Unasked late output arrives before any request; the sleep lets it settle in
                    // the driver's input.
                    usb.Send("410D32\r\r>");
                    System.Threading.Thread.Sleep(300);
                    // The request still gets the 010C reply, not the late 410D line, so the
                    // pending bytes were dropped before sending.
                    Assert.Equal(new byte[] { 0x41, 0x0C, 0x1A, 0xF8 }, vehicleInterface.PerformRequest(new byte[] { 0x01, 0x0C }, 0, 1000).Data);
                    Assert.NotEmpty(Directory.GetFiles(Path.Combine(directory, "log")));
                    vehicleInterface.Dispose();
                }
                finally
                {
                    Environment.SetEnvironmentVariable("FTD2XX_DEVICES", null);
                }
            }
        }

        [Fact]
        public void VinMustBe17BytesAndStopsAtPadding()
        {
            // The first reply carries 17 bytes ending in a zero, which is accepted and cut at the
            // zero. The second, which the peer then keeps giving, carries only 16 and is refused.
            peer.Reply("0902", "490201" + Hex(Vin.Substring(0, 16)) + "00", "490201" + Hex(Vin.Substring(0, 16)));
            var diagnostics = new DiagnosticServiceManager(Open());

            Assert.Equal(Vin.Substring(0, 16), diagnostics.ReadVIN());
            Assert.Throws<OBDManagerException>(() => diagnostics.ReadVIN());
        }

        [Fact]
        public void NegativeResponsesBecomeNegativeResponseExceptions()
        {
            // 7F is a negative reply, followed by the service (09) and the code. 0x12 maps to
            // SubFunctionNotSupported, 0x99 to no known type, and the last reply answers mode 01,
            // not 09.
            peer.Reply("0902", "7F0912", "7F0999", "410C1AF8");
            var diagnostics = new DiagnosticServiceManager(Open());

            var known = Assert.Throws<OBDNegativeResponseException>(() => diagnostics.ReadVIN());
            Assert.Equal(0x09, known.ServiceID);
            Assert.Equal(OBDNegativeResponseType.SubFunctionNotSupported, known.ResponseType);
            var unknown = Assert.Throws<OBDNegativeResponseException>(() => diagnostics.ReadVIN());
            Assert.Equal(0x99, unknown.ResponseCode);
            Assert.Equal(OBDNegativeResponseType.Unknown, unknown.ResponseType);
            // A reply to another request is no positive reply either.
            Assert.Throws<OBDServiceException>(() => diagnostics.ReadVIN());
        }

        [Fact]
        public void ResponsePendingIsWaitedOut()
        {
            // 0x78 means the reply is still pending. The newline makes it a separate line, after
            // which the real reply follows in the same answer.
            peer.Reply("0902", "7F0978\n490201" + Hex(Vin));

            Assert.Equal(Vin, new DiagnosticServiceManager(Open()).ReadVIN());
        }

        [Fact]
        public void BusyResponseBlockingOnlyFromFirmware21()
        {
            var old = Open();
            // With the default v1.4.3 reply to AT@1, none of the three capabilities is reported.
            Assert.Equal(VehicleInterfaceCapabilities.None, old.GetCapabilities() & (VehicleInterfaceCapabilities.CanHandleBusyResponses | VehicleInterfaceCapabilities.ReliableConnection | VehicleInterfaceCapabilities.CanSendMessagesLongerThan2K));
            // Asking for busy-response handling fails before the request is written, as the next
            // check on the received commands shows.
            var e = Assert.Throws<VehicleInterfaceException>(() => old.PerformRequest(new byte[] { 0x01, 0x00 }, 0, 0, null, true));
            Assert.Equal(VehicleInterfaceExceptionType.BusyResponsesNotSupported, e.ExceptionType);
            Assert.DoesNotContain("0100", peer.Received);
            old.Dispose();

            // The version is read at detection time, so changing it affects only the next Open.
            peer.Version = "ELM327 v2.1.0";
            var newer = Open();
            Assert.True(newer.GetCapabilities().HasFlag(VehicleInterfaceCapabilities.CanHandleBusyResponses));
            Assert.Contains("STPBLKSET 6B 1", peer.Received);
            Assert.Contains("STCCBS FFF", peer.Received);
        }

        [Fact]
        public void UnrecognizedAdapterIsRetriedTwice()
        {
            // After the "?" the driver reconnects and gets the version on the second connection.
            peer.Reply("AT@1", "?", "ELM327 v1.4.3");
            Open();
            Assert.Equal(2, peer.Connections);

            vehicleInterface.Dispose();
            // With only "?", the first attempt and two retries add three connections, from 2 to 5,
            // before the exception.
            peer.Reply("AT@1", "?");
            Assert.Throws<ELM327Exception>(() => Open());
            Assert.Equal(5, peer.Connections);
        }

        [Fact]
        public void UnlistedChipFallsBackToTheAT1Probe()
        {
            // An identifier the driver does not list is handled like "?", and detection moves on
            // to AT@1.
            peer.Reply("STI", "CYREZA210, 1.2.3");
            Open();

            Assert.Equal(new[] { "STI", "AT@1" }, peer.Received.Take(2));
        }

        [Fact]
        public void EachReplyLineIsOneResponseInTurn()
        {
            // Both lines come in one answer, and each is delivered as its own response.
            peer.Reply("0100", "4100BE3FA813\n4100983B8011");
            var vi = Open();

            var first = vi.PerformRequest(new byte[] { 0x01, 0x00 }, 0, 1000);
            Assert.Equal(new byte[] { 0x41, 0x00, 0xBE, 0x3F, 0xA8, 0x13 }, first.Data);
            Assert.Equal(0x7E8u, first.ID);
            Assert.Equal(new byte[] { 0x41, 0x00, 0x98, 0x3B, 0x80, 0x11 }, vi.ReadData(1000).Data);
            // The answer held only two lines, so a third read times out.
            Assert.Equal(VehicleInterfaceExceptionType.ReadTimeout, Assert.Throws<VehicleInterfaceException>(() => vi.ReadData(1000)).ExceptionType);
        }

        [Fact]
        public void AdapterErrorLinesBecomeExceptions()
        {
            // Each request takes the next reply, so the two error lines are used by the next two
            // requests.
            peer.Reply("0100", "NO DATA", "bus init: ...error", "41 00 BE");
            var vi = Open();

            Assert.Equal("NO DATA", Assert.Throws<ELM327Exception>(() => vi.PerformRequest(new byte[] { 0x01, 0x00 }, 0, 1000)).InternalCode);
            var timeout = Assert.Throws<VehicleInterfaceException>(() => vi.PerformRequest(new byte[] { 0x01, 0x00 }, 0, 1000));
            Assert.Equal(VehicleInterfaceExceptionType.ReadTimeout, timeout.ExceptionType);
            // The adapter's error line is kept as the inner exception of the timeout.
            Assert.IsType<ELM327Exception>(timeout.InnerException);
            // Requests over 127 bytes are refused before anything is sent.
            int sent = peer.Received.Count;
            Assert.Throws<ELM327Exception>(() => vi.PerformRequest(new byte[128], 0, 1000));
            Assert.Equal(sent, peer.Received.Count);
        }
    }
}
