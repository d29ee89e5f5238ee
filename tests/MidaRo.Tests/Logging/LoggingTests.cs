using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Microsoft.EntityFrameworkCore;
using Microsoft.Win32;
using MidaRo.Business.Common;
using MidaRo.Business.Data.LocalData;
using MidaRo.Business.Data.Logging;
using MidaRo.Business.Data.Measurement;
using MidaRo.Business.Vehicles;
using MidaRo.Tests.Business;
using MidaRo.VehicleInterfaceWrappers;
using MidaRo.Tests.J2534;
using Xunit;

namespace MidaRo.Tests.Logging
{
    /// <summary>
    /// Live logging over the stand-in J2534 driver and ECU (stubs/J2534), and recorded logs as the
    /// dashboard and the log viewer handle them.
    /// </summary>
    [Collection("Device environment")]
    public sealed class LoggingTests : IDisposable
    {
        /// <summary>
        /// The four PIDs the tests log, looked up once from LoggingManager's table.
        /// </summary>
        private static readonly BasePID RPM = LoggingManager.GetPIDByID(0x0C);
        private static readonly BasePID Coolant = LoggingManager.GetPIDByID(0x05);
        private static readonly BasePID Speed = LoggingManager.GetPIDByID(0x0D);
        private static readonly BasePID AFR = LoggingManager.GetPIDByID(0x24);

        public LoggingTests()
        {
            TestDataFolder.Use();
            StandInDriver.Register();
        }

        public void Dispose()
        {
            StandInDriver.Unregister();
            // Clears the interface chosen by the logging test so that later tests in the
            // collection do not start on the removed driver.
            UserSettings.Current.HardwareInterface = null;
        }

        /// <summary>
        /// Stores the customizations on a new vehicle, adds it to the VehicleManager and makes it
        /// current; Platform and ModelCode are fixed, so only the VIN varies between calls.
        /// </summary>
        private static Vehicle AddCurrentVehicle(string vin, PIDCustomizationCollection customizations)
        {
            var vehicle = new Vehicle { Name = vin, VIN = vin, Platform = "MR2", ModelCode = "MR2-300" };
            vehicle.SavePIDCustomizations(customizations);
            VehicleManager.Instance.AddVehicle(vehicle);
            VehicleManager.Instance.CurrentVehicle = vehicle;
            return vehicle;
        }

