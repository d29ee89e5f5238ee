using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using MidaRo.Business.Commands.Logging;
using MidaRo.Business.Common;
using MidaRo.Business.Data.ECU;
using MidaRo.Business.Data.LocalData;
using MidaRo.Business.Vehicles;
using MidaRo.VehicleInterfaceWrappers;

namespace MidaRo.Business.Data.Logging
{
    /// <summary>
    /// Live logging for the dashboard: while logging, a thread reads the PIDs of the value sets one
    /// after the other, over and over, through the vehicle interface chosen in the settings, and
    /// hands each value to its set. While recording, every value also becomes a DataLogEntry of
    /// DataLog, which is stored in the local database when recording starts (its entries follow
    /// about once a second and when recording stops).
    /// </summary>
    public class LoggingManager : INotifyPropertyChanged, IDisposable
    {
        private readonly IUIContext uiContext;
        // The thread the manager was made on (the dashboard's), where the UI context is told of a
        // recorded log; recording also stops on the reading thread when the interface fails.
        private readonly SynchronizationContext uiThread = SynchronizationContext.Current;
        private readonly List<PIDValueSet> valueSets = new List<PIDValueSet>();
        private readonly object recordLock = new object();
        private readonly List<DataLogEntry> pendingEntries = new List<DataLogEntry>();
        private readonly HashSet<int> recordedOffsets = new HashSet<int>();

        private Thread thread;
        private volatile bool stopRequested;
        private Stopwatch recordingClock;
        private bool isLogging;
        private bool isRecording;
        private bool isBusy;
        private float requestsPerSecond;

