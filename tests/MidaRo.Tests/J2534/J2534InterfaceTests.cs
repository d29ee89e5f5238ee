/*
 * Runs the J2534 interface and the OBD services over the driver StandInDriver registers. Its ECU
 * answers from the key=value data given to Open: VIN, calibration ID, RPM, battery voltage and how
 * to respond. Each test's constructor registers the driver, and Dispose closes the open interface
 * before unregistering it. Open closes any earlier interface first because the driver refuses a
 * second open. The tests cover reads through the services, negative and missing answers, raw
 * reads, error-code mapping, the driver's own error text and monitoring.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using MidaRo.OBDServices.Managers;
using MidaRo.OBDServices.Services;
using MidaRo.VehicleInterfaceWrappers;
using MidaRo.VehicleInterfaceWrappers.J2534;
using Xunit;

namespace MidaRo.Tests.J2534
{
    /// <summary>
    /// The J2534 path against the stand-in pass-thru driver (stubs/J2534, built by .ci/run), registered
    /// in Mono's registry where J2534Enumerator looks, with the stand-in ECU's data in MIDARO_J2534_ECU.
    /// </summary>
    [Collection("Device environment")]
    public sealed class J2534InterfaceTests : IDisposable
    {
        /// <summary>
        /// Entries are key=value separated by semicolons, and each value is one a check below reads
        /// back; battery_mv is in millivolts, so 12600 reads as 12.6 V.
        /// </summary>
        private const string Car = "vin=JM1BL1S58A1234567;calibration_id=MR1-100;rpm=1726;battery_mv=12600";
        private J2534Interface vehicleInterface;

        public J2534InterfaceTests()
        {
            StandInDriver.Register();
        }

        public void Dispose()
        {
            vehicleInterface?.Dispose();
            StandInDriver.Unregister();
        }

        private J2534Interface Open(string ecuData)
        {
            // A second open of the driver fails as in use, so the earlier interface is closed
            // first.
            vehicleInterface?.Dispose();
            return vehicleInterface = (J2534Interface)StandInDriver.Open(ecuData);
        }

        [Fact]
        public void TheOBDServicesReadTheCarThroughTheChosenDriver()
        {
            J2534Interface car = Open(Car);

            // The VIN comes in several frames: the driver's first-frame and transmit indications
            // before it are skipped.
            Assert.Equal("JM1BL1S58A1234567", new DiagnosticServiceManager(car).ReadVIN());
            Assert.Equal("MR1-100", new DiagnosticServiceManager(car).ReadCalibrationID());
            Assert.Equal(1726.0, new EmissionsDataLogger(car).GetEngineRPM());
            Assert.Equal(12.6, car.GetBatteryVoltage(), 3);
        }

        [Fact]
        public void ANegativeAnswerAndNoAnswerEndInTheProgramsExceptions()
        {
            // respond=negative:22 makes the ECU refuse, and code 22 comes back as
            // ConditionsNotCorrect for service 0x09, the one ReadVIN uses.
            J2534Interface car = Open("vin=JM1BL1S58A1234567;respond=negative:22");
            var negative = Assert.Throws<OBDNegativeResponseException>(() => new DiagnosticServiceManager(car).ReadVIN());
            Assert.Equal(0x09, negative.ServiceID);
            Assert.Equal(OBDNegativeResponseType.ConditionsNotCorrect, negative.ResponseType);

            // respond=none leaves the request unanswered, so the read times out with the driver's
            // ERR_TIMEOUT as the inner exception.
            car = Open("rpm=800;respond=none");
            var silent = Assert.Throws<VehicleInterfaceException>(() => new EmissionsDataLogger(car).GetEngineRPM());
            Assert.Equal(VehicleInterfaceExceptionType.ReadTimeout, silent.ExceptionType);
            Assert.Equal(J2534Error.ERR_TIMEOUT, ((J2534Exception)silent.InnerException).ErrorCode);
        }

        [Fact]
        public void ReadDataSkipsIndicationsAndTimesOutOnAnEmptyOrClearedBuffer()
        {
            J2534Interface car = Open(Car);
            // A raw send of service 09 PID 02, then a read of the answer on 0x7E8, the response ID
            // StandInDriver.Open passes to Initialize.
            car.SendData(new byte[] { 0x09, 0x02 }, 100);
            VehicleResponse vin = car.ReadData(100);
            Assert.Equal(0x7E8u, vin.ID);
            Assert.Equal(new byte[] { 0x49, 0x02, 0x01, (byte)'J' }, vin.Data.Take(4));
            // The reassembled message is 20 bytes: 0x49 (0x09 + 0x40), 0x02, 0x01 and the 17 VIN
            // characters.
            Assert.Equal(20, vin.Data.Length);

            // With the answer already read and a zero timeout, the empty queue gives
            // ERR_BUFFER_EMPTY, still mapped to ReadTimeout.
            var empty = Assert.Throws<VehicleInterfaceException>(() => car.ReadData(0));
            Assert.Equal(VehicleInterfaceExceptionType.ReadTimeout, empty.ExceptionType);
            Assert.Equal(J2534Error.ERR_BUFFER_EMPTY, ((J2534Exception)empty.InnerException).ErrorCode);

            car.SendData(new byte[] { 0x01, 0x0C }, 100);
            // ClearBuffer drops the RPM answer, so a read with a nonzero timeout waits and ends in
            // ERR_TIMEOUT rather than ERR_BUFFER_EMPTY.
            car.ClearBuffer();
            var cleared = Assert.Throws<VehicleInterfaceException>(() => car.ReadData(50));
            Assert.Equal(J2534Error.ERR_TIMEOUT, ((J2534Exception)cleared.InnerException).ErrorCode);
        }

        /// <summary>
        /// Each row pairs a driver code with its mapped type and the start of its text; 0x99 is no
        /// listed code, so it maps to Unknown with a generic text.
        /// </summary>
        [Theory]
        [InlineData(J2534Error.ERR_TIMEOUT, VehicleInterfaceExceptionType.ReadTimeout, "The operation timed out.")]
        [InlineData(J2534Error.ERR_BUFFER_EMPTY, VehicleInterfaceExceptionType.ReadTimeout, "The receive queue contained no new messages")]
        [InlineData(J2534Error.ERR_DEVICE_NOT_CONNECTED, VehicleInterfaceExceptionType.InterfaceNotConnected, "The J2534 device is not connected")]
        [InlineData(J2534Error.ERR_NO_FLOW_CONTROL, VehicleInterfaceExceptionType.Unknown, "No flow control filter is set")]
        [InlineData((J2534Error)0x99, VehicleInterfaceExceptionType.Unknown, "Unspecified error")]
        public void CheckErrorMapsDriverCodesToExceptionTypes(J2534Error code, VehicleInterfaceExceptionType type, string description)
        {
            // The variable is set directly because this test builds its own J2534APIWrapper
            // instead of using StandInDriver.Open.
            Environment.SetEnvironmentVariable("MIDARO_J2534_ECU", Car);
            using (var api = new J2534APIWrapper((J2534InterfaceDescription)StandInDriver.Description()))
            {
                // Opening and closing once loads the driver; before that CheckError raises
                // nothing, as the next test shows.
                api.Close(api.Open(null));
                var mapped = Assert.Throws<VehicleInterfaceException>(() => api.CheckError((int)code));
                Assert.Equal(type, mapped.ExceptionType);
                Assert.Equal(code, ((J2534Exception)mapped.InnerException).ErrorCode);
                // StartsWith is used because the driver's own text may follow the description on a
                // new line.
                Assert.StartsWith(description, mapped.InnerException.Message);
            }
        }

        [Fact]
        public void ADriverInUseFailsWithTheDriversOwnText()
        {
            J2534Interface first = Open(Car);
            using (var api = new J2534APIWrapper((J2534InterfaceDescription)first.Description))
            {
                // Nothing is loaded yet, so there is nothing to describe and no exception.
                api.CheckError((int)J2534Error.ERR_FAILED);
                // The first interface still holds the device, so this open fails with
                // ERR_DEVICE_IN_USE, mapped to Unknown.
                var inUse = Assert.Throws<VehicleInterfaceException>(() => api.Open(null));
                Assert.Equal(VehicleInterfaceExceptionType.Unknown, inUse.ExceptionType);
                Assert.Equal(J2534Error.ERR_DEVICE_IN_USE, ((J2534Exception)inUse.InnerException).ErrorCode);
                Assert.EndsWith(Environment.NewLine + "The stand-in device is already open", inUse.InnerException.Message);
            }
        }

        [Fact]
        public void MonitoringRaisesTheFramesItsFiltersPassUntilStopped()
        {
            J2534Interface car = Open(Car);
            // The collection lets the test wait up to 2000 ms for the frame the handler adds.
            var frames = new BlockingCollection<VehicleResponse>();
            EventHandler<MonitoringEventArgs> collect = (sender, e) => frames.Add(e.GetResponse());
            car.MonitoringMessageReceived += collect;
            car.StartMonitoring(new uint[] { 0x7E8 });
            Assert.True(car.IsMonitoring);

            car.PerformRequest(new byte[] { 0x01, 0x0C }, 1000, 1000);
            VehicleResponse frame;
            Assert.True(frames.TryTake(out frame, 2000));
            Assert.Equal(0x7E8u, frame.ID);
            // The raw frame of the RPM answer: length 4, 0x41 (0x01 + 0x40), PID 0x0C, then 0x1AF8
            // = 6904 = 1726 × 4, padded with zeros to 8 bytes.
            Assert.Equal(new byte[] { 0x04, 0x41, 0x0C, 0x1A, 0xF8, 0, 0, 0 }, frame.Data);

            // A stop lets the raw channel go, so monitoring starts again.
            car.StopMonitoring();
            Assert.False(car.IsMonitoring);
            car.StartMonitoring(new uint[] { 0x7E8 });

            // A handler that never returns is aborted by the stop.
            car.MonitoringMessageReceived -= collect;
            using (var never = new ManualResetEventSlim())
            {
                // Wait blocks the handler for good, since never is never set.
                car.MonitoringMessageReceived += (sender, e) => never.Wait();
                car.PerformRequest(new byte[] { 0x01, 0x0C }, 1000, 1000);
                // Gives the answer time to arrive and the handler time to block before the stop.
                Thread.Sleep(200);
                car.StopMonitoring();
                Assert.False(car.IsMonitoring);
            }
        }
    }
}
