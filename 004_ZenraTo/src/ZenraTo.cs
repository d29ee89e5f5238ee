using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using NLog;

using ZenraTo.Commands;
using ZenraTo.Operations;
using ZenraTo.Firmware;
using Cyreza.CyrezaLib;

namespace ZenraTo {
    /// <summary>
    /// This class handles receives and send packets to
    /// and from the bootloader based on a supplied
    /// device stream
    /// </summary>
    public class ZenraTo {
        /// <summary>
        /// The lock is static, so the busy check is shared by every instance and not per device.
        /// </summary>
        private static readonly object activeLock = new object();
        private static Logger logger = LogManager.GetCurrentClassLogger();

        protected delegate void EventDelegate(object state);
        protected delegate void ProgressParserDelegate(object sender, OperationProgressUpdateEventArgs e);

        protected IOperation operation;
        protected bool isConnected = false;
        protected FirmwareSet _firmwareSet = null;
        protected Firmware.Firmware _firmware = null;

        public static Version16 MaxSupportedVersion { get { return new Version16(3, 2); } }

        /// <summary>
        /// The control to which events should be sent
        /// to avoid performing events in a worker thread
        /// </summary>
        public Control EventReceiver { get; set; }

        /// <summary>
        /// Reports if a device is connected.
        /// </summary>
        public bool IsConnected {
            get {
                return (_packetstream != null && _packetstream.IsOpen) && isConnected;
            }
            // Setting false drops the stream and operation and clears the busy flag, so a new
            // Connect must supply a fresh stream.
            protected set {
                // Connect is the only way to set connected flag to true.
                if (value) {
                    isConnected = true;
                }
                else {
                    _packetstream = null;
                    operation = null;
                    IsActive = false;
                    isConnected = false;
                }
            }
        }

        /// <summary>
        /// Reports if device is active state
        /// </summary>
        public bool IsActive { get; protected set; }

        /// <summary>
        /// Reports if device is idle state
        /// </summary>
        public bool IsIdle { get { return !IsActive; } }

        /// <summary>
        /// The Size of the chuck firmware to be split into when being upload to
        /// the device
        /// </summary>
        public int ChunkSize { get; set; }

        public IDeviceResetter DeviceResetter { get; set; }

        public event EventHandler<OperationProgressUpdateEventArgs> ProgressUpdate;

        protected PacketStream _packetstream { get; set; }
        protected DeviceInfo _deviceInfo = new DeviceInfo();

        /// <summary>
        /// The minimum number of milliseconds before send failure is considered
        /// </summary>
        public int MinTxTimeout { get; set; }

        /// <summary>
        /// The minimum number of milliseconds a response should be waited for
        /// </summary>
        public int MinRxTimeout { get; set; }

        /// <summary>
        /// The maximum number of retries to resend a command after transmitting failure
        /// </summary>
        public int MaxTxRetries { get; set; }

        /// <summary>
        /// The maximum number of retries to resend a command after receive failure 
        /// </summary>
        public int MaxRxRetries { get; set; }

        /// <summary>
        /// Timeout used for the initial connection
        /// </summary>
        public int ConnectTimeout { get; set; }

        /// <summary>
        /// The maximum number of retries to attempt to reset the device during 
        /// the initial connection process.
        /// </summary>
        public int ConnectResetRetries { get; set; }

        /// <summary>
        /// The maximum number of retries to transmit a command during the initial 
        /// connection process.
        /// </summary>
        public int ConnectTxRetries { get; set; }

        /// <summary>
        /// Getter/Setter for the flag that controls if the bootloader will automatically 
        /// read all of the device information from the device when it connects or not.
        /// </summary>
        public bool AutoUpdateDeviceInfo { get; set; }

        /// <summary>
        /// Controls if the device automatically starts user firmware when the bootloader 
        /// is disconnected.
        /// </summary>
        public bool StartUserFwOnDisconnect { get; set; }

        /// <summary>
        /// Creates a new bootloader device
        /// </summary>
        public ZenraTo(Control eventReceiver) : this() {
            EventReceiver = eventReceiver;
        }

        /// <summary>
        /// Creates a new bootloader device
        /// </summary>
        public ZenraTo() {
            // -1 means no chunk size has been chosen yet and is passed unchanged to the upload
            // operation.
            ChunkSize = -1; // Signal unset value so that process of determining reasonable default can be performed later
            ConnectTimeout = 30;
            MinRxTimeout = 300;
            MaxTxRetries = 1;
            MaxRxRetries = 1;
            ConnectResetRetries = 4;
            ConnectTxRetries = 2;
            AutoUpdateDeviceInfo = true;
            StartUserFwOnDisconnect = true;
        }

