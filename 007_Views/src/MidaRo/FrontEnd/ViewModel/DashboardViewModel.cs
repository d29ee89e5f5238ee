using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Input;
using System.Windows.Resources;
using System.Xml.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using MidaRo.Business.Common;
using MidaRo.Business.Data.Logging;
using MidaRo.Business.Dashboard;
using MidaRo.Business.Data.LocalData;
using MidaRo.Business.Vehicles;

namespace MidaRo.FrontEnd.ViewModel
{
    /// <summary>
    /// Ties the gauge grid to the LoggingManager. Each gauge on the grid owns one PID value set in
    /// the manager, and gauges must be added and removed through AddGauge and RemoveGauge to keep
    /// the two in step.
    /// </summary>
    internal class DashboardViewModel : ViewModelBase, IDisposable
    {
        /// <summary>Reference to the LoggingManager</summary>
        private LoggingManager mLoggingManager;
        /// <summary>Reference to the Logging Manager object</summary>
        public LoggingManager LoggingManager
        {
            get { return mLoggingManager; }
            private set { mLoggingManager = value; }
        }

        /// <summary>List of presets for the current vehicle</summary>
        private IEnumerable<DashboardPresetViewModel> mPresets;
        /// <summary>List of presets for the current vehicle</summary>
        public IEnumerable<DashboardPresetViewModel> Presets
        {
            get { return mPresets; }
            private set { Set(nameof(Presets), ref mPresets, value); }
        }

        /// <summary>List of PID categories</summary>
        private ObservableCollection<PIDCategoryViewModel> mPIDCategories;
        /// <summary>List of PID categories</summary>
        public ObservableCollection<PIDCategoryViewModel> PIDCategories
        {
            get { return mPIDCategories; }
            private set { mPIDCategories = value; }
        }

        /// <summary>Reference to the PIDGaugeGrid for PID gauges</summary>
        private PIDGaugeGridViewModel mPidGauges;
        /// <summary>Reference to the PIDGaugeGrid for PID gauges</summary>
        public PIDGaugeGridViewModel PIDGauges
        {
            get { return mPidGauges; }
            private set { Set(nameof(PIDGauges), ref mPidGauges, value); }
        }

        public bool IsLogging
        {
            // Change notification for this property is raised from LoggingManager_PropertyChanged,
            // not from a setter here.
            get { return LoggingManager.IsLogging; }
        }

        public bool IsRecording
        {
            get { return LoggingManager.IsRecording; }
        }

        public float RequestsPerSecond
        {
            get { return LoggingManager.RequestsPerSecond; }
        }

        public bool AutosaveLogs
        {
            get { return UserSettings.Current.AutosaveLogs; }
            set
            {
                // The setting is persisted immediately on every change. No property change is
                // raised here.
                UserSettings.Current.AutosaveLogs = value;
                UserSettings.Current.SaveSettings(false);
            }
        }

        /// <summary>IUIContext object passed to us by the UI</summary>
        private IUIContext uiContext;
        private PIDCustomizationCollection pidCustomizations;
        private SoundPlayer soundPlayer;

        public DashboardViewModel(IUIContext uiContext)
        {
            this.uiContext = uiContext;

            // A current vehicle must exist when the view model is built.
            this.pidCustomizations = VehicleManager.Instance.CurrentVehicle.GetPIDCustomizations();
            PIDCategories = new ObservableCollection<PIDCategoryViewModel>();
            // The LoggingManager must exist before LoadDashboard runs, because LoadDashboard
            // clears and fills its value sets.
            LoggingManager = new LoggingManager(DialogService.GetInstance());
            LoggingManager.PropertyChanged += LoggingManager_PropertyChanged;
            LoadDashboard();

            // Warn.wav must be built into the application as a resource. LoadAsync preloads it so
            // the first alert does not wait on loading.
            var memoryStream = Application.GetResourceStream(new Uri("/Warn.wav", UriKind.Relative));
            this.soundPlayer = new SoundPlayer(memoryStream.Stream);
            this.soundPlayer.LoadAsync();

            MessengerInstance.Register<PresetOpenRequestMessage>(this, message =>
            {
                LoadDashboardPreset(message.Preset.GetPIDGrid(), message.Preset.Name);
            });

            MessengerInstance.Register<PresetSavedMessage>(this, message =>
            {
                ListPresets();
            });

            // Switching vehicles rebuilds customizations, categories, grid and presets from the new
            // vehicle's data.
            MessengerInstance.Register<VehicleChangedMessage>(this, message =>
            {
                this.pidCustomizations = VehicleManager.Instance.CurrentVehicle.GetPIDCustomizations();
                LoadDashboard();
            });

            MessengerInstance.Register<PidHolder>(this, message =>
            {
                this.pidCustomizations = VehicleManager.Instance.CurrentVehicle.GetPIDCustomizations();
                // Customizations are reloaded for all PIDs, and every value set is given its new
                // settings.
                foreach (var valueSet in LoggingManager.PIDValueSets)
                {
                    valueSet.UpdateCustomization(pidCustomizations.GetForPID(valueSet.PID));
                }
            }, false);
        }

