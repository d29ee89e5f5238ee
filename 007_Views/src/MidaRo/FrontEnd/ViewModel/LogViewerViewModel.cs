/*
 * Backs a log viewer screen. It lists the datalogs stored in the local database, optionally
 * narrowed to the current vehicle's VIN, and draws one loaded log as a set of line graphs. The
 * constructor works out the filter state, loads the list and subscribes to messenger traffic:
 * vehicle changes, logs sent from elsewhere, PID customizations, and filter changes made by other
 * instances. Commands import XML logs into the database, delete or zip-export selected rows,
 * export a chart to CSV, toggle graph visibility, and open a file for viewing without storing it.
 * LoadLog is the single path that fills LineGraphs, LogDataSource and CurrentLog.
 */
namespace MidaRo.FrontEnd.ViewModel
{
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.CommandWpf;
    using GalaSoft.MvvmLight.Messaging;
    using Microsoft.EntityFrameworkCore;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Windows.Input;
    using MidaRo.Business.Common;
    using MidaRo.Business.Data;
    using MidaRo.Business.Data.LocalData;
    using MidaRo.Business.Data.Logging;
    using MidaRo.Business.Licensing;
    using MidaRo.Business.Platforms;
    using MidaRo.Business.Vehicles;
    using MidaRo.Charts;

    internal class LogViewerViewModel : ViewModelBase, ILogViewer
    {
        private IUIContext uiContext;
        private ObservableCollection<LineGraphViewModel> lineGraphs;
        private ObservableCollection<DBDatalogViewModel> datalogs;
        private bool currentCarFilter;
        private bool enableCurrentCarFilter;
        private bool isLogLoaded;
        private BaseDataLog currentLog;
        private IEnumerable<LogSeriesDataSource> logDataSource;
        private double currentTime;
        private ICommand importCommand;
        private ICommand deleteSelectedCommand;
        private ICommand exportSelectedCommand;
        private ICommand exportCSVCommand;
        private ICommand selectAllCommand;
        private ICommand loadFromFileCommand;
        private bool isActive;
        private UserSettings userSettings;

        /// <summary>
        /// The filter fields are assigned directly rather than through the CurrentCarFilter setter,
        /// so building the view model does not save settings, reload twice or broadcast a
        /// CarFilterChangedMessage.
        /// </summary>
        public LogViewerViewModel(IUIContext uiContext, UserSettings userSettings)
        {
            this.uiContext = uiContext;
            this.userSettings = userSettings;

            License license = License.Current;
            // The filter can be offered only when a vehicle is selected and the license either
            // allows unlimited flashing or lists at least one vehicle.
            this.enableCurrentCarFilter = VehicleManager.Instance.CurrentVehicle != null && (license.UnlimitedFlashing || license.Vehicles.Count() > 0);
            this.currentCarFilter = this.enableCurrentCarFilter && userSettings.CurrentCarFilter;
            // LineGraphs must exist before any LoadLog call, because LoadLog clears and refills
            // this collection.
            this.LineGraphs = new ObservableCollection<LineGraphViewModel>();
            this.LoadLogs();

            // A vehicle change only re-evaluates whether the filter is available;
            // UpdateCurrentCarFilter switches the filter off when no vehicle remains.
            this.MessengerInstance.Register<VehicleChangedMessage>(this, message =>
            {
                this.UpdateCurrentCarFilter();
            });

            this.MessengerInstance.Register<BaseDataLogMessage>(this, message => this.LoadLog(message.GetDataLog()));
            // PidHolder messages carry a PID whose display customization changed; PIDCustomized
            // reapplies it to the open log.
            this.MessengerInstance.Register<PidHolder>(this, this.PIDCustomized);
            // Other instances announce filter changes here; CurrentCarFilterChanged skips messages
            // this instance sent itself.
            this.MessengerInstance.Register<CarFilterChangedMessage>(this, this.CurrentCarFilterChanged);
        }