        /// <summary>
        /// Connect the bootloader to the device
        /// </summary>
        /// <param name="stream">The IO stream used to communicate with the device</param>
        /// <param name="resetter">Object that will be used to reset the device into the bootloader. Optional.</param>
        public void Connect(Stream stream, IDeviceResetter resetter) {
            if (stream == null) {
                throw new ArgumentNullException("stream");
            }

            //can not connect while we are active
            //with another device
            CheckIfBusy();
            _packetstream = new PacketStream(stream);
            DeviceResetter = resetter;
            IsActive = false;

            // ConnectTimeout becomes the stream's read timeout for the whole connect sequence and
            // is not restored afterwards.
            stream.ReadTimeout = ConnectTimeout;
            Connect();

            if (AutoUpdateDeviceInfo) {
                UpdateDeviceInfo();
            }
        }

        private void Connect() {
            if (!_packetstream.IsOpen) {
                throw new InvalidOperationException("Stream is not open.");
            }

            if (!IsConnected) {
                CheckIfBusy();
                _deviceInfo.InvalidateAll();

                StartNewOperation(new Connect(_packetstream, DeviceResetter, ConnectResetRetries, ConnectTxRetries, ConnectTimeout), Connect_ProgressUpdate);

                //we are connected to device,
                //now is_active should be false
                //because we are not sending any commands
                IsConnected = true;
                IsActive = false;
            }

            //It is possible that the default stream might have a higher timeout than the one specified
            //If a lower timeout is needed to ensure proper operation, change it
            if (MinTxTimeout >= 0 && _packetstream.Stream.WriteTimeout >= 0 && _packetstream.Stream.WriteTimeout < MinTxTimeout) {
                _packetstream.Stream.WriteTimeout = MinTxTimeout;
            }
        }

        /// <summary>
        /// Disconnect the device and destroy the access stream and if desired to
        /// start the user firmware.
        /// </summary>
        public virtual void Disconnect() {
            CheckIfStreamOpenAndDeviceConnected();
            CheckIfBusy();

            if (StartUserFwOnDisconnect) {
                // The stream is marked disconnected even when StartUserFwOnDisconnect is false, so
                // no reset command is sent in that case.
                StartNewOperation(new ResetDevice(_packetstream));
            }

            IsConnected = false;
            IsActive = false;
        }

        /// <summary>
        /// Start the user firmware and disconnect the bootloader by reseting the PIC
        /// </summary>
        /// <param name="startParameter">The startup parameter sent to the User App through NVRAM.</param>
        public virtual void StartUserFw(byte[] startParameter) {
            CheckIfStreamOpenAndDeviceConnected();
            CheckIfBusy();
            
            try {
                StartNewOperation(new StartUserFw(_packetstream, startParameter));
            } catch (OperationErrorException ex) {
                // A device-reported error keeps the connection, which is why the disconnect below
                // is skipped on that path.
                UpdateState(false);
                throw new NotSupportedException("This device does not support starting user firmware from the bootloader: " + ex.Message);
            }

            IsConnected = false;
            IsActive = false;
        }
        
        /// <summary>
        /// Get a copy of the device info.
        /// This will refresh all the elements that has
        /// updatable flags on.
        /// </summary>
        /// <returns>A Copy of current device info </returns>
        public DeviceInfo UpdateDeviceInfo() {
            CheckIfStreamOpenAndDeviceConnected();
            CheckIfBusy();

            //fill up flags and pass over to UpdateDeviceInfo()
            var updateDeviceInfo = new UpdateDeviceInfo(_packetstream, GetDeviceInfo());
            StartNewOperation(updateDeviceInfo);
            updateDeviceInfo.DeviceInfo.CopyValuesTo(_deviceInfo);

            var res = new DeviceInfo();
            updateDeviceInfo.DeviceInfo.CopyValuesTo(res);

            IsActive = false;
            return res;
        }
        
        /// <summary>
        /// Upload firmware to the device
        /// </summary>
        /// <param name="firmwareSet">The firmware to upload</param>
        /// <param name="chunkSize">The maximum size chunks to send the firmware in</param>
        public void UploadFirmware(FirmwareSet firmwareSet, int chunkSize) {
            ChunkSize = chunkSize;
            UploadFirmware(firmwareSet);
        }