        /// <summary>
        /// Reads all of the PIDs in the entire system and lists them on the left-side list
        /// </summary>
        private void LoadDashboard()
        {
            LoggingManager.ClearPIDValueSets();
            PIDCategories.Clear();
            var allPIDs = LoggingManager.GetAllPIDs();

            // A PID with several types is listed under each of its categories. Categories sort by
            // the default comparer of their type.
            var categories = allPIDs.SelectMany(p => p.PIDTypes).Distinct().OrderBy(c => c);
            foreach (var category in categories)
            {
                var pidsForCurrentCategory = allPIDs.Where(p => p.PIDTypes.Contains(category)).OrderBy(p => p.Description);
                PIDCategoryViewModel newCategory = new PIDCategoryViewModel(category);
                newCategory.AddPIDs(pidsForCurrentCategory);
                PIDCategories.Add(newCategory);
            }

            // A fresh grid replaces the old one. The value sets of the old gauges were already
            // dropped by ClearPIDValueSets above.
            PIDGauges = new PIDGaugeGridViewModel(2, 8);

            // Load the passive gauge grid layout
            var dashboardXml = VehicleManager.Instance.CurrentVehicle.GetDashboardLayout();
            if (dashboardXml != null)
            {
                // A stored layout that fails to load leaves the empty grid in place instead of
                // stopping the dashboard from opening.
                try
                {
                    // The explicit string cast gives null when the element is absent.
                    var lastPresetName = (string)dashboardXml.Element("LastPresetName");
                    var dashboardElementXml = dashboardXml.Element("DashboardElementXml");
                    LoadDashboardPreset(dashboardElementXml, lastPresetName);
                }
                catch
                {
                }
            }
            ListPresets();
        }