        public ObservableCollection<LineGraphViewModel> LineGraphs
        {
            get { return this.lineGraphs; }
            private set { this.lineGraphs = value; }
        }

        public ObservableCollection<DBDatalogViewModel> Datalogs
        {
            get
            {
                return this.datalogs;
            }
            private set
            {
                this.Set(ref this.datalogs, value);
            }
        }

        public bool CurrentCarFilter
        {
            get { return this.currentCarFilter; }
            // The setter saves the setting, reloads the list and broadcasts on every assignment,
            // even when the value is unchanged. The sender is stamped on the message so this
            // instance's own handler can ignore it.
            set
            {
                this.Set(ref this.currentCarFilter, value);
                this.userSettings.CurrentCarFilter = value;
                this.userSettings.SaveSettings();
                this.LoadLogs();
                CarFilterChangedMessage message = new CarFilterChangedMessage();
                message.SetSender(this);
                this.MessengerInstance.Send(message);
            }
        }

        public bool EnableCurrentCarFilter
        {
            get { return this.enableCurrentCarFilter; }
            private set
            {
                this.Set(ref this.enableCurrentCarFilter, value);
            }
        }

        public double StepDelta
        {
            get
            {
                return UserSettings.Current.LogViewerStepDelta;
            }
            set
            {
                // Zero or negative steps are rejected before anything is saved, so the stored step
                // delta stays positive.
                if (value <= 0)
                    throw new ArgumentOutOfRangeException("StepDelta");

                this.userSettings.LogViewerStepDelta = value;
                this.userSettings.SaveSettings();
                this.RaisePropertyChanged(nameof(StepDelta));
            }
        }

        public bool AutoScroll
        {
            get
            {
                return UserSettings.Current.LogViewerAutoScroll;
            }
            set
            {
                this.userSettings.LogViewerAutoScroll = value;
                this.userSettings.SaveSettings();
                this.RaisePropertyChanged(nameof(AutoScroll));
            }
        }

        /// <summary>
        /// The value comes from currentLog, not from the isLogLoaded field. The CurrentLog setter
        /// raises the change notification for it.
        /// </summary>
        public bool IsLogLoaded
        {
            get { return this.currentLog != null; }
            set { this.Set(ref this.isLogLoaded, value); }
        }

        public BaseDataLog CurrentLog
        {
            get
            {
                return this.currentLog;
            }
            set
            {
                this.Set(ref this.currentLog, value);
                this.RaisePropertyChanged("IsLogLoaded");
            }
        }

        public IEnumerable<LogSeriesDataSource> LogDataSource
        {
            get
            {
                return this.logDataSource;
            }
            set
            {
                this.Set(ref this.logDataSource, value);
            }
        }

        public double CurrentTime
        {
            get
            {
                return this.currentTime;
            }
            // Each assignment is pushed to every graph so that all of them show the same time
            // position.
            set
            {
                this.Set(ref this.currentTime, value);
                foreach (LineGraphViewModel lgvm in this.LineGraphs)
                {
                    lgvm.UpdateCurrentTime(value);
                }
            }
        }

        /// <summary>
        /// Pushes a time to the graphs without storing it in CurrentTime or raising a change
        /// notification for it.
        /// </summary>
        public void UpdateCurrentTime(double time)
        {
            foreach (LineGraphViewModel lgvm in this.LineGraphs)
            {
                lgvm.UpdateCurrentTime(time);
            }
        }

        /// <summary>
        /// Reacts to a filter change made by another instance. The saved setting is re-read, but
        /// the field is assigned directly with a manual notification. Going through the setter
        /// would save again and broadcast again, and the instances would keep re-triggering each
        /// other.
        /// </summary>
        private void CurrentCarFilterChanged(CarFilterChangedMessage message)
        {
            if (message.GetSender() == this)
                return;

            this.currentCarFilter = this.enableCurrentCarFilter && this.userSettings.CurrentCarFilter;
            this.RaisePropertyChanged("CurrentCarFilter");
            this.LoadLogs();
        }

