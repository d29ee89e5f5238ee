/*
 * Reflashes the firmware of an FTDI-attached interface over its serial port. The constructor
 * resolves everything up front: it turns the FTDI serial number into a COM port name, finds the
 * firmware file beside the executing assembly, and takes the last known baud rate. UploadFirmware
 * then opens and checks the firmware file and probes the port for a device whose ID the file
 * lists. Next it connects through the ZenraTo client, raises the link to 115200 baud, validates
 * the reported device info, uploads and disconnects. Progress reported by that client reaches
 * UpdateProgress subscribers as percentages.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using FTD2XX_NET;
using ZenraTo;
using ZenraTo.Firmware;
using ZenraTo.IO;
using Cyreza.FirmwareUpdate;
using MidaRo.Infrastructure;

namespace MidaRo.VehicleInterfaceWrappers.ELM327
{
    public class OBDLinkSXFirmwareUpdateManager
    {
        /// <summary>
        /// Carries one progress percentage, copied from the upload client's own progress event.
        /// </summary>
        public class ProgressEventArgs
        {
            private int _progressPercent;

            public int ProgressPercent
            {
                get
                {
                    return this._progressPercent;
                }

                set
                {
                    this._progressPercent = value;
                }
            }
        }

        private readonly ILogger _logger;

        /// <summary>
        /// Add and remove swap the delegate in a compare-exchange loop. If another thread changes
        /// _progressUpdate between the read and the swap, the loop rereads and retries, so no
        /// concurrent subscription change is lost.
        /// </summary>
        public event EventHandler<OBDLinkSXFirmwareUpdateManager.ProgressEventArgs> UpdateProgress
        {
            add
            {
                EventHandler<OBDLinkSXFirmwareUpdateManager.ProgressEventArgs> eventHandler = this._progressUpdate;
                EventHandler<OBDLinkSXFirmwareUpdateManager.ProgressEventArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<OBDLinkSXFirmwareUpdateManager.ProgressEventArgs> value2 = (EventHandler<OBDLinkSXFirmwareUpdateManager.ProgressEventArgs>)Delegate.Combine(eventHandler2, value);
                    eventHandler = Interlocked.CompareExchange <EventHandler<OBDLinkSXFirmwareUpdateManager.ProgressEventArgs>> (ref this._progressUpdate, value2, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }

            remove
            {
                EventHandler<OBDLinkSXFirmwareUpdateManager.ProgressEventArgs> eventHandler = this._progressUpdate;
                EventHandler<OBDLinkSXFirmwareUpdateManager.ProgressEventArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<OBDLinkSXFirmwareUpdateManager.ProgressEventArgs> value2 = (EventHandler<OBDLinkSXFirmwareUpdateManager.ProgressEventArgs>)Delegate.Remove(eventHandler2, value);
                    eventHandler = Interlocked.CompareExchange <EventHandler<OBDLinkSXFirmwareUpdateManager.ProgressEventArgs>> (ref this._progressUpdate, value2, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
        }

        /// <summary>
        /// Construction throws if the FTDI device cannot be opened, queried or closed, or if the
        /// firmware file is missing. A constructed manager therefore already holds a port name and
        /// a file path.
        /// </summary>
        public OBDLinkSXFirmwareUpdateManager(OBDLinkSXInterfaceDescription interfaceDescription, ILogger logger = null)
        {
            if (interfaceDescription == null)
            {
                throw new ArgumentNullException("'interfaceDescription' argument shall not be null");
            }
            this._lastBaudRate = interfaceDescription.LastBaudRate;
            this._serialPortName = this.GetSerialPortName(interfaceDescription.SerialNumber);
            this._fileName = this.GetCyrezaFirmware();
            this._logger = logger;
        }

        /// <summary>
        /// Maps the FTDI serial number to its COM port name by opening the device, reading the port
        /// and closing it again. Any status other than FT_OK becomes an FTDIException through
        /// CheckFTDIStatus.
        /// </summary>
        private string GetSerialPortName(string serialNumber)
        {
            FTDI ftdi = new FTDI();
            string result;
            this.CheckFTDIStatus(ftdi.OpenBySerialNumber(serialNumber), "Failed to Open CYREZA device by serial number" + serialNumber);
            try
            {
                string portName;
                this.CheckFTDIStatus(ftdi.GetCOMPort(out portName), "Failed to get COM port of CYREZA device");
                result = portName;
            }
            finally
            {
                // Closing in finally releases the handle opened above even when GetCOMPort fails.
                this.CheckFTDIStatus(ftdi.Close(), "Failed to Close CYREZA device");
            }
            return result;
        }

        private string GetCyrezaFirmware()
        {
            // The firmware binary is expected in the directory of the executing assembly. CodeBase
            // is a URI, so it goes through Uri.LocalPath to become a file path.
            string text = Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath), "STNx2.v429.binENC");
            if (!File.Exists(text))
            {
                throw new FileNotFoundException("Can not find proper CYREZA Firmware binary :" + text + "please update EliteLoggerII");
            }
            return text;
        }

        /// <summary>
        /// A null or empty description falls back to a generic label, so the exception message
        /// always names an action.
        /// </summary>
        private void CheckFTDIStatus(FTD2XX_NET.FTDI.FT_STATUS status, string actionDescription)
        {
            if (status != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                if (string.IsNullOrEmpty(actionDescription))
                {
                    actionDescription = "FTDI Operation";
                }
                throw new FTDIException(actionDescription + " was not successful: " + status.ToString() + " error.", status);
            }
        }

        /// <summary>
        /// Returns an opened, valid firmware file, which the caller owns and must dispose. On any
        /// failure the file is disposed here before the exception leaves.
        /// </summary>
        private FirmwareFile OpenFirmwareFile(string fileName)
        {
            FirmwareFile firmwareFile = new FirmwareFile(fileName);
            try
            {
                firmwareFile.Open();
            }
            catch (Exception)
            {
                firmwareFile.Dispose();
                throw;
            }
            // For an invalid file the checks pick the most specific reason: not a firmware file
            // first, then a version above the maximum, then one below the minimum, else a generic
            // message. Every branch throws, and finally disposes the file before the exception
            // propagates.
            if (!firmwareFile.IsValid)
            {
                try
                {
                    if (!firmwareFile.IsFirmwareFile)
                    {
                        throw new FormatException("File is not a CYREZA1x0 firmware set.");
                    }
                    if (firmwareFile.Version > FirmwareFile.MaxSupportedVersion)
                    {
                        throw new FormatException("Firmware version is too new. Update ScanTool.net software.");
                    }
                    if (firmwareFile.Version < FirmwareFile.MinSupportedVersion)
                    {
                        throw new FormatException(string.Format("Firmware version '{0}' is out of date and can not be uploaded with this tool.", firmwareFile.Version));
                    }
                    throw new FormatException("Unable to use firmware file.");
                }
                finally
                {
                    firmwareFile.Dispose();
                }
            }
            return firmwareFile;
        }

        /// <summary>
        /// Tries each device ID from the firmware file in order against the same port and baud
        /// rate. It returns the first hit together with the discoverer's serial port and
        /// variable-speed stream, which UploadFirmware needs to change speed later. It throws when
        /// no ID matches, including when the file lists none.
        /// </summary>
        private ValueTuple<Device, SerialPort, VariableSpeedStream> FindDevice(string serialPortName, int baudRate, FirmwareFile firmwareFile)
        {
            DeviceDiscoverer deviceDiscoverer = new DeviceDiscoverer();
            foreach (ushort deviceId in firmwareFile.DeviceIDs)
            {
                Device device = deviceDiscoverer.GetDevice(serialPortName, baudRate, deviceId);
                if (device != null)
                {
                    return new ValueTuple<Device, SerialPort, VariableSpeedStream>(device, deviceDiscoverer.SerialPort, deviceDiscoverer.VariableStream);
                }
            }
            throw new InvalidOperationException("Unable to find matching device.");
        }

        /// <summary>
        /// Logs what the bootloader reports, failing first if the bootloader version cannot be
        /// read. It then rejects the device if its ID is not among the firmware's IDs or if its
        /// bootloader version exceeds the client's maximum.
        /// </summary>
        private void ValidateDevice(DeviceInfo deviceInfo, FirmwareFile firmwareFile)
        {
            if (!deviceInfo.BootloaderVersion.IsValid)
            {
                throw new OperationErrorException("Unable to detect existing bootloader version.");
            }
            this._logger?.Log(string.Format("Version string of bootload loader '{0}'", deviceInfo.BootloaderVersion.Value));
            // The device name is preferred; the numeric ID is logged only when no name is
            // available. For example, ID 0x12 is logged as "0x0012".
            if (deviceInfo.DeviceName.IsValid)
            {
                this._logger?.Log("Device Name: " + deviceInfo.DeviceName.Value);
            }
            else if (deviceInfo.ID.IsValid)
            {
                this._logger?.Log(string.Format("Device ID: 0x{0:X4}", deviceInfo.ID.Value));
            }
            if (deviceInfo.HWRevision.IsValid)
            {
                this._logger?.Log(string.Format("Device HW Revision: {0}", deviceInfo.HWRevision.Value));
            }
            if (deviceInfo.SerialNumber.IsValid)
            {
                this._logger?.Log("Device Serial Number: " + deviceInfo.SerialNumber.Value);
            }
            if (deviceInfo.ValidFirmwarePresent.IsValid)
            {
                this._logger?.Log("Device has firmware loaded.");
            }
            else
            {
                this._logger?.Log("Device does not have firmware loaded.");
            }
            if (!firmwareFile.DeviceIDs.Contains(deviceInfo.ID.Value))
            {
                throw new OperationErrorException("The selected firmware is not intended for device mapped to selected port, use the matching firmware file for your device");
            }
            if (deviceInfo.BootloaderVersion.Value > global::ZenraTo.ZenraTo.MaxSupportedVersion)
            {
                throw new OperationErrorException("An attempt to upload CYREZA firmware from bootloader shall not support version greater than current one");
            }
        }

        /// <summary>
        /// The firmware file is opened before discovery because its device IDs drive the probe. The
        /// baud rate is raised after Connect and before GetDeviceInfo, so the device query and the
        /// upload run at the faster rate.
        /// </summary>
        public void UploadFirmware()
        {
            using (FirmwareFile firmwareFile = this.OpenFirmwareFile(this._fileName))
            {
                this._logger?.Log(string.Format("Opened port '{0}' at '{1}' Baud", this._serialPortName, this._lastBaudRate));
                ValueTuple<Device, SerialPort, VariableSpeedStream> valueTuple = this.FindDevice(this._serialPortName, this._lastBaudRate, firmwareFile);
                Device device = valueTuple.Item1;
                SerialPort serialPort = valueTuple.Item2;
                VariableSpeedStream variableStream = valueTuple.Item3;
                this._logger?.Log("Found Device");
                try
                {
                    global::ZenraTo.ZenraTo zenraTo = new global::ZenraTo.ZenraTo();
                    zenraTo.ProgressUpdate += new EventHandler<OperationProgressUpdateEventArgs>(this.OnDeviceProgressUpdate);
                    this._logger?.Log("Connected to ZenraTo");
                    zenraTo.Connect(device.Stream, device.Resetter);
                    this._logger?.Log("Increasing baud rate...");
                    // The port and the variable-speed stream change together: the stream is
                    // rebound to the port's base stream and given the new rate, so the wrapper
                    // matches the port.
                    serialPort.BaudRate = 115200;
                    variableStream.BaseStream = serialPort.BaseStream;
                    variableStream.BaudRate = serialPort.BaudRate;
                    this.ValidateDevice(zenraTo.GetDeviceInfo(), firmwareFile);
                    this._logger?.Log("Starting Firmware upload ...");
                    zenraTo.UploadFirmware(firmwareFile.FirmwareSet, 1024);
                    this._logger?.Log("Firmware upload complete");
                    this._logger?.Log("Resetting Device ...");
                    zenraTo.Disconnect();
                }
                catch
                {
                    // A failed connect, check or upload releases the port, so a later attempt can
                    // open it.
                    device.Stream.Close();
                    throw;
                }
                this._logger?.Log("Done");
                // On success the device stream is closed after Disconnect; on failure the catch
                // above closes it, so each path closes it once.
                device.Stream.Close();
            }
        }

        /// <summary>
        /// Forwards the client's progress to subscribers. Reading _progressUpdate into a local
        /// first means a handler removed on another thread between the null check and the call
        /// cannot cause a null invocation.
        /// </summary>
        private void OnDeviceProgressUpdate(object sender, OperationProgressUpdateEventArgs e)
        {
            EventHandler<OBDLinkSXFirmwareUpdateManager.ProgressEventArgs> progressUpdate = this._progressUpdate;
            if (progressUpdate != null)
            {
                progressUpdate(this, new OBDLinkSXFirmwareUpdateManager.ProgressEventArgs
                {
                    ProgressPercent = e.ProgressPercent
                });
            }
        }

        /// <summary>
        /// Backing delegate for UpdateProgress, changed only through the compare-exchange loops in
        /// its add and remove accessors.
        /// </summary>
        private EventHandler<OBDLinkSXFirmwareUpdateManager.ProgressEventArgs> _progressUpdate;

        private readonly string _serialPortName;

        /// <summary>
        /// Baud rate from the interface description, used only for the initial probe; the upload
        /// then switches the port to 115200.
        /// </summary>
        private readonly int _lastBaudRate;

        private readonly string _fileName;
    }
}