        [Fact]
        public void ALoggingRunRecordsWhatTheECUServesInTheChosenUnitsAndAlertsPastAThreshold()
        {
            var customizations = new PIDCustomizationCollection();
            // Speed is shown in mph and alerts above 60 mph; the ECU's 100 km/h is about 62.14
            // mph, so this is the one set expected to alert.
            customizations[Speed] = new PIDCustomization(Speed) { Unit = MeasurementUnit.GetByName("mph"), AlertWhenExceeds = true, ExceedsValue = 60, PlaySound = true };
            // Coolant alerts below 40 °C, but the ECU reports 50 °C, so it stays quiet.
            customizations[Coolant] = new PIDCustomization(Coolant) { AlertWhenFallsBelow = true, FallsBelowValue = 40 };
            var e85 = AFR.Parametrization.Presets.Single(p => p.ID == "E85");
            // The E85 preset's parameters are copied into the customization, which makes a lambda
            // of 1.0 read as 9.765 instead of 14.7.
            customizations[AFR] = new PIDCustomization(AFR) { SelectedParametrizationPreset = e85, ParameterValues = e85.ParameterValues.ToDictionary(p => p.Key, p => p.Value) };
            Vehicle vehicle = AddCurrentVehicle("JM1BL1S58A8000001", customizations);

            // 1726 rpm, 90 - 40 = 50 °C, 100 km/h, lambda 1.0.
            Environment.SetEnvironmentVariable("MIDARO_J2534_ECU", "vin=JM1BL1S58A8000001;rpm=1726;pid.05=5A;pid.0D=64;pid.24=80000000");
            UserSettings.Current.HardwareInterface = StandInDriver.Description();

            var manager = new LoggingManager(null);
            Assert.Contains(AFR, manager.GetAllPIDs());
            Vehicle current = VehicleManager.Instance.CurrentVehicle;
            // The sets take the customizations read back from the vehicle, so the assertions also
            // cover storing and loading them.
            var stored = current.GetPIDCustomizations();
            var sets = new[] { RPM, Coolant, Speed, AFR }.Select(p => manager.AddPIDValueSet(p, stored.GetForPID(p))).ToArray();
            // A second value set for a PID that is already logged is refused.
            Assert.Throws<InvalidOperationException>(() => manager.AddPIDValueSet(RPM, null));

            manager.StartLogging(false);
            var clock = Stopwatch.StartNew();
            // Polls for up to 15 s until every set holds a first value and a request rate has been
            // measured, so that recording starts on a running loop.
            while ((sets.Any(s => double.IsNaN(s.CurrentValue.OriginalValue)) || manager.RequestsPerSecond == 0) && clock.ElapsedMilliseconds < 15000)
                Thread.Sleep(50);
            // The stand-in answers at once, so a short recording holds thousands of samples.
            manager.StartRecording();
            Thread.Sleep(20);
            // Read before StopLogging; the assertion below only needs it above zero and reports
            // the elapsed time if it is not.
            float requestsPerSecond = manager.RequestsPerSecond;
            // Stopping logging also ends the recording, as the two assertions below check.
            manager.StopLogging();
            Assert.False(manager.IsLogging);
            Assert.False(manager.IsRecording);

            Assert.Equal(1726.0, sets[0].CurrentValue.Value);
            Assert.Equal(50.0, sets[1].CurrentValue.Value);
            Assert.Equal(100 / 1.609344, sets[2].CurrentValue.Value, 6);
            Assert.Equal("mph", sets[2].CurrentValue.TargetUnit.Name);
            Assert.Equal(9.765, sets[3].CurrentValue.Value, 6);
            // Only speed is alerting, and HadAlert confirms that it alerted.
            Assert.Equal(new[] { false, false, true, false }, sets.Select(s => s.HasAlert));
            Assert.True(sets[2].HadAlert);
            Assert.True(requestsPerSecond > 0, clock.ElapsedMilliseconds + " ms");

            // The recorded log, opened as the log viewer opens it.
            DataLog dataLog;
            DataLogEntry[] entries;
            using (var context = new LocalDataContext())
            {
                // AsNoTracking and Include load the log and its PID list detached from the
                // context, before the context is disposed.
                dataLog = context.DataLogs.Include(d => d.DataLogPIDs).AsNoTracking().Single(d => d.ID == manager.DataLog.ID);
                entries = context.DataLogEntries.Where(e => e.DataLogID == dataLog.ID).OrderBy(e => e.Time).ToArray();
            }
            Assert.Equal(vehicle.VIN, dataLog.VIN);
            // The PID list is stored by offset and sorted here because its stored order is not
            // asserted.
            Assert.Equal(new[] { 0x05, 0x0C, 0x0D, 0x24 }, dataLog.DataLogPIDs.Select(p => p.Offset).OrderBy(o => o));
            var log = new BaseDataLog();
            log.LoadFromDB(dataLog, entries);
            PIDDataStream speed = log.Data.Single(s => s.PID == Speed);
            Assert.True(speed.Values.Count > 1);
            Assert.All(speed.Values, r => Assert.Equal(100 / 1.609344, r.Value.Value, 6));
            Assert.Equal("mph", speed.TargetUnit.Name);
            Assert.All(log.Data.Single(s => s.PID == RPM).Values, r => Assert.Equal(1726.0, r.Value.Value));
        }

