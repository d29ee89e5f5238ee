using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using MidaRo.Business.Common;
using MidaRo.Business.Data.ECU;
using MidaRo.Business.Data.TuneCustomizer;
using MidaRo.Business.Data.Tunes;
using MidaRo.Business.Licensing;
using MidaRo.Business.Vehicles;
using MidaRo.Infrastructure;
using MidaRo.OBDServices;
using MidaRo.OBDServices.Managers;
using MidaRo.OBDServices.Services;
using MidaRo.OBDServices.Tasks;
using MidaRo.VehicleInterfaceWrappers;

namespace MidaRo.Business.Install
{
    /// <summary>
    /// Runs the steps of a flash over the chosen vehicle interface, opened at the first step and
    /// closed on Dispose: backing up the ECU's calibration, writing a calibration and clearing the
    /// DTCs. Every step needs a licence that allows flashing the connected car's VIN.
    /// What FlashTune writes depends on the action: the given tune's tables (its calibration bytes,
    /// FlashTune) or the backed-up stock calibration (FlashOriginalTune, FlashOnly), each with the
    /// current vehicle's customizer profile, or the whole backup unchanged (ReflashBackup).
    /// </summary>
    public sealed class InstallManager : IDisposable
    {
        public enum FlashingAction
        {
            FlashTune,
            FlashOriginalTune,
            FlashOnly,
            ReflashBackup
        }

        private readonly IUIContext uiContext;
        private readonly FlashingAction action;
        private readonly XmlTune tune;
        private IVehicleInterface vehicleInterface;
        private Vehicle vehicle;

        public InstallManager(IUIContext uiContext, FlashingAction action, XmlTune tune = null)
        {
            if (action == FlashingAction.FlashTune && tune == null)
                throw new ArgumentNullException(nameof(tune));
            this.uiContext = uiContext;
            this.action = action;
            this.tune = tune;
        }

        /// <summary>
        /// The vehicle whose platform and customizer profile are flashed: the current one.
        /// </summary>
        internal Vehicle Vehicle
        {
            get { return this.vehicle ?? (this.vehicle = VehicleManager.Instance.CurrentVehicle); }
            set { this.vehicle = value; }
        }

        public void BackupFirmware(IProgressContext progress)
        {
            this.Run(vin => this.BackupFirmware(this.vehicleInterface, vin, progress));
        }

        public void FlashTune(IProgressContext progress)
        {
            this.Run(vin => this.FlashTune(this.vehicleInterface, vin, progress));
        }

        public void ClearDTCs(IProgressContext progress)
        {
            this.Run(vin => ClearDTCs(this.vehicleInterface));
        }

        public void Dispose()
        {
            this.vehicleInterface?.Dispose();
            this.vehicleInterface = null;
        }

        /// <summary>
        /// The licence is checked before the car is touched, and again with the car's VIN.
        /// </summary>
        private void Run(Action<string> step)
        {
            if (!License.Current.CanFlash)
                throw new MidaRorException("This licence does not allow flashing.");
            if (this.vehicleInterface == null)
                this.vehicleInterface = this.OpenVehicleInterface();
            string vin = new DiagnosticServiceManager(this.vehicleInterface).ReadVIN();
            if (!License.Current.CanFlashVIN(vin))
                throw new MidaRorException("This licence does not allow flashing the vehicle " + vin + ".");
            step(vin);
        }

        private IVehicleInterface OpenVehicleInterface()
        {
            IVehicleInterfaceDescription description = UserSettings.Current.HardwareInterface ?? this.uiContext.ShowChooseVehicleInterfaceWindow();
            if (description == null)
                throw new OperationCanceledException();
            return VehicleManager.OpenEngineInterface(description);
        }

        /// <summary>
        /// Reads the calibration regions. The read is kept as the car's backup when the ECU holds
        /// stock firmware; a backup of MidaRo firmware would not be the original, so the stored one
        /// stays.
        /// </summary>
        internal ROMRegionList BackupFirmware(IVehicleInterface vehicleInterface, string vin, IProgressContext progress)
        {
            FirmwareLayout layout = this.Layout;
            FirmwareOrigin origin = new FirmwareOriginDetector().DetectOrigin(vehicleInterface, layout.CreateOriginDefinition());
            ROMRegionList regions = new RomRegionReader().ReadRomRegions(vehicleInterface, layout.CreateReadDefinition(), new ProgressListener(progress, vehicleInterface));
            if (origin == FirmwareOrigin.Stock)
            {
                XElement backup = regions.ToXElement("Backup");
                // ToXElement leaves out the hash: it is added so that a changed backup is refused.
                using (SHA1 sha1 = SHA1.Create())
                {
                    foreach (var pair in backup.Elements("Region").Zip(regions, (element, region) => new { element, region }))
                        pair.element.SetAttributeValue("hash", sha1.ComputeHash(pair.region.Data).ToHexString(false));
                }
                StorageManager.EnsureDirectoryExists(Path.GetDirectoryName(BackupPath(vin)));
                backup.Save(BackupPath(vin));
            }
            return regions;
        }