        /// <summary>
        /// Upload firmware to the device
        /// </summary>
        /// <param name="firmwareSet">The firmware to upload</param>
        public void UploadFirmware(FirmwareSet firmwareSet) {
            if (firmwareSet == null) {
                throw new ArgumentNullException("firmwareSet");
            }

            CheckIfStreamOpenAndDeviceConnected();
            CheckIfBusy();

            // The firmware image is chosen by bootloader version, so device info must already have
            // been read.
            var bootloaderVersion = _deviceInfo.BootloaderVersion;

            if (!bootloaderVersion.IsValid) {
                throw new InvalidOperationException("Bootloader version required.");
            }
           
            _firmware = firmwareSet.GetFirmware(bootloaderVersion.Value);
            if (_firmware == null) {
                throw new ArgumentException("Invalid FirmwareSet for bootloader " + _deviceInfo.BootloaderVersion.Value + ".", "firmwareSet");
            }

            _firmwareSet = firmwareSet;
            bool keepUploading = true;
            while (keepUploading) {
                try {
                    // Firmware validity is cleared before any data is sent so a failed upload
                    // never leaves stale validity cached.
                    _deviceInfo.ValidFirmwarePresent.IsValid = false;
                    _deviceInfo.FwInfo.IsValid = false;

                    StartNewOperation(new UploadFirmware(_packetstream, _firmware.FirmwareStream, ChunkSize), UploadFirmware_ProgressUpdate);
                    bool completed = false;
                    while (!completed) {
                        // A negative NextFirmwareIndex marks the last image in the chain; only
                        // then is the device asked whether user firmware is valid.
                        if (_firmware.NextFirmwareIndex < 0) {
                            if (_firmware is NormalFirmware && !((NormalFirmware)_firmware).IgnoreErrors)
                            {
                                var updateDeviceInfo = GetDeviceInfo();
                                updateDeviceInfo.SetAllToUpdate(false);
                                updateDeviceInfo.ValidFirmwarePresent.ToUpdate = true;
                                updateDeviceInfo.FwInfo.ToUpdate = true;
                                StartNewOperation(new UpdateDeviceInfo(_packetstream, updateDeviceInfo));

                                _deviceInfo.ValidFirmwarePresent = updateDeviceInfo.ValidFirmwarePresent;
                                _deviceInfo.FwInfo = updateDeviceInfo.FwInfo;

                                if (_deviceInfo.ValidFirmwarePresent.IsValid && _deviceInfo.ValidFirmwarePresent.Value) {
                                    completed = true; //we're done
                                }
                                else {
                                    UpdateState(false);
                                    throw new OperationErrorException("Firmware upload was successful. However, device is reporting that user firmware is not " + 
                                                                      "valid.", ErrorCode.ExecutableInvalid);
                                }
                            }
                            else {
                                UpdateState(false);
                                throw new OperationErrorException("Firmware file may be corrupted.");
                            }
                        }
                        else {
                            // A non-negative index must point inside FirmwareList before it is
                            // followed.
                            if (_firmwareSet.FirmwareList.Length > _firmware.NextFirmwareIndex) {
                                _firmware = _firmwareSet.GetFirmware(_firmware.NextFirmwareIndex);
                            }
                            else {
                                UpdateState(false);
                                throw new OperationErrorException("Firmware file next index is invalid");
                            }

                            if (_firmware != null) {
                                StartNewOperation(new UploadFirmware(_packetstream, _firmware.FirmwareStream, ChunkSize), UploadFirmware_ProgressUpdate);
                            }
                            else {
                                UpdateState(false);
                                throw new OperationErrorException("Firmware file may be corrupted.");
                            }
                        }
                    }
                    keepUploading = false;
                }
                catch (OperationErrorException ex) {
                    // A sequence error jumps to the next image in the set and the outer loop
                    // restarts the upload from there.
                    if (ex.ErrorCode == ErrorCode.Sequence) {
                        if (_firmware.NextFirmwareIndex > -1 && _firmwareSet.FirmwareList.Length > _firmware.NextFirmwareIndex) {
                            _firmware = _firmwareSet.GetFirmware(_firmware.NextFirmwareIndex);
                        }
                        else {
                            throw;
                        }
                    }
                    else if (_firmware is VerificationFirmware && ex.ErrorCode == ErrorCode.Verification) {
                        _firmware = _firmwareSet.GetFirmware(((VerificationFirmware)_firmware).ErrorFirmwareIndex);
                    }
                    else {
                        throw;
                    }

                    // When the fallback image is missing, the original exception is rethrown
                    // instead of looping.
                    if (_firmware == null) {
                        throw;
                    }
                }
            }

            IsActive = false;
        }