        [Fact]
        public void ALogSavedToTheDatabaseAndToXmlLoadsBackEqualAndExportsOneFilePerLog()
        {
            // Each run gets its own folder under the test data folder, so files from other runs do
            // not collide.
            string folder = Path.Combine(TestDataFolder.Use(), "logs-" + Guid.NewGuid().ToString("N"));
            StorageManager.EnsureDirectoryExists(folder);
            var dataLog = new DataLog { Name = "Pull", Description = "3rd gear", CreatedOn = new DateTime(2026, 12, 1, 10, 0, 0), Platform = "MR1L", VIN = "JM1BL1S58A8000002" };
            dataLog.DataLogPIDs.Add(new DataLogPID { Offset = 0x0C });
            dataLog.DataLogPIDs.Add(new DataLogPID { Offset = 0x05 });
            using (var context = new LocalDataContext())
            {
                context.DataLogs.Add(dataLog);
                // Saved first so the database assigns dataLog.ID for the entries below.
                context.SaveChanges();
                for (int i = 0; i < 5; i++)
                {
                    // RPM at 0, 0.1 … 0.4 s, rising by 333.3 each step, and coolant 0.05 s after
                    // each, so the two PIDs interleave when ordered by time.
                    context.DataLogEntries.Add(new DataLogEntry { DataLogID = dataLog.ID, Time = i * 0.1, Offset = 0x0C, Value = 1000 + i * 333.3 });
                    context.DataLogEntries.Add(new DataLogEntry { DataLogID = dataLog.ID, Time = i * 0.1 + 0.05, Offset = 0x05, Value = 80 + i });
                }
                context.SaveChanges();
            }

            BaseDataLog fromDB = LoadFromDB(dataLog.ID);
            // The legacy platform code is read as the platform's code.
            Assert.Equal("MR1", fromDB.Platform);
            string xml = Path.Combine(folder, "log.xml");
            fromDB.SaveToXml(xml);
            var fromXml = new BaseDataLog();
            fromXml.LoadFromFile(xml);
            AssertEqual(fromDB, fromXml);

            // Saving the log loaded from XML adds a new row instead of updating the original; the
            // highest ID for this VIN is taken as that copy.
            fromXml.SaveToDB();
            int copyID;
            using (var context = new LocalDataContext())
                copyID = context.DataLogs.Where(d => d.VIN == dataLog.VIN).Max(d => d.ID);
            Assert.NotEqual(dataLog.ID, copyID);
            AssertEqual(fromDB, LoadFromDB(copyID));

            // The log viewer's export: one XML per log, same names made unique, in one archive.
            string temp = Path.Combine(folder, "export");
            StorageManager.EnsureDirectoryExists(temp);
            var files = new[] { fromDB, fromXml }.Select(l =>
            {
                // Both logs are named "Pull", so MakeUnique turns the second file into "Pull
                // (1).xml".
                string file = StorageManager.MakeUnique(Path.Combine(temp, StorageManager.MakeValidFilename(l.Name) + ".xml"));
                l.SaveToXml(file);
                return file;
            }).ToList();
            // The archive may replace an older file; the temporary folder goes afterwards.
            string zip = Path.Combine(folder, "logs.zip");
            File.WriteAllText(zip, "an older file");
            StorageManager.CreateArchive(files, zip);
            using (ZipArchive archive = ZipFile.OpenRead(zip))
                Assert.Equal(new[] { "Pull (1).xml", "Pull.xml" }, archive.Entries.Select(e => e.FullName).OrderBy(n => n));
            // Deleting returns true once, then false because the folder is already gone.
            Assert.True(StorageManager.TryDeleteDirectory(temp));
            Assert.False(Directory.Exists(temp));
            Assert.False(StorageManager.TryDeleteDirectory(temp));

            // A file that is no log is refused; an unknown platform is asked for, and a cancel ends loading.
            File.WriteAllText(Path.Combine(folder, "other.xml"), "<other />");
            Assert.Throws<MidaRorException>(() => new BaseDataLog().LoadFromFile(Path.Combine(folder, "other.xml")));
            // Swapping the platform attribute for an unknown code makes loading call
            // UnknownPlatformSelector; its answer becomes the platform.
            File.WriteAllText(xml, File.ReadAllText(xml).Replace("platform=\"MR1\"", "platform=\"XX9\""));
            var unknown = new BaseDataLog { UnknownPlatformSelector = () => "MR2" };
            unknown.LoadFromFile(xml);
            Assert.Equal("MR2", unknown.Platform);
            Assert.Throws<OperationCanceledException>(() => new BaseDataLog { UnknownPlatformSelector = () => null }.LoadFromFile(xml));
        }

        /// <summary>
        /// Loads the header with its PID list and the entries in time order, both detached, and
        /// builds the log before the context is disposed.
        /// </summary>
        private static BaseDataLog LoadFromDB(int id)
        {
            using (var context = new LocalDataContext())
            {
                var log = new BaseDataLog();
                log.LoadFromDB(
                    context.DataLogs.Include(d => d.DataLogPIDs).AsNoTracking().First(d => d.ID == id),
                    context.DataLogEntries.Where(e => e.DataLogID == id).OrderBy(e => e.Time).AsNoTracking().ToArray());
                return log;
            }
        }

        /// <summary>
        /// Compares the header fields, the PID order and each stream's times and original values;
        /// displayed values are left out, so unit settings do not affect equality.
        /// </summary>
        private static void AssertEqual(BaseDataLog expected, BaseDataLog actual)
        {
            Assert.Equal(new object[] { expected.Name, expected.Description, expected.CreatedOn, expected.Platform, expected.VIN },
                new object[] { actual.Name, actual.Description, actual.CreatedOn, actual.Platform, actual.VIN });
            Assert.Equal(expected.Data.Select(s => s.PID), actual.Data.Select(s => s.PID));
            foreach (var pair in expected.Data.Zip(actual.Data, (e, a) => new { e, a }))
            {
                Assert.Equal(pair.e.Values.Select(r => r.Time), pair.a.Values.Select(r => r.Time));
                Assert.Equal(pair.e.Values.Select(r => r.Value.OriginalValue), pair.a.Values.Select(r => r.Value.OriginalValue));
            }
        }
    }
}
