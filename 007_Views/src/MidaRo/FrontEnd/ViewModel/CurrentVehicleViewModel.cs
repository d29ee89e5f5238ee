/*
 * Shows the vehicle held in VehicleManager.Instance.CurrentVehicle and exposes commands that act
 * on it. The vehicle is cached in a field at construction and re-read whenever a
 * VehicleChangedMessage arrives; a change notification for all properties then makes bindings
 * re-query every getter. Most commands only send messenger requests for other components to
 * handle. Identify does its own work: it adds or updates the detected vehicle, migrating older
 * settings for new ones, makes it current, and broadcasts VehicleChangedMessage.
 */
using System;
using System.Linq;
using System.Windows.Input;
using MidaRo.Business.Common;
using MidaRo.Business.Data;
using MidaRo.Business.Data.LocalData;
using MidaRo.Business.Licensing;
using MidaRo.Business.Vehicles;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.CommandWpf;

namespace MidaRo.FrontEnd.ViewModel
{
    public class CurrentVehicleViewModel
        : ViewModelBase
    {
        public CurrentVehicleViewModel(IUIContext uiContext)
        {
            this.uiContext = uiContext;
            this.currentVehicle = VehicleManager.Instance.CurrentVehicle;

            MessengerInstance.Register<VehicleChangedMessage>(this,
                message =>
                {
                    this.currentVehicle = VehicleManager.Instance.CurrentVehicle;
                    // An empty property name tells WPF bindings that every property changed, so
                    // Name, VIN, CanFlash, IsSelected and the rest are all re-evaluated.
                    RaisePropertyChanged(String.Empty);
                });
        }

        public String Name
        {
            get
            {
                if (!this.IsSelected)
                    return Strings.CurrentVehicleViewModel_NoneSelected;
                return this.currentVehicle.Name;
            }
        }

        public String Notes
        {
            get
            {
                // Unlike VIN and ModelCode, Notes yields null rather than the placeholder text
                // when nothing is selected.
                return this.currentVehicle?.Notes;
            }
        }

        public String VIN
        {
            get
            {
                // The placeholder also appears when a vehicle is selected but its VIN is null.
                return this.currentVehicle?.VIN ?? Strings.CurrentVehicleViewModel_NoneSelected;
            }
        }

        public String Platform
        {
            get
            {
                if (this.currentVehicle != null)
                    return this.currentVehicle.PlatformDefinition?.Name ?? (currentVehicle.Platform + " (" + Strings.PlatformDefinition_AdditionalInfo + ")");
                return Strings.CurrentVehicleViewModel_NoneSelected;

            }
        }

        public String ModelCode
        {
            get
            {
                return this.currentVehicle?.ModelCode ?? Strings.CurrentVehicleViewModel_NoneSelected;
            }
        }

        public Boolean IsSelected
        {
            get
            {
                return this.currentVehicle != null;
            }
        }

        public Boolean CanFlash
        {
            get
            {
                // Flashing needs a known platform definition. A license entry whose VIN equals
                // this vehicle's VIN allows it; otherwise UnlimitedFlashing decides.
                if (IsSelected && this.currentVehicle?.PlatformDefinition != null)
                {
                    // Does this VIN match any licensed vehicle?
                    if (License.Current.Vehicles.Any(v => (v.VIN == this.currentVehicle.VIN)))
                        return true;

                    return License.Current.UnlimitedFlashing;
                }
                else
                    return false;
            }
        }
        public Boolean LicenseCanConnectToVehicle
        {
            get
            {
                // True for any build type other than Sideloaded. Sideloaded builds also need
                // HasAllowedInstalledPlatforms.
                return License.Current.BuildType != BuildType.Sideloaded || License.Current.HasAllowedInstalledPlatforms;
            }
        }

        public ICommand ChangeCommand
        {
            get
            {
                // Each command is created on first access and cached, so bindings always get the
                // same instance.
                if (this.changeCommand == null)  this.changeCommand = new RelayCommand(() => this.MessengerInstance.Send(new ChangeVehicleRequestMessage()));
                return this.changeCommand;
            }
        }

        public RelayCommand ManageCommand
        {
            get
            {
                if (this.manageCommand == null)
                    this.manageCommand = new RelayCommand(Manage);
                return this.manageCommand;
            }
        }

        void Manage()
        {
            this.MessengerInstance.Send(new ManageVehiclesRequestMessage(DialogService.WindowKind.ManageVehicles));
            // The manage request is sent before the drop-down is asked to close.
            this.MessengerInstance.Send(new CloseDropDownMessage());
        }

        public ICommand IdentifyCommand
        {
            get
            {
                if (this.identifyCommand == null)
                    this.identifyCommand = new RelayCommand(Identify);
                return this.identifyCommand;
            }
        }

        void Identify()
        {
            bool existingVehicle;
            bool requiresMigration;

            // The out flags report whether the vehicle is already known and whether older settings
            // need migrating. The migration flag is consulted only for new vehicles.
            Vehicle vehicle = VehicleManager.Instance.IdentifyVehicle(this.uiContext, out existingVehicle, out requiresMigration);

            if (!existingVehicle)
            {
                // Settings are copied onto the vehicle before AddVehicle so that the stored
                // vehicle carries them. The old settings are removed only after the add, so an
                // exception in either step leaves the old data in place.
                if (requiresMigration)
                    MigrateOldSettings(vehicle);

                VehicleManager.Instance.AddVehicle(vehicle);

                if (requiresMigration)
                    RemoveOldSettings();
            }
            else
            {
                VehicleManager.Instance.UpdateVehicle(vehicle);
            }

            // The vehicle is made current before the message is sent, so handlers, including this
            // instance's own, read the new vehicle.
            VehicleManager.Instance.CurrentVehicle = vehicle;

            this.MessengerInstance.Send(new VehicleChangedMessage());
        }

        void MigrateOldSettings(Vehicle vehicle)
        {
            // Each older setting is optional, and a null result is simply skipped.
            var oldLayout = StorageManager.GetOldDashboardLayout();
            if (oldLayout != null) 
            {
                vehicle.SetDashboardLayout(oldLayout);
            }

            var oldTuneProfile = StorageManager.GetOldTuneCustomizerProfile();
            if (oldTuneProfile != null)
            {
                // The profile is serialized through its Save method into a memory stream, and the
                // resulting bytes are stored on the vehicle.
                using (var stream = new System.IO.MemoryStream())
                {
                    oldTuneProfile.Save(stream);
                    vehicle.TuneCustomizerProfile = stream.ToArray();
                }
            }

            var oldPidCustomizations = StorageManager.GetOldPIDCustomizations();
            if (oldPidCustomizations != null)
            {
                using (var stream = new System.IO.MemoryStream())
                {
                    oldPidCustomizations.Save(stream);
                    vehicle.PIDCustomizations = stream.ToArray();
                }
            }
        }

        void RemoveOldSettings()
        {
            // These three removals mirror the three reads in MigrateOldSettings. All are removed
            // even when some were absent.
            StorageManager.RemoveOldDashboardLayout();
            StorageManager.RemoveOldTuneCustomizerProfile();
            StorageManager.RemoveOldPIDCustomizations();

        }

        public RelayCommand EditDetailsCommand
        {
            get
            {
                if (this.editDetailsCommand == null)
                    this.editDetailsCommand = new RelayCommand(EditDetails);
                return this.editDetailsCommand;
            }
        }

        void EditDetails()
        {
            this.MessengerInstance.Send(new EditVehicleDetailsMessage());
        }

        public RelayCommand EmailDetailsCommand
        {
            get
            {
                if (this.emailDetailsCommand == null)
                    this.emailDetailsCommand = new RelayCommand(EmailDetails);
                return this.emailDetailsCommand;
            }
        }

        void EmailDetails()
        {
            this.MessengerInstance.Send(new EmailVehicleDetailsMessage());
        }

        IUIContext uiContext;
        /// <summary>
        /// Null means no vehicle is selected. It is refreshed only in the constructor and by the
        /// VehicleChangedMessage handler.
        /// </summary>
        Vehicle currentVehicle;
        ICommand changeCommand;
        RelayCommand manageCommand;
        ICommand identifyCommand;
        RelayCommand editDetailsCommand;
        RelayCommand emailDetailsCommand;
    }
}