        /// <summary>
        /// Erases the user Application firmware
        /// </summary>
        public void EraseFirmware() {
            CheckIfStreamOpenAndDeviceConnected();
            CheckIfBusy();

            _deviceInfo.ValidFirmwarePresent.IsValid = false;
            _deviceInfo.FwInfo.IsValid = false;

            StartNewOperation(new EraseFirmware(_packetstream));

            var updateDeviceInfo = GetDeviceInfo();
            updateDeviceInfo.SetAllToUpdate(false);
            updateDeviceInfo.ValidFirmwarePresent.ToUpdate = true;
            updateDeviceInfo.FwInfo.ToUpdate = true;
            StartNewOperation(new UpdateDeviceInfo(_packetstream, updateDeviceInfo));

            _deviceInfo.ValidFirmwarePresent = updateDeviceInfo.ValidFirmwarePresent;
            _deviceInfo.FwInfo = updateDeviceInfo.FwInfo;

            // An erase is only accepted when the device validly reports that no user firmware
            // remains.
            if (!_deviceInfo.ValidFirmwarePresent.IsValid || _deviceInfo.ValidFirmwarePresent.Value) {
                logger.Debug("Firmware was successfully erased. However, device is reporting that user firmware is still " + "valid.");
                UpdateState(false);
                throw new OperationErrorException("Firmware erase failed");
            }

            IsActive = false;
        }

        /// <summary>
        /// Enables the firmware intergrity feature
        /// </summary>
        /// <param name="key">Key used to verify legitimacy</param>
        /// <returns>Features enabled</returns>
        public int? EnableFeature(Int128 key) {
            if (key == null) {
                throw new ArgumentNullException("key");
            }

            CheckIfStreamOpenAndDeviceConnected();
            CheckIfBusy();

            var enableFeature = new EnableFeature(_packetstream, key);
            StartNewOperation(enableFeature);

            IsActive = false;
            return enableFeature.EnabledFeature;
        }

        /// <summary>
        /// Get the features enabled on the device
        /// </summary>
        /// <returns>An array of booleans one element for each feature</returns>
        public bool[] GetFeatures() {
            CheckIfStreamOpenAndDeviceConnected();
            CheckIfBusy();

            var getFeatures = new GetFeatures(_packetstream);
            StartNewOperation(getFeatures);

            IsActive = false;
            return getFeatures.Features;
        }

        /// <summary>
        /// Gets the version and commit hashes of the bootloader and all of its resident components.
        /// </summary>
        /// <returns>The version history</returns>
        public VersionHistoryEntry[] GetVersionHistory() {
            CheckIfStreamOpenAndDeviceConnected();
            CheckIfBusy();

            var getVersionHistory = new GetVersionHistory(_packetstream);
            StartNewOperation(getVersionHistory);

            IsActive = false;
            return getVersionHistory.VersionHistory;
        }
        
        /// <summary>
        /// Abort the current operation in progress on the Device
        /// </summary>
        public void AbortCurrentOperation() {
            CheckIfStreamOpenAndDeviceConnected();

            // Abort only applies while an operation is running; it does not take the busy lock.
            if (IsIdle) {
                throw new InvalidOperationException("Device is not active. Nothing to abort.");
            }

            operation.Abort();
        }

        /// <summary>
        /// Get a copy of the device info
        /// </summary>
        /// <returns>A Copy of current device info </returns>
        public DeviceInfo GetDeviceInfo() {
            var result = new DeviceInfo();
            _deviceInfo.CopyTo(result);
            // Leaves the busy flag alone: UpdateDeviceInfo, UploadFirmware and EraseFirmware call
            // this after CheckIfBusy has set it, and clear it themselves when they finish.
            return result;
        }

        /// <summary>
        /// Set the update flags for device element that will retrieved when
        /// deviceInfo() is called to the supplied values
        /// </summary>
        /// <param name="deviceInfo">Corresponding update flag set</param>
        public void SetDeviceInfoUpdateFlags(DeviceInfo deviceInfo) {
            if (deviceInfo == null) {
                throw new ArgumentNullException("deviceInfo");
            }

            deviceInfo.CopyUpdateFlagsTo(_deviceInfo);
        }

        private void Operation_ProgressUpdate(object sender, OperationProgressUpdateEventArgs e) {
            CurrentOperationProgressUpdate(e.ProgressPercent);
        }