        public LoggingManager(IUIContext uiContext)
        {
            this.uiContext = uiContext;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsLogging
        {
            get { return this.isLogging; }
            private set { this.Set(ref this.isLogging, value, nameof(this.IsLogging)); }
        }

        public bool IsRecording
        {
            get { return this.isRecording; }
            private set { this.Set(ref this.isRecording, value, nameof(this.IsRecording)); }
        }

        /// <summary>
        /// Set while the interface is being opened.
        /// </summary>
        public bool IsBusy
        {
            get { return this.isBusy; }
            private set { this.Set(ref this.isBusy, value, nameof(this.IsBusy)); }
        }

        public float RequestsPerSecond
        {
            get { return this.requestsPerSecond; }
            private set { this.Set(ref this.requestsPerSecond, value, nameof(this.RequestsPerSecond)); }
        }

        /// <summary>
        /// The log being recorded, or the last one recorded.
        /// </summary>
        public DataLog DataLog { get; private set; }

        /// <summary>
        /// A copy; sets are added and removed through AddPIDValueSet and RemovePIDValueSet.
        /// </summary>
        public ICollection<PIDValueSet> PIDValueSets
        {
            get
            {
                lock (this.valueSets)
                    return this.valueSets.ToArray();
            }
        }

        public static BasePID GetPIDByID(int id)
        {
            return BasePID.GetByID(id);
        }

        /// <summary>
        /// The PIDs the current vehicle's platform offers (none without a known platform).
        /// </summary>
        public IEnumerable<BasePID> GetAllPIDs()
        {
            PlatformDefinition platform = VehicleManager.Instance.CurrentVehicle?.PlatformDefinition;
            if (platform == null)
                return Enumerable.Empty<BasePID>();
            return platform.PIDDefinitions.Select(d => GetPIDByID(d.Offset)).Where(p => p != null).ToArray();
        }

        /// <summary>
        /// Throws InvalidOperationException when the PID has a set already.
        /// </summary>
        public PIDValueSet AddPIDValueSet(BasePID pid, PIDCustomization customization)
        {
            lock (this.valueSets)
            {
                if (this.valueSets.Any(s => s.PID == pid))
                    throw new InvalidOperationException(string.Format("{0} is on the dashboard already.", pid.Description));
                var valueSet = new PIDValueSet(pid, customization);
                this.valueSets.Add(valueSet);
                return valueSet;
            }
        }

        public void RemovePIDValueSet(PIDValueSet valueSet)
        {
            lock (this.valueSets)
                this.valueSets.Remove(valueSet);
        }

        public void ClearPIDValueSets()
        {
            lock (this.valueSets)
                this.valueSets.Clear();
        }

        /// <summary>
        /// Opens the interface chosen in the settings (asking for one when none is) and starts
        /// reading; with record set, recording starts as well. Errors are shown through the UI
        /// context and end logging.
        /// </summary>
        public void StartLogging(bool record)
        {
            if (this.IsLogging)
                return;
            IVehicleInterfaceDescription description = UserSettings.Current.HardwareInterface ?? this.uiContext.ShowChooseVehicleInterfaceWindow();
            if (description == null)
                return;

            this.stopRequested = false;
            this.IsBusy = true;
            this.IsLogging = true;
            if (record)
                this.StartRecording();
            this.thread = new Thread(() => this.Run(description)) { IsBackground = true, Name = "Logging" };
            this.thread.Start();
        }

        /// <summary>
        /// Waits for the reading thread to end; recording stops too.
        /// </summary>
        public void StopLogging()
        {
            this.stopRequested = true;
            Thread running = this.thread;
            if (running != null && running != Thread.CurrentThread)
                running.Join();
            this.thread = null;
            if (this.IsRecording)
                this.StopRecording();
            this.IsLogging = false;
            this.RequestsPerSecond = 0;
        }

        /// <summary>
        /// Starts a new log of the current vehicle, starting logging when it is not running.
        /// </summary>
        public void StartRecording()
        {
            if (this.IsRecording)
                return;
            if (!this.IsLogging)
            {
                this.StartLogging(true);
                return;
            }

            Vehicle vehicle = VehicleManager.Instance.CurrentVehicle;
            var dataLog = new DataLog { CreatedOn = DateTime.Now, Platform = vehicle?.Platform, VIN = vehicle?.VIN };
            foreach (PIDValueSet valueSet in this.PIDValueSets)
                dataLog.DataLogPIDs.Add(new DataLogPID { Offset = valueSet.PID.ID });
            using (var context = new LocalDataContext())
            {
                context.DataLogs.Add(dataLog);
                context.SaveChanges();
            }

            lock (this.recordLock)
            {
                this.pendingEntries.Clear();
                this.recordedOffsets.Clear();
                this.recordedOffsets.UnionWith(dataLog.DataLogPIDs.Select(p => p.Offset));
                this.DataLog = dataLog;
                this.recordingClock = Stopwatch.StartNew();
            }
            this.IsRecording = true;
        }

        /// <summary>
        /// Stores the entries not stored yet; DataLog stays as the log just recorded, and the UI
        /// context is handed it as stored once the listeners of IsRecording have named it.
        /// </summary>
        public void StopRecording()
        {
            if (!this.IsRecording)
                return;
            lock (this.recordLock)
            {
                this.recordingClock = null;
                this.Flush();
            }
            this.IsRecording = false;

            var recorded = new BaseDataLog();
            using (var context = new LocalDataContext())
                recorded.LoadFromDB(this.DataLog, context.DataLogEntries.Where(e => e.DataLogID == this.DataLog.ID).OrderBy(e => e.Time).ToArray());
            if (this.uiThread != null)
                this.uiThread.Post(state => this.uiContext?.NotifyDataLogged(recorded), null);
            else
                this.uiContext?.NotifyDataLogged(recorded);
        }

        public void Dispose()
        {
            this.StopLogging();
        }

        private void Run(IVehicleInterfaceDescription description)
        {
            try
            {
                using (IVehicleInterface vehicleInterface = VehicleManager.OpenEngineInterface(description))
                {
                    var command = new ReadPIDCommand(vehicleInterface);
                    this.IsBusy = false;

                    var rateClock = Stopwatch.StartNew();
                    var flushClock = Stopwatch.StartNew();
                    int requests = 0;
                    while (!this.stopRequested)
                    {
                        PIDValueSet[] sets = (PIDValueSet[])this.PIDValueSets;
                        if (sets.Length == 0)
                            Thread.Sleep(50);
                        foreach (PIDValueSet valueSet in sets)
                        {
                            if (this.stopRequested)
                                break;
                            double value = command.Execute(valueSet.PID, valueSet.Customization);
                            requests++;
                            valueSet.AddValue(value);
                            this.Record(valueSet.PID, value);
                        }

                        if (rateClock.ElapsedMilliseconds >= 1000)
                        {
                            this.RequestsPerSecond = (float)(requests * 1000.0 / rateClock.ElapsedMilliseconds);
                            requests = 0;
                            rateClock.Restart();
                        }
                        if (flushClock.ElapsedMilliseconds >= 1000)
                        {
                            lock (this.recordLock)
                                this.Flush();
                            flushClock.Restart();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (!this.stopRequested)
                {
                    this.uiContext?.ShowExceptionMessage(ex);
                    this.thread = null;
                    this.StopLogging();
                }
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        private void Record(BasePID pid, double value)
        {
            lock (this.recordLock)
            {
                if (this.recordingClock == null)
                    return;
                this.pendingEntries.Add(new DataLogEntry { DataLogID = this.DataLog.ID, Time = this.recordingClock.Elapsed.TotalSeconds, Offset = pid.ID, Value = value });
            }
        }

        /// <summary>
        /// Stores the pending entries, and the PIDs that joined the log while it was recorded.
        /// Called under recordLock.
        /// </summary>
        private void Flush()
        {
            if (this.pendingEntries.Count == 0 || this.DataLog == null)
                return;
            using (var context = new LocalDataContext())
            {
                foreach (int offset in this.pendingEntries.Select(e => e.Offset).Distinct().Where(o => !this.recordedOffsets.Contains(o)).ToArray())
                {
                    var pid = new DataLogPID { DataLogID = this.DataLog.ID, Offset = offset };
                    context.Add(pid);
                    this.DataLog.DataLogPIDs.Add(pid);
                    this.recordedOffsets.Add(offset);
                }
                context.DataLogEntries.AddRange(this.pendingEntries);
                context.SaveChanges();
            }
            this.pendingEntries.Clear();
        }

        private void Set<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