        /// <summary>
        /// Does nothing without a loaded log. Otherwise it updates the log's customizations, then
        /// recolors only the series whose stream has the message's PID: it uses the customized
        /// color when one exists and falls back to the PID's default color.
        /// </summary>
        private void PIDCustomized(PidHolder message)
        {
            if (!this.IsLogLoaded)
                return;

            this.CurrentLog.UpdatePIDCustomizations(message.GetPid());
            foreach (LogSeriesDataSource ds in this.LogDataSource.Where(lsds => lsds.DataStream.PID == message.GetPid()))
            {
                ds.LineColor = ds.DataStream.PIDCustomization?.LineColor ?? ds.DataStream.PID.GetDefaultColor();
                ds.UpdatePropertiesFromDataStream();
            }
        }

        /// <summary>
        /// Availability here depends only on a vehicle being present. Turning the filter off goes
        /// through the setter, which saves the setting, reloads and broadcasts.
        /// </summary>
        private void UpdateCurrentCarFilter()
        {
            this.EnableCurrentCarFilter = VehicleManager.Instance.CurrentVehicle != null;
            if (!this.EnableCurrentCarFilter)
            {
                this.CurrentCarFilter = false;
            }
        }

        /// <summary>
        /// Opens a fresh context for each call. The VIN filter reads the current vehicle at query
        /// time. The ObservableCollection constructor enumerates the query inside the using block,
        /// before the context is disposed. AsNoTracking leaves the loaded entities detached, and
        /// Include brings each log's PID rows with it.
        /// </summary>
        private void LoadLogs()
        {
            using (LocalDataContext context = new LocalDataContext())
            {
                IQueryable<DataLog> query = context.DataLogs;
                if (this.CurrentCarFilter)
                {
                    query = query.Where(dl => dl.VIN == VehicleManager.Instance.CurrentVehicle.VIN);
                }

                this.Datalogs = new ObservableCollection<DBDatalogViewModel>(query
                    .AsNoTracking()
                    .Include(d => d.DataLogPIDs)
                    .Select(d => new DBDatalogViewModel(d, this.uiContext)));
            }
        }

        /// <summary>
        /// Drops the graphs and sets CurrentLog to null, which makes IsLogLoaded false.
        /// LogDataSource keeps its last value.
        /// </summary>
        private void ClearLoadedLog()
        {
            this.LineGraphs.Clear();
            this.CurrentLog = null;
        }

        /// <summary>
        /// Each command is created on first access and then cached.
        /// </summary>
        public ICommand ImportCommand
        {
            get
            {
                if (this.importCommand == null)
                {
                    this.importCommand = new RelayCommand(this.Import);
                }

                return this.importCommand;
            }
        }

        /// <summary>
        /// Reads an XML log, stores it in the database and refreshes the list. When the file's
        /// platform cannot be resolved, the selector callback asks the user to pick from the known
        /// platforms. Every exception, including a cancellation, ends as an error message.
        /// </summary>
        private void Import()
        {
            string filename = this.uiContext.AskToOpenFile(@"MidaRo datalogs|*.xml");
            if (filename != null)
            {
                BaseDataLog dataLog = new BaseDataLog();
                dataLog.UnknownPlatformSelector = () => uiContext.ChoosePlatform(PlatformManager.Instance.Platforms);
                try
                {
                    dataLog.LoadFromFile(filename);
                    dataLog.SaveToDB();
                    this.LoadLogs();
                }
                catch (Exception ex)
                {
                    this.uiContext.ShowErrorMessage(ex.Message);
                }
            }
        }

        public ICommand DeleteSelectedCommand
        {
            get
            {
                if (this.deleteSelectedCommand == null)
                {
                    this.deleteSelectedCommand = new RelayCommand<IList>(param => this.DeleteSelected(param), param => this.CanDeleteSelected(param));
                }

                return this.deleteSelectedCommand;
            }
        }