        private void UploadFirmware_ProgressUpdate(object sender, OperationProgressUpdateEventArgs e) {
            // Progress is spread across the whole chain. For example, with 1000 bytes total, 600
            // remaining including this 200-byte image and the operation at 50%, the result is 40 +
            // (200/600)*50 = 56.
            double maxFirmwareLength = _firmwareSet.GetMaxRemainingFirmwareLength(_firmwareSet.GetFirmware(_deviceInfo.BootloaderVersion.Value));
            double maxRemainingFirmwareLength = _firmwareSet.GetMaxRemainingFirmwareLength(_firmware);
            double thisFirmwareLength = _firmware.FirmwareStream.Length;

            var progressPercent = (int)(((maxFirmwareLength - maxRemainingFirmwareLength) / maxFirmwareLength) * 100 + (thisFirmwareLength / maxRemainingFirmwareLength) * e.ProgressPercent);
            CurrentOperationProgressUpdate(progressPercent);
        }

        private void Connect_ProgressUpdate(object sender, OperationProgressUpdateEventArgs e) {
            int progress;
            if (operation is Operations.Connect) {
                // Connecting is only 40% of the whole connect process (if updating device info), so scale it down
                if (AutoUpdateDeviceInfo) {
                    // Connect covers 10 to 40 percent when device info follows, since 0.3 times
                    // 100 plus 10 is 40; the info read then covers 40 to 100.
                    progress = ((int)(e.ProgressPercent * 0.3)) + 10; // 10-40% of connecting process
                }
                else {
                    progress = ((int)(e.ProgressPercent * 0.9)) + 10; // 10-100% of connecting process
                }
            }
            else {
                progress = ((int)(e.ProgressPercent * 0.6)) + 40;   // 40-100% of the connecting process (if updating device info)
            }

            CurrentOperationProgressUpdate(progress);
        }

        /// <summary>
        /// Safetly sends percent progress to the Event receiver if it exists
        /// </summary>
        protected void CurrentOperationProgressUpdate(int progress) {
            if (ProgressUpdate != null) {
                object state = new OperationProgressUpdateEventArgs(progress);
                if (EventReceiver != null) {
                    // Progress is marshalled onto the UI thread through BeginInvoke; with no
                    // control it goes to the thread pool instead, so handlers can run in any
                    // order.
                    EventReceiver.BeginInvoke(new EventDelegate(this.OnProgressUpdate), state);
                }
                else {
                    ThreadPool.QueueUserWorkItem(this.OnProgressUpdate, state);
                }
            }
        }

        protected void OnProgressUpdate(object state) {
            EventHandler<OperationProgressUpdateEventArgs> listener = ProgressUpdate;
            OperationProgressUpdateEventArgs updateEventArgs = (OperationProgressUpdateEventArgs)state;
            if (listener != null) {
                listener(this, updateEventArgs);
            }
        }

        protected void StartNewOperation(IOperation op) {
            StartNewOperation(op, Operation_ProgressUpdate);
        }

        /// <summary>
        /// Each operation receives the current timeout and retry settings just before it runs.
        /// </summary>
        protected void StartNewOperation(IOperation op, ProgressParserDelegate progressDelegate) {
            op.ProgressUpdate += new EventHandler<OperationProgressUpdateEventArgs>(progressDelegate);
            op.MinRxTimeout = MinRxTimeout;
            op.MaxTxRetries = MaxTxRetries;
            op.MaxRxRetries = MaxRxRetries;
            operation = op;

            try {
                operation.Run();
            } catch(TimeoutException e) {
                UpdateState(true);
                throw new StreamException("Stream Error", e);
            } catch(StreamException) {
                UpdateState(true);
                throw;
            } catch(OperationCanceledException) {
                UpdateState(false);
                throw;
            } catch(OperationErrorException) {
                UpdateState(false);
                throw;
            } catch(InvalidResponseReceivedException e) {
                UpdateState(false);
                throw new OperationErrorException("Invalid response received", e);
            } catch(UnauthorizedAccessException e) {
                UpdateState(true);
                throw new StreamException("Stream Error", e);
            }

            operation = null;
        }

        protected void CheckIfStreamOpenAndDeviceConnected() {
            if (_packetstream == null || !_packetstream.IsOpen) {
                throw new InvalidOperationException("Stream is not open.");
            }
            if (!IsConnected) {
                throw new InvalidOperationException("Device is not connected.");
            }
        }

        /// <summary>
        /// Checks and sets the busy flag under the lock, so two operations cannot both start; each
        /// public method must clear it when it finishes.
        /// </summary>
        protected void CheckIfBusy() {
            lock (activeLock) {
                if (IsActive) {
                    throw new InvalidOperationException("Device is not idle. Another operation is in progress.");
                }
                IsActive = true;
            }
        }

        protected void UpdateState(bool disconnect) {
            operation = null;
            IsActive = false;
            if (disconnect) {
                IsConnected = false;
            }
        }
    }
}
