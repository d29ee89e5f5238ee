/*
 * Binds the user settings screen: the measurement unit choice, communication logging, the vehicle
 * interface and several action commands. Setter writes go straight to UserSettings and are saved
 * at once. The view model listens to the settings' PropertyChanged. On any change it refreshes all
 * of its own bindings and rebuilds the per-group unit editors, which exist only while the custom
 * unit set is selected. Prompts and windows go through the injected IUIContext, and closing is
 * requested over the MVVM Light messenger.
 */
using GalaSoft.MvvmLight.CommandWpf;
using System.Collections.Generic;
using System.Linq;
using MidaRo.Business.Common;
using MidaRo.Business.Data;
using MidaRo.Business.Data.Measurement;
using MidaRo.Business.Licensing;

namespace MidaRo.FrontEnd.ViewModel
{
    class SettingsViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        private UserSettings userSettings;
        private IEnumerable<MeasurementUnitGroupViewModel> unitGroups;
        private IUIContext uiContext;
        private bool canConnectToVehicle;
        private System.Windows.Input.ICommand resetCommand;
        private System.Windows.Input.ICommand closeCommand;
        private System.Windows.Input.ICommand changeInterfaceCommand;
        private System.Windows.Input.ICommand openDataFolderCommand;
        private System.Windows.Input.ICommand updateFirmwareCommand;

        public SettingsViewModel(UserSettings userSettings, License license, IUIContext uiContext)
        {
            this.userSettings = userSettings;
            // This subscription keeps the view model in step with settings changed elsewhere,
            // including by Reset.
            this.userSettings.PropertyChanged += UserSettings_PropertyChanged;
            this.uiContext = uiContext;
            // Connecting is allowed on any build other than Limited, and on a Limited build only
            // when the license has allowed installed platforms.
            this.CanConnectToVehicle = (license.BuildType != BuildType.Limited) || license.HasAllowedInstalledPlatforms;
            // Same rule as UpdateUnitGroups: unit group editors are built only for the custom unit
            // set.
            if (userSettings.MeasurementUnitSetType == MeasurementUnitSet.UnitSetType.Custom)
                this.UnitGroups = MeasurementUnitGroup.ConvertibleUnitGroups.Select(g => new MeasurementUnitGroupViewModel(g, this.userSettings));
        }

        public bool MeasurementUnitsMetric
        {
            get
            {
                return this.userSettings.MeasurementUnitSetType == MeasurementUnitSet.UnitSetType.Metric;
            }
            set
            {
                // The three unit flags act as a radio group: only a true value is applied, so
                // clearing one does nothing and the switch happens when another is set true.
                if (value)
                {
                    this.userSettings.MeasurementUnitSetType = MeasurementUnitSet.UnitSetType.Metric;
                    this.userSettings.SaveSettings();
                }
            }
        }

        public bool MeasurementUnitsUS
        {
            get
            {
                return this.userSettings.MeasurementUnitSetType == MeasurementUnitSet.UnitSetType.US;
            }
            set
            {
                if (value)
                {
                    this.userSettings.MeasurementUnitSetType = MeasurementUnitSet.UnitSetType.US;
                    this.userSettings.SaveSettings();
                }
            }
        }

        public bool MeasurementUnitsCustom
        {
            get
            {
                return this.userSettings.MeasurementUnitSetType == MeasurementUnitSet.UnitSetType.Custom;
            }
            set
            {
                if (value)
                {
                    this.userSettings.MeasurementUnitSetType = MeasurementUnitSet.UnitSetType.Custom;
                    this.userSettings.SaveSettings();
                }
            }
        }

        public IEnumerable<MeasurementUnitGroupViewModel> UnitGroups
        {
            get
            {
                return this.unitGroups;
            }
            private set
            {
                this.Set(ref this.unitGroups, value);
            }
        }
        
        public string SelectedVehicleInterface
        {
            get
            {
                // Shows "None" when no hardware interface is chosen.
                return this.userSettings.HardwareInterface?.Name ?? "None";
            }
        }