        /// <summary>
        /// A failure once the erase has begun ends in BrickedECUException.
        /// </summary>
        internal void FlashTune(IVehicleInterface vehicleInterface, string vin, IProgressContext progress)
        {
            WriteFirmwareDefinition definition = this.Layout.CreateWriteDefinition(this.GetRegionsToWrite(vin));
            var listener = new ProgressListener(progress, vehicleInterface);
            try
            {
                new FirmwareWriter().WriteFirmware(vehicleInterface, definition, listener);
            }
            catch (Exception e) when (listener.FirmwareErased)
            {
                throw new BrickedECUException("The ECU's firmware was erased but not written again: " + e.Message, e);
            }
        }

        internal static void ClearDTCs(IVehicleInterface vehicleInterface)
        {
            new DiagnosticSession(vehicleInterface).ClearDiagnosticInformation();
        }

        internal ROMRegionList GetRegionsToWrite(string vin)
        {
            if (this.action == FlashingAction.ReflashBackup)
                return LoadBackup(vin);

            FirmwareLayout layout = this.Layout;
            ROMRegion calibration = layout.Calibration;
            ROMRegion profile = layout.Profile;
            byte[] tableData = this.action == FlashingAction.FlashTune
                ? this.tune.TableData
                : LoadBackup(vin).Single(r => r.Offset == calibration.Offset).Data;
            byte[] profileData;
            using (var stream = new MemoryStream())
            {
                (this.Vehicle?.GetTuneCustomizerProfile() ?? new TuneCustomizerProfile(this.Model)).Save(stream);
                profileData = stream.ToArray();
            }
            byte[] profileImage = layout.Identifier
                .Concat(((uint)profileData.Length).ToByteArray())
                .Concat(profileData).ToArray();
            if (profileImage.Length < profile.Size)
                profileImage = profileImage.Concat(Enumerable.Repeat((byte)0xFF, (int)profile.Size - profileImage.Length)).ToArray();

            // Data of another length than its region is refused by the region (FormatException).
            var regions = new ROMRegionList(new XElement("Regions"));
            regions.Add(new ROMRegion(calibration.Offset, calibration.Size, tableData ?? new byte[0]));
            regions.Add(new ROMRegion(profile.Offset, profile.Size, profileImage));
            return regions;
        }

        /// <summary>
        /// The tune's model, else the current vehicle's; null when not installed.
        /// </summary>
        private ModelDefinition Model
        {
            get
            {
                string platformCode = this.tune != null ? this.tune.Platform : this.Vehicle?.Platform;
                string modelCode = this.tune != null ? this.tune.ModelCode : this.Vehicle?.ModelCode;
                return PlatformDefinition.GetByCodeOrLegacyCode(platformCode)?.GetModelDefinition(modelCode);
            }
        }

        private FirmwareLayout Layout
        {
            get
            {
                ModelDefinition model = this.Model;
                FirmwareLayout layout = model == null ? null : FirmwareLayout.For(model);
                if (layout == null)
                    throw new MidaRorException("Flashing is not available for this vehicle's model.");
                return layout;
            }
        }

        internal static string BackupPath(string vin)
        {
            return Path.Combine(StorageManager.BaseStoragePath, "Backups", StorageManager.MakeValidFilename(vin) + ".xml");
        }

        /// <summary>
        /// A region whose data no longer matches its hash throws FormatException.
        /// </summary>
        private static ROMRegionList LoadBackup(string vin)
        {
            if (!File.Exists(BackupPath(vin)))
                throw new MidaRorException("There is no backup of the vehicle " + vin + "'s ECU.");
            return new ROMRegionList(XElement.Load(BackupPath(vin)));
        }

        /// <summary>
        /// Shows the reader's and writer's stages and progress, with the battery voltage at each
        /// step; a cancel stops a read, and a write can no longer be cancelled once the erase begins.
        /// </summary>
        private sealed class ProgressListener : IReadFirmwareListener, IWriteFirmwareListener
        {
            private readonly IProgressContext progress;
            private readonly IVehicleInterface vehicleInterface;

            public ProgressListener(IProgressContext progress, IVehicleInterface vehicleInterface)
            {
                this.progress = progress;
                this.vehicleInterface = vehicleInterface;
            }

            public bool FirmwareErased { get; private set; }

            public bool CanContinueRead(int current, int total)
            {
                this.UpdateProgress(current, total);
                return !this.progress.Canceled;
            }

            private void UpdateProgress(int current, int total)
            {
                this.progress.UpdateProgress(current, total);
                this.progress.UpdateBatteryVoltage(this.vehicleInterface.GetBatteryVoltage());
            }

            public void ReportReadStatus(ReadFirmwareStatus status)
            {
                this.progress.UpdateStatus(status.ToString());
            }

            public void ReportWriteProgress(int current, int total)
            {
                this.UpdateProgress(current, total);
            }

            public void ReportWriteStatus(WriteFirmwareStatus status)
            {
                if (status == WriteFirmwareStatus.EraseFirmware)
                    this.progress.SetCanCancel(false);
                this.FirmwareErased = status >= WriteFirmwareStatus.EraseFirmware && status < WriteFirmwareStatus.ReturnToDefaultSession;
                this.progress.UpdateStatus(status.ToString());
            }
        }
    }
}