        private void LoggingManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(LoggingManager.IsLogging))
            {
                RaisePropertyChanged(nameof(IsLogging));
            }
            else if (e.PropertyName == nameof(LoggingManager.IsRecording))
            {
                RaisePropertyChanged(nameof(IsRecording));
                // This runs when recording has just stopped. The name has only minute resolution,
                // so two recordings stopped in the same minute under the same preset get identical
                // names.
                if (!IsRecording)
                {
                    var dataLog = LoggingManager.DataLog;
                    // Now save the log
                    dataLog.Name = $"{PIDGauges.LastPresetName} - {DateTime.Now.ToString("yyyy-MM-dd HH:mm")}";
                    // A short-lived context is used per save. The log is stored with this name
                    // even when autosave is off, so a save dialog closed unanswered leaves it named.
                    using (var context = new LocalDataContext())
                    {
                        context.DataLogs.Update(dataLog);
                        context.SaveChanges();
                    }
                    if (!AutosaveLogs)
                    {
                        // The user names the log or discards it in the save dialog.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            MessengerInstance.Send(new SaveLogMessage(dataLog));
                        });
                    }
                }
            }
            else if (e.PropertyName == nameof(LoggingManager.RequestsPerSecond))
            {
                RaisePropertyChanged(nameof(RequestsPerSecond));
            }
            else if (e.PropertyName == nameof(LoggingManager.IsBusy))
            {
                // A change to IsBusy is reported as a change to its inverse, IsNotBusy.
                RaisePropertyChanged(nameof(IsNotBusy));
            }
        }

        private void ListPresets()
        {
            // Select is lazy, so each enumeration of Presets builds new DashboardPresetViewModel
            // instances. Every call assigns a new sequence, so the change notification always
            // fires.
            Presets = PresetManager.Instance.GetAllDashboardPresets().Select(p => new DashboardPresetViewModel(p, uiContext));
        }

        public bool IsNotBusy
        {
            get { return !LoggingManager.IsBusy; }
        }

        #region Commands

        #region ToggleLoggingCommand

        private ICommand toggleLoggingCommand;
        public ICommand ToggleLoggingCommand
        {
            get { return toggleLoggingCommand ?? (toggleLoggingCommand = new RelayCommand(ToggleLogging)); }
        }

        /// <summary>
        /// Starts or stops logging
        /// </summary>
        private void ToggleLogging()
        {
            if (IsLogging)
            {
                StopLogging();
            }
            else
            {
                // Logging cannot start with an empty dashboard, because there would be no PIDs to
                // request.
                if (LoggingManager.PIDValueSets.Count == 0)
                {
                    uiContext.ShowInformationMessage("You must add PIDs to the dashboard to begin logging.");
                    return;
                }
                LoggingManager.StartLogging(false);
            }
        }

        public void StopLogging()
        {
            LoggingManager.StopLogging();
        }

        #endregion ToggleLoggingCommand

        #region ToggleRecordingCommand

        private ICommand toggleRecordingCommand;
        public ICommand ToggleRecordingCommand
        {
            get { return toggleRecordingCommand ?? (toggleRecordingCommand = new RelayCommand(ToggleRecording)); }
        }

        /// <summary>
        /// Starts or stops recording
        /// </summary>
        private void ToggleRecording()
        {
            if (IsRecording)
            {
                LoggingManager.StopRecording();
            }
            else
            {
                LoggingManager.StartRecording();
            }
        }

        #endregion ToggleRecordingCommand

        #region ResetDashboardCommand

        private ICommand resetDashboardCommand;
        public ICommand ResetDashboardCommand
        {
            get { return resetDashboardCommand ?? (resetDashboardCommand = new RelayCommand(ResetDashboard)); }
        }

        /// <summary>
        /// Resets the dashboard to blank
        /// </summary>
        private void ResetDashboard()
        {
            // Values are reset but the gauges and their value sets stay on the grid.
            foreach (PIDValueSet valueSet in LoggingManager.PIDValueSets)
            {
                valueSet.ResetValues();
            }
        }

        #endregion ResetDashboardCommand

        #region ClearDashboardCommand

        private ICommand clearDashboardCommand;
        public ICommand ClearDashboardCommand
        {
            get { return clearDashboardCommand ?? (clearDashboardCommand = new RelayCommand(ClearDashboard)); }
        }

        /// <summary>
        /// Removes all gauges from the dashboard
        /// </summary>
        private void ClearDashboard()
        {
            if (PIDGauges != null)
            {
                // While logging is active, clearing does nothing and shows no message.
                if (!IsLogging)
                {
                    // The grid indexer takes the column first and the row second.
                    for (int y = 0; y < PIDGauges.RowCount; y++)
                    {
                        for (int x = 0; x < PIDGauges.ColumnCount; x++)
                        {
                            if (PIDGauges[x, y] != null)
                            {
                                RemoveGauge(x, y);
                            }
                        }
                    }
                }    
            }
        }

        #endregion ClearDashboardCommand

        #region ImportPresetsCommand

        private ICommand importPresetsCommand;
        public ICommand ImportPresetsCommand
        {
            get { return importPresetsCommand ?? (importPresetsCommand = new RelayCommand(ImportPresets)); }
        }

        /// <summary>
        /// Asks the UI to select a bunch of files that we then try to import as presets
        /// </summary>
        private void ImportPresets()
        {
            // A null result means the dialog was cancelled. If one import throws, the remaining
            // files are skipped and the list is not refreshed.
            var filenames = uiContext.AskToOpenMultipleFiles("DashboardPreset file|*.dbp");
            if (filenames != null)
            {
                foreach (var filename in filenames)
                {
                    PresetManager.Instance.ImportDashboardPreset(filename);
                }
                ListPresets();
            }
        }

        #endregion ImportPresetsCommand

        #region SavePresetCommand

        /// <summary>
        /// Backing field for the <see cref="SavePresetCommand" /> property.
        /// </summary>
        private RelayCommand savePresetCommand;

        /// <summary>
        /// Gets the SavePresetCommand.
        /// </summary>
        public RelayCommand SavePresetCommand
        {
            get { return savePresetCommand ?? (savePresetCommand = new RelayCommand(SavePreset)); }
        }

        private void SavePreset()
        {
            // Nothing is saved here. The grid is handed to whoever handles NewPresetMessage, and a
            // later PresetSavedMessage refreshes the list.
            MessengerInstance.Send(new NewPresetMessage(this.PIDGauges));
        }
        #endregion SavePresetCommand

        #endregion Commands

        /// <summary>
        /// Saves the layout state of the gauge pane
        /// </summary>
        public void SaveState()
        {
            // LoadDashboard reads back a LastPresetName element and a DashboardElementXml child,
            // so the grid goes into an element of that name.
            XElement save = new XElement("PassiveGaugeGridLayout",
                new XElement("LastPresetName", PIDGauges.LastPresetName),
                new XElement("DashboardElementXml", PIDGauges.SaveToXml(PIDGauges.LastPresetName)));

            var vehicle = VehicleManager.Instance.CurrentVehicle;
            vehicle.SetDashboardLayout(save);
            VehicleManager.Instance.UpdateVehicle(vehicle);
        }

        public void LoadDashboardPreset(XElement xml, string presetName)
        {
            // Clear the grid
            if (PIDGauges != null)
            {
                for (int y = 0; y < PIDGauges.RowCount; y++)
                {
                    for (int x = 0; x < PIDGauges.ColumnCount; x++)
                    {
                        if (PIDGauges[x, y] != null)
                        {
                            RemoveGauge(x, y);
                        }
                    }
                }
            }

            // Clearing goes through RemoveGauge so every gauge's value set is removed from the
            // LoggingManager before the preset fills the grid.
            PIDGauges.LoadFromXML(xml, presetName, this);
        }

        public void AddGauge(int x, int y, BasePID pid)
        {
            // Remove the old PID if there was one
            RemoveGauge(x, y);

            try
            {
                var valueSet = LoggingManager.AddPIDValueSet(pid, pidCustomizations.GetForPID(pid));
                // This subscription drives the warning sound whenever the gauge's alert state
                // changes.
                valueSet.PropertyChanged += valueSet_PropertyChanged;
                PIDGauges[x, y] = new PIDGaugeViewModel(valueSet);
            }
            catch (InvalidOperationException ex)
            {
                uiContext.ShowExceptionMessage(ex);
            }
        }

        public void RemoveGauge(int x, int y)
        {
            if (PIDGauges[x, y] != null)
            { // Already has a gauge there, remove the old one cleanly
                PIDGauges[x, y].ValueSet.PropertyChanged -= valueSet_PropertyChanged;
                LoggingManager.RemovePIDValueSet(PIDGauges[x, y].ValueSet);
                PIDGauges[x, y] = null;
                // The alarm sounds on only while a remaining gauge still asks for it.
                valueSet_PropertyChanged(this, new PropertyChangedEventArgs(nameof(PIDValueSet.HasAlert)));
            }
        }

        void valueSet_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PIDValueSet.HasAlert))
            {
                // The sound loops while at least one value set has an active alert whose
                // customization asks for sound. isPlaying stops repeated HasAlert changes from
                // restarting the loop.
                if (LoggingManager.PIDValueSets.Any(HasAlertEnabled))
                {
                    if (!isPlaying)
                    {
                        this.soundPlayer.PlayLooping();
                        this.isPlaying = true;
                    }
                }
                else
                {
                    this.soundPlayer.Stop();
                    this.isPlaying = false;
                }
            }
        }

        private bool isPlaying = false;

        /// <summary>
        /// An alert on a PID with no customization never plays sound.
        /// </summary>
        private bool HasAlertEnabled(PIDValueSet valueSet)
        {
            if (valueSet.HasAlert)
            {
                var customization = this.pidCustomizations.GetForPID(valueSet.PID);
                if (customization != null)
                {
                    return customization.PlaySound;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the first empty gauge slot and puts a gauge with this PID there
        /// </summary>
        /// <param name="pid">The PID</param>
        /// <returns>True if sucessful; False if there were no empty slots.</returns>
        public bool InsertGaugeIntoFirstEmptySlot(BasePID pid)
        {
            // Rows are scanned in order, left to right, so row 0 fills completely before row 1 is
            // used.
            for (int y = 0; y < PIDGauges.RowCount; y++)
            {
                for (int x = 0; x < PIDGauges.ColumnCount; x++)
                {
                    if (PIDGauges[x, y] == null)
                    {
                        this.AddGauge(x, y, pid);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Opens the customization of a gauge's PID. On OK it is kept on the current vehicle as the
        /// log viewer keeps a line colour (LineGraphViewModel.LineColor), and PidHolder has the
        /// dashboard and the log viewer take it up.
        /// </summary>
        public void CustomizePID(BasePID pid)
        {
            var vehicle = VehicleManager.Instance.CurrentVehicle;
            var customizations = vehicle.GetPIDCustomizations();
            var customization = customizations.GetForPID(pid) ?? new PIDCustomization(pid);
            if (!uiContext.ShowCustomizePIDWindow(customization))
                return;

            if (customization.IsAnythingCustomized)
                customizations[pid] = customization;
            else
                customizations.Remove(pid);
            vehicle.SavePIDCustomizations(customizations);
            VehicleManager.Instance.UpdateVehicle(vehicle);

            var message = new PidHolder();
            message.SetPid(pid);
            MessengerInstance.Send(message);
        }

        public void Dispose()
        {
            // Dispose the LoggingManager
            if (LoggingManager != null)
            {
                LoggingManager.PropertyChanged -= LoggingManager_PropertyChanged;
                LoggingManager.Dispose();
            }
            // The alarm, its sound and the message registrations go with the dashboard.
            this.soundPlayer.Stop();
            this.soundPlayer.Stream.Dispose();
            this.soundPlayer.Dispose();
            MessengerInstance.Unregister(this);
        }
    }
}
