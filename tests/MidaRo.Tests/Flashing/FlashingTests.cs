/*
 * Runs backups, flashes, DTC clearing and refused unlocks against an ECU whose flash lives in a
 * per-test image file and whose DTC list lives in a text file, then checks those files byte for
 * byte. The constructor registers the driver and fills a 64 KiB image from a seeded Random. It
 * also writes two DTCs, saves a customizer profile with one disabled DTC, and deletes any earlier
 * backup for the VIN. Dispose closes the open interface, unregisters the driver and removes the
 * folder. Open keeps at most one interface open, Manager builds an InstallManager for the test
 * vehicle, and Progress records what the steps report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.Win32;
using MidaRo.Business.Common;
using MidaRo.Business.Data.Tunes;
using MidaRo.Business.Install;
using MidaRo.Business.Vehicles;
using MidaRo.OBDServices;
using MidaRo.OBDServices.Managers;
using MidaRo.OBDServices.Services;
using MidaRo.OBDServices.Tasks;
using MidaRo.Tests.Business;
using MidaRo.VehicleInterfaceWrappers;
using MidaRo.Tests.J2534;
using Xunit;

namespace MidaRo.Tests.Flashing
{
    /// <summary>
    /// Backing up, flashing and clearing DTCs as InstallManager does them, over the stand-in J2534
    /// driver whose ECU holds its flash memory in an image file (stubs/J2534/ecu.c). The licence
    /// allows no flashing here, so past the licence test these run behind the check: the install
    /// manager's steps on an opened interface, and the reader and writer it creates.
    /// </summary>
    [Collection("Device environment")]
    public sealed class FlashingTests : IDisposable
    {
        /// <summary>
        /// The VIN appears both in the ECU data given to the driver and on the test vehicle;
        /// backups are stored and looked up by it.
        /// </summary>
        private const string Vin = "JM1BL1S58A1234567";
        // Model MR1-101's calibration (Platforms.xml) at 8000 (200 bytes); MR1's secrets and profile
        // region at 8400 (400 bytes) in Install/Firmware.xml.
        private const string Keys = ";key.1=5A17C3;key.2=3C96E1B4";
        private const int Calibration = 0x8000, Size = 0x200, Profile = 0x8400;

        /// <summary>
        /// A fresh folder per test instance, removed in Dispose, so each test gets its own image
        /// and DTC file.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "midaro-flash-" + Guid.NewGuid().ToString("N"));
        private readonly string imagePath;
        private readonly string dtcPath;
        /// <summary>
        /// The image as written before any step; comparing against it shows which bytes a step
        /// changed.
        /// </summary>
        private readonly byte[] original = new byte[0x10000];
        private readonly Vehicle vehicle = new Vehicle { VIN = Vin, Platform = "MR1", ModelCode = "MR1-101" };
        private IVehicleInterface vehicleInterface;

        public FlashingTests()
        {
            StandInDriver.Register();

            Directory.CreateDirectory(folder);
            // Seed 9 makes the image the same on every run.
            new Random(9).NextBytes(original);
            imagePath = Path.Combine(folder, "ecu.bin");
            dtcPath = Path.Combine(folder, "dtcs");
            File.WriteAllBytes(imagePath, original);
            File.WriteAllText(dtcPath, "P0171 P0420\n");
            var profile = vehicle.GetTuneCustomizerProfile();
            // One disabled DTC gives the customizer profile content to be written into the profile
            // region.
            profile.DisabledDTCs.Add(vehicle.ModelDefinition.GetAllMaskableDTCs().First());
            vehicle.SaveTuneCustomizerProfile(profile);
            TestDataFolder.Use();
            // Removes a backup left for this VIN by an earlier test in the shared data folder, so
            // the first backup here is read from this image. File.Delete does nothing when there
            // is no such file.
            File.Delete(InstallManager.BackupPath(Vin));
        }

        public void Dispose()
        {
            // Closes the interface so the next test's open is not refused as in use.
            vehicleInterface?.Dispose();
            StandInDriver.Unregister();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Opens the stand-in driver as the program does, with an ECU holding the image file and
        /// the DTC file, plus the given entries.
        /// </summary>
        private IVehicleInterface Open(string more = Keys)
        {
            // The driver refuses a second open while one is held, so the previous interface is
            // closed first.
            vehicleInterface?.Dispose();
            // The ECU data is one string of key=value entries separated by semicolons. The more
            // argument begins with a semicolon, so Keys plus ";battery_mv=12600" adds an entry,
            // while passing only the key.1 entry leaves key.2 out.
            return vehicleInterface = StandInDriver.Open("vin=" + Vin + ";image=" + imagePath + ";dtc_file=" + dtcPath + more);
        }

        private InstallManager Manager(InstallManager.FlashingAction action, XmlTune tune = null)
        {
            // Every manager is bound to the test vehicle, whose VIN, platform and model match the
            // ECU data and the tunes built here.
            return new InstallManager(null, action, tune) { Vehicle = vehicle };
        }

        private static XmlTune Tune(int size)
        {
            // Seeding with the size makes a tune of a given size the same on every run. Tune(Size
            // + 1) holds one byte more than the 0x200-byte calibration region.
            var data = new byte[size];
            new Random(size).NextBytes(data);
            return new XmlTune { Platform = "MR1", ModelCode = "MR1-101", TableData = data };
        }

        private byte[] Image(int offset, int count)
        {
            // Reads the file again, so the bytes are what the ECU wrote; Take stops at the end of
            // the file when count runs past it.
            return File.ReadAllBytes(imagePath).Skip(offset).Take(count).ToArray();
        }

        [Fact]
        public void AnUnlicensedRunIsRefusedBeforeTheCarIsTouched()
        {
            using (var manager = new InstallManager(null, InstallManager.FlashingAction.FlashTune, Tune(Size)))
            {
                var progress = new Progress();
                // Each of the three steps is refused with a MidaRorException, and the flash's
                // message names the licence.
                Assert.Contains("licence", Assert.Throws<MidaRorException>(() => manager.FlashTune(progress)).Message);
                Assert.Throws<MidaRorException>(() => manager.BackupFirmware(progress));
                Assert.Throws<MidaRorException>(() => manager.ClearDTCs(progress));
                // No status was reported, so the refusal came before any step began.
                Assert.Empty(progress.Statuses);
            }
            Assert.Equal(original, File.ReadAllBytes(imagePath));
            Assert.Equal("P0171 P0420\n", File.ReadAllText(dtcPath));
        }

        [Fact]
        public void ABackupReadsTheRegionsTheECUHoldsAndKeepsThem()
        {
            var progress = new Progress();
            // FlashOriginalTune only sets the action; this BackupFirmware overload works on the
            // interface already opened.
            ROMRegionList read = Manager(InstallManager.FlashingAction.FlashOriginalTune).BackupFirmware(Open(), Vin, progress);

            // The two regions come back in offset order: the calibration, then the profile region.
            Assert.Equal(new uint[] { Calibration, Profile }, read.Select(r => r.Offset));
            Assert.Equal(Image(Calibration, Size), read[0].Data);
            // The profile region is read in full, 0x400 bytes, not just the part holding data.
            Assert.Equal(Image(Profile, 0x400), read[1].Data);
            var stored = new ROMRegionList(XElement.Load(InstallManager.BackupPath(Vin)));
            // The backup file parsed back holds the same data the read returned.
            Assert.Equal(read.Select(r => r.Data), stored.Select(r => r.Data));
            // The statuses arrive in this order: privileged session, unlock, download, then
            // default session and reset.
            Assert.Equal(new[] { "EnablePrivilegedSession", "UnlockECU", "DownloadData", "ReturnToDefaultSession", "ResetECU" }, progress.Statuses);
            // Steps keeps the totalPhases last reported, 2 here.
            Assert.Equal(2, progress.Steps);
        }

        [Fact]
        public void FlashingWritesTheTunesCalibrationAndTheProfileAndLeavesTheRestAlone()
        {
            // A backup taken while the ECU holds stock firmware, which later steps must keep.
            Manager(InstallManager.FlashingAction.FlashOriginalTune).BackupFirmware(Open(), Vin, new Progress());
            string stockBackup = File.ReadAllText(InstallManager.BackupPath(Vin));
            XmlTune tune = Tune(Size);
            var progress = new Progress();

            // battery_mv=12600 in the ECU data reaches the progress as 12.6 V.
            Manager(InstallManager.FlashingAction.FlashTune, tune).FlashTune(Open(Keys + ";battery_mv=12600"), Vin, progress);

            int n = vehicle.TuneCustomizerProfile.Length;
            // The profile length n in four big-endian bytes: for n = 300 these are 00 00 01 2C.
            byte[] length = { (byte)(n >> 24), (byte)(n >> 16), (byte)(n >> 8), (byte)n };
            byte[] profile = Encoding.ASCII.GetBytes("MIDARO").Concat(length).Concat(vehicle.TuneCustomizerProfile).ToArray();
            Assert.Equal(tune.TableData, Image(Calibration, Size));
            // The rest of the 0x400-byte region is 0xFF, the value an erased region reads as after
            // the interrupted write below.
            Assert.Equal(profile.Concat(Enumerable.Repeat((byte)0xFF, 0x400 - profile.Length)), Image(Profile, 0x400));
            // With calibration at 0x8000, size 0x200 and profile at 0x8400, the untouched ranges
            // are 0x0000–0x7FFF, 0x8200–0x83FF and 0x8800–0xFFFF.
            Assert.Equal(original.Take(Calibration), Image(0, Calibration));
            Assert.Equal(original.Skip(Calibration + Size).Take(Profile - Calibration - Size), Image(Calibration + Size, Profile - Calibration - Size));
            Assert.Equal(original.Skip(Profile + 0x400), Image(Profile + 0x400, original.Length));
            // CanCancel starts true, so false shows the flash turned cancelling off.
            Assert.False(progress.CanCancel);
            Assert.Equal(2, progress.Steps);
            Assert.Equal(12.6f, progress.BatteryVoltage, 3);

            // The ECU now holds MidaRo firmware: a new backup keeps the stock one.
            Manager(InstallManager.FlashingAction.FlashOriginalTune).BackupFirmware(Open(), Vin, new Progress());
            // The backup file's text is unchanged, so it still holds the stock regions.
            Assert.Equal(stockBackup, File.ReadAllText(InstallManager.BackupPath(Vin)));

            // Backup and flash: the stock calibration with the profile.
            Manager(InstallManager.FlashingAction.FlashOriginalTune).FlashTune(Open(), Vin, new Progress());
            // The calibration is written back from the stock backup, and the profile region again
            // holds the profile; only profile.Length bytes are compared there.
            Assert.Equal(original.Skip(Calibration).Take(Size), Image(Calibration, Size));
            Assert.Equal(profile, Image(Profile, profile.Length));
        }

        [Fact]
        public void AnInterruptedWriteBricksTheECUAndReflashingTheBackupRestoresIt()
        {
            // A backup must exist for the ReflashBackup at the end of this test.
            Manager(InstallManager.FlashingAction.FlashOnly).BackupFirmware(Open(), Vin, new Progress());

            // Power is lost after the calibration's block, during the profile's.
            var bricked = Assert.Throws<BrickedECUException>(() =>
                Manager(InstallManager.FlashingAction.FlashTune, Tune(Size)).FlashTune(Open(Keys + ";fail_after_blocks=1"), Vin, new Progress()));
            // BrickedECUException wraps the read timeout from the ECU that stopped answering.
            Assert.Equal(VehicleInterfaceExceptionType.ReadTimeout, Assert.IsType<VehicleInterfaceException>(bricked.InnerException).ExceptionType);
            // The profile region is all 0xFF: it had been erased when the write stopped.
            Assert.All(Image(Profile, 0x400), b => Assert.Equal(0xFF, b));

            Manager(InstallManager.FlashingAction.ReflashBackup).FlashTune(Open(), Vin, new Progress());
            // The reflash restores the whole image byte for byte.
            Assert.Equal(original, File.ReadAllBytes(imagePath));
        }

        [Fact]
        public void ClearingDTCsEmptiesTheECUsList()
        {
            IVehicleInterface car = Open();
            // Service 03 reads stored DTCs. The reply is 0x43 (0x03 + 0x40), a count of 2, then
            // P0171 as 01 71 and P0420 as 04 20 from the DTC file.
            Assert.Equal(new byte[] { 0x43, 2, 0x01, 0x71, 0x04, 0x20 }, car.PerformRequest(new byte[] { 0x03 }, 2000, 2000).Data);

            // ClearDTCs is static and works on the open interface directly.
            InstallManager.ClearDTCs(car);

            Assert.Equal(new byte[] { 0x43, 0 }, car.PerformRequest(new byte[] { 0x03 }, 2000, 2000).Data);
            // The ECU writes its emptied list back to the DTC file.
            Assert.Equal(string.Empty, File.ReadAllText(dtcPath));
        }

        [Fact]
        public void NegativeResponsesAndARefusedKeyStopBeforeTheFirmwareIsErased()
        {
            // A wrong secret: the key is refused, three times locks the level.
            var definition = new WriteFirmwareDefinition { Regions = Manager(InstallManager.FlashingAction.FlashTune, Tune(Size)).GetRegionsToWrite(Vin), SecurityLevel = SecurityLevel.Level2, SecurityKey = "3C96E1B5" };
            IVehicleInterface car = Open();
            var writer = new FirmwareWriter();
            // All three attempts share one open interface, so the ECU counts them: two InvalidKey
            // answers, then ExceedNumberOfAttempts.
            Assert.Equal(OBDNegativeResponseType.InvalidKey, Assert.Throws<OBDNegativeResponseException>(() => writer.WriteFirmware(car, definition, new Progress())).ResponseType);
            Assert.Equal(OBDNegativeResponseType.InvalidKey, Assert.Throws<OBDNegativeResponseException>(() => writer.WriteFirmware(car, definition, new Progress())).ResponseType);
            Assert.Equal(OBDNegativeResponseType.ExceedNumberOfAttempts, Assert.Throws<OBDNegativeResponseException>(() => writer.WriteFirmware(car, definition, new Progress())).ResponseType);

            // Without a secret for programming the ECU refuses the level; no erase has begun, so the
            // flash ends in the ECU's refusal, not in a bricked ECU.
            var unlock = Assert.Throws<OBDNegativeResponseException>(() =>
                Manager(InstallManager.FlashingAction.FlashTune, Tune(Size)).FlashTune(Open(";key.1=5A17C3"), Vin, new Progress()));
            Assert.Equal(OBDNegativeResponseType.SubFunctionNotSupported, unlock.ResponseType);
            // Neither the refused keys nor the refused level changed the image.
            Assert.Equal(original, File.ReadAllBytes(imagePath));
        }

        [Fact]
        public void ARegionOfTheWrongLengthOrHashIsRefusedBeforeWriting()
        {
            // A 0x201-byte tune does not fit the 0x200-byte calibration region and is refused with
            // a FormatException.
            Assert.Throws<FormatException>(() => Manager(InstallManager.FlashingAction.FlashTune, Tune(Size + 1)).FlashTune(Open(), Vin, new Progress()));

            Manager(InstallManager.FlashingAction.FlashOnly).BackupFirmware(Open(), Vin, new Progress());
            XElement backup = XElement.Load(InstallManager.BackupPath(Vin));
            XElement tables = backup.Elements("Region").First();
            byte[] changed = Convert.FromBase64String(tables.Value);
            // Flips the lowest bit of byte 5 of the first region's data while its hash attribute
            // stays as stored.
            changed[5] ^= 1;
            tables.Value = Convert.ToBase64String(changed);
            backup.Save(InstallManager.BackupPath(Vin));
            // The reflash checks the backup's hash before writing and stops with this message.
            Assert.Equal("Hash for data don't match.", Assert.Throws<FormatException>(() => Manager(InstallManager.FlashingAction.ReflashBackup).FlashTune(Open(), Vin, new Progress())).Message);

            // A read checks each region against the hash the definition gives (here the profile's).
            var expected = new XElement("Regions", new XElement("Region", tables.Attribute("offset"), tables.Attribute("size"), backup.Elements("Region").Last().Attribute("hash")));
            var definition = new ReadFirmwareDefinition { Regions = new ROMRegionList(expected), SecurityLevel = SecurityLevel.Level1, SecurityKey = "5A17C3" };
            Assert.Throws<FormatException>(() => new RomRegionReader().ReadRomRegions(Open(), definition, new Progress()));
            // None of the refused steps wrote to the image.
            Assert.Equal(original, File.ReadAllBytes(imagePath));
        }

        /// <summary>
        /// The progress display as the steps drive it; also the listener of the reader and writer
        /// run directly.
        /// </summary>
        private sealed class Progress : IProgressContext, IReadFirmwareListener, IWriteFirmwareListener
        {
            /// <summary>
            /// Every status text, in the order reported.
            /// </summary>
            public readonly List<string> Statuses = new List<string>();
            public int Steps;
            public float BatteryVoltage;
            /// <summary>
            /// Starts true, so a false value shows SetCanCancel(false) was called.
            /// </summary>
            public bool CanCancel = true;

            public bool Canceled { get; set; }

            public void Finish() { }

            public void Cancel() { }

            public void UpdateStatus(string statusText) { Statuses.Add(statusText); }

            public void UpdateProgress(int currentPhase, int totalPhases) { Steps = totalPhases; }

            public void SetCanCancel(bool value) { CanCancel = value; }

            public void UpdateTimeRemaining(TimeSpan timeRemaining) { }

            public void UpdateBatteryVoltage(float batteryVoltage) { BatteryVoltage = batteryVoltage; }

            public void SetDefiniteProgress(bool value) { }

            /// <summary>
            /// Always lets a read go on, so no read stops early.
            /// </summary>
            public bool CanContinueRead(int current, int total) { return true; }

            public void ReportReadStatus(ReadFirmwareStatus status) { }

            public void ReportWriteProgress(int current, int total) { }

            public void ReportWriteStatus(WriteFirmwareStatus status) { }
        }
    }
}