        /// <summary>
        /// Deleting is possible only with at least one selected row.
        /// </summary>
        private bool CanDeleteSelected(IList param)
        {
            return param != null && param.Count > 0;
        }

        /// <summary>
        /// The selection is copied to an array so that the confirmation count and the removal use
        /// the same snapshot; three selected rows produce a "delete 3 logs" prompt. Every selected
        /// item must be a DBDatalogViewModel, or Cast throws.
        /// </summary>
        private void DeleteSelected(IList param)
        {
            var logs = param.Cast<DBDatalogViewModel>().ToArray();
            if (this.uiContext.AskForConfirmation(string.Format("Are you sure you want to delete {0} logs? This operation is not reversable.", logs.Count())))
            {
                using (LocalDataContext context = new LocalDataContext())
                {
                    // The entities were loaded without tracking. EF Core's RemoveRange attaches
                    // them to this new context in the Deleted state, and SaveChanges then issues
                    // the deletes.
                    context.DataLogs.RemoveRange(logs.Select(vm => vm.DataLogEntity));
                    context.SaveChanges();
                }

                this.LoadLogs();
            }
        }

        public ICommand ExportSelectedCommand
        {
            get
            {
                if (this.exportSelectedCommand == null)
                {
                    this.exportSelectedCommand = new RelayCommand<IList>(param => this.ExportSelected(param), param => this.CanExportSelected(param));
                }

                return this.exportSelectedCommand;
            }
        }

        private bool CanExportSelected(IList param)
        {
            return param != null && param.Count > 0;
        }

        /// <summary>
        /// Writes each selected log as XML into a randomly named temp folder, zips those files to
        /// the chosen path, and then deletes the folder in finally, even when a save or the
        /// archiving throws. Exceptions are not caught here.
        /// </summary>
        private void ExportSelected(IList param)
        {
            var logs = param.Cast<DBDatalogViewModel>();
            string filename = this.uiContext.AskToSaveFile(@"MidaRo datalogs|*.zip", "unnamedarchive", string.Empty);
            if (filename != null)
            {
                string tempDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                StorageManager.EnsureDirectoryExists(tempDirectory);
                try
                {
                    List<string> tempFiles = new List<string>();
                    foreach (var logVM in logs)
                    {
                        string savefilename = Path.Combine(tempDirectory, StorageManager.MakeValidFilename(logVM.Name) + @".xml");
                        // MakeUnique keeps logs with identical or identically sanitized names from
                        // overwriting each other in the temp folder.
                        savefilename = StorageManager.MakeUnique(savefilename);
                        logVM.BaseDataLog.SaveToXml(savefilename);
                        tempFiles.Add(savefilename);
                    }

                    StorageManager.CreateArchive(tempFiles, filename);
                }
                finally
                {
                    StorageManager.TryDeleteDirectory(tempDirectory);
                }
            }
        }

        public ICommand ExportCSVCommand
        {
            get
            {
                if (this.exportCSVCommand == null)
                {
                    this.exportCSVCommand = new RelayCommand<LogChart>(param => this.ExportCSV(param), param => this.IsLogLoaded);
                }

                return this.exportCSVCommand;
            }
        }

        /// <summary>
        /// The dialog offers three CSV variants. The selected filter index comes back through
        /// format and is cast directly to LogChart.CSVExportType, so the order of the filter
        /// entries must match that enum.
        /// </summary>
        private void ExportCSV(LogChart chart)
        {
            int format;
            string filename = this.uiContext.AskToSaveFile(@"MidaRo Samples|*.csv|Virtual Dyno|*.csv|Excel|*.csv", StorageManager.MakeValidFilename(chart.Title) + @".csv", string.Empty, out format);
            if (filename != null)
            {
                chart.ExportCSV(filename, (LogChart.CSVExportType)format);
            }
        }