        public bool LogCommunications
        {
            get
            {
                return this.userSettings.LogCommunications;
            }
            set
            { 
                this.userSettings.LogCommunications = value;
                this.userSettings.SaveSettings();
            }
        }

        public bool CanConnectToVehicle
        {
            get
            {
                return this.canConnectToVehicle;
            }
            private set
            {
                this.canConnectToVehicle = value;
            }
        }

        private void UserSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // An empty property name tells bindings that every property may have changed, so the
            // unit flags, the interface name and the logging flag all refresh together.
            this.RaisePropertyChanged(string.Empty);
            this.UpdateUnitGroups();
        }
        
        private void UpdateUnitGroups()
        {
            // Select is deferred, so each enumeration of UnitGroups creates fresh group view
            // models over the current settings. Outside the custom set the list is null.
            if (this.userSettings.MeasurementUnitSetType == MeasurementUnitSet.UnitSetType.Custom)
                this.UnitGroups = MeasurementUnitGroup.ConvertibleUnitGroups.Select(g => new MeasurementUnitGroupViewModel(g, this.userSettings));
            else
                this.UnitGroups = null;
        }

        public System.Windows.Input.ICommand ResetCommand
        {
            get
            {
                if (this.resetCommand == null)
                    this.resetCommand = new RelayCommand(() => this.Reset(), false);
                return this.resetCommand;
            }
        }

        private void Reset()
        {
            // Defaults load only after the user confirms. Saving them keeps them, and its
            // empty-name notification makes every listener, this view model included, refresh.
            if (this.uiContext.AskForConfirmation("Are you sure you want to reset the settings?"))
            {
                this.userSettings.LoadDefaultSettings();
                this.userSettings.SaveSettings();
            }
        }

        public System.Windows.Input.ICommand CloseCommand
        {
            get
            {
                if (this.closeCommand == null)
                    this.closeCommand = new RelayCommand(() => this.Close(), false);
                return this.closeCommand;
            }
        }

        private void Close()
        {
            // Closing is left to whoever receives the CloseViewRequest on the messenger.
            this.MessengerInstance.Send(new CloseViewRequest());
        }

        public System.Windows.Input.ICommand ChangeInterfaceCommand
        {
            get
            {
                if (this.changeInterfaceCommand == null)
                    this.changeInterfaceCommand = new RelayCommand(() => this.ChooseInterface(), false);
                return this.changeInterfaceCommand;
            }
        }

        private void ChooseInterface()
        {
            // Settings are saved after the chooser returns, whether or not the interface changed.
            this.uiContext.ShowChooseVehicleInterfaceWindow(null);
            this.userSettings.SaveSettings();
        }

        public System.Windows.Input.ICommand OpenDataFolderCommand
        {
            get
            {
                if (this.openDataFolderCommand == null)
                    this.openDataFolderCommand = new RelayCommand(() => this.OpenDataFolder(), false);
                return this.openDataFolderCommand;
            }
        }

        /// <summary>
        /// Updates the chosen adapter's own firmware; only an OBDLink SX is updated this way.
        /// </summary>
        public System.Windows.Input.ICommand UpdateFirmwareCommand
        {
            get
            {
                // The currently chosen interface is passed to the update, and the command is
                // enabled only while that interface is the adapter description type tested in its
                // can-execute.
                if (this.updateFirmwareCommand == null)
                    this.updateFirmwareCommand = new RelayCommand(
                        () => this.uiContext.StartOBDLinkSXFirmwareUpdate(this.userSettings.HardwareInterface),
                        () => this.userSettings.HardwareInterface is MidaRo.VehicleInterfaceWrappers.ELM327.OBDLinkSXInterfaceDescription);
                return this.updateFirmwareCommand;
            }
        }

        private void OpenDataFolder()
        {
            // Passes the base storage path straight to Process.Start.
            System.Diagnostics.Process.Start(StorageManager.BaseStoragePath);
        }
    }
}