        public ICommand SelectAllCommand
        {
            get
            {
                if (this.selectAllCommand == null)
                {
                    this.selectAllCommand = new RelayCommand(this.SelectAll, () => this.IsLogLoaded);
                }

                return this.selectAllCommand;
            }
        }

        /// <summary>
        /// When the graphs are all shown or all hidden, each one is flipped: five shown become five
        /// hidden. When they are mixed, the majority wins and ties go to showing. Three shown and
        /// two hidden make all five shown; one shown and four hidden make all five hidden.
        /// </summary>
        private void SelectAll()
        {
            var shownCount = this.LineGraphs.Count(lgvm => lgvm.ShowGraph);
            var hiddenCount = this.LineGraphs.Count(lgvm => !lgvm.ShowGraph);
            if (shownCount == 0 || hiddenCount == 0)
            {
                foreach (LineGraphViewModel lgvm in this.LineGraphs)
                {
                    lgvm.ShowGraph = !lgvm.ShowGraph;
                }
            }
            else
            {
                bool newValue = shownCount >= hiddenCount;
                foreach (LineGraphViewModel lgvm in this.LineGraphs)
                {
                    lgvm.ShowGraph = newValue;
                }
            }
        }

        public ICommand LoadFromFileCommand
        {
            get
            {
                if (this.loadFromFileCommand == null)
                {
                    this.loadFromFileCommand = new RelayCommand(this.LoadFromFile);
                }

                return this.loadFromFileCommand;
            }
        }

        /// <summary>
        /// Shows a log from disk without saving it to the database. A cancellation is rethrown to
        /// the caller rather than shown as an error; other failures are reported to the user.
        /// </summary>
        private void LoadFromFile()
        {
            string filename = this.uiContext.AskToOpenFile(@"MidaRo datalogs|*.xml");
            if (filename != null)
            {
                BaseDataLog dataLog = new BaseDataLog();
                dataLog.UnknownPlatformSelector = () => uiContext.ChoosePlatform(PlatformManager.Instance.Platforms);
                try
                {
                    dataLog.LoadFromFile(filename);
                    this.LoadLog(dataLog);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    this.uiContext.ShowErrorMessage(ex.Message);
                }
            }
        }

        /// <summary>
        /// Builds one series per stream that has values and colors it the same way PIDCustomized
        /// does. When no stream has values, the user sees an error and any graphs already displayed
        /// stay untouched.
        /// </summary>
        public void LoadLog(BaseDataLog dataLog)
        {
            List<LogSeriesDataSource> seriesData = new List<LogSeriesDataSource>();
            foreach (PIDDataStream ds in dataLog.Data)
            {
                if (!ds.Values.Any())
                    continue;

                LogSeriesDataSource lsds = new LogSeriesDataSource(ds);
                lsds.LineColor = ds.PIDCustomization?.LineColor ?? ds.PID.GetDefaultColor();
                seriesData.Add(lsds);
            }

            if (seriesData.Count == 0)
            {
                this.uiContext.ShowErrorMessage("No values to show on graph!");
                return;
            }

            this.LineGraphs.Clear();
            foreach (LogSeriesDataSource dataSource in seriesData)
            {
                this.LineGraphs.Add(new LineGraphViewModel(dataSource, dataLog));
            }

            // LogDataSource is set before CurrentLog. By the time IsLogLoaded turns true,
            // PIDCustomized can already filter the new series.
            this.LogDataSource = seriesData;
            this.CurrentLog = dataLog;
        }

        /// <summary>
        /// Activation reloads the list so that logs added while the viewer was hidden appear.
        /// Deactivation discards the loaded log and its graphs. No change notification is raised
        /// for this property.
        /// </summary>
        public bool IsActive
        {
            get { return this.isActive; }

            set
            {
                this.isActive = value;
                if (this.isActive)
                {
                    this.LoadLogs();
                }
                else
                {
                    this.ClearLoadedLog();
                }
            }
        }
    }
}
