/*
 * Loads a J2534 pass-thru driver DLL on first use, binds its exported functions to private
 * delegates, and exposes each one as a typed method. Each method that calls the driver first runs
 * EnsureLibraryLoaded, then invokes a delegate, then passes the returned integer status to
 * CheckError. CheckError maps known codes to descriptions, appends the driver's own last-error
 * text, and throws a VehicleInterfaceException whose category comes from DetermineExceptionType.
 * Device, channel, filter and periodic-message ids are uints issued by the driver, and callers
 * must pass them back in later calls. Dispose unloads the library, and the next driver call loads
 * it again.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using MidaRo.Infrastructure;

namespace MidaRo.VehicleInterfaceWrappers.J2534
{
    public class J2534APIWrapper : IDisposable
    {
        private J2534InterfaceDescription interfaceDescription;

        /// <summary>
        /// Null means no DLL is loaded. EnsureLibraryLoaded uses this as its load flag, and
        /// CheckError uses it to decide whether to throw.
        /// </summary>
        private UnmanagedLibrary library;

        /// <summary>
        /// Each pt field holds a delegate bound to one driver export by name. They stay null until
        /// EnsureLibraryLoaded runs, and they are rebound on every reload.
        /// </summary>
        private OpenDeviceDelegate ptOpen;

        private CloseDeviceDelegate ptClose;

        private ConnectDelegate ptConnect;

        private DisconnectDelegate ptDisconnect;

        /// <summary>
        /// These three delegates all bind to the single PassThruIoctl export. Each declares a
        /// different parameter list (raw pointers, a ref config list, an out voltage), so one
        /// export can be called with the argument shape each IOCTL needs.
        /// </summary>
        private ChannelIoctlDelegate ptIoctl;

        private ConfigParametersDelegate ptIoctlConfig;

        private ReadVoltageDelegate ptIoctlVoltage;

        private ReadVersionDelegate ptReadVersion;

        private ErrorTextDelegate ptGetLastError;

        private ReadMessagesDelegate ptReadMsgs;

        /// <summary>
        /// Both filter delegates bind to PassThruStartMsgFilter. The second declares the
        /// flow-control argument as IntPtr so that a null pointer can be passed when no
        /// flow-control message is used.
        /// </summary>
        private StartFilterDelegate ptStartMessageFilter;

        private StartPassFilterDelegate ptStartPassFilter;

        private StopFilterDelegate ptStopMessageFilter;

        private WriteMessagesDelegate ptWriteMsgs;

        private StartPeriodicDelegate ptStartPeriodicMessage;

        private StopPeriodicDelegate ptStopPeriodicMessage;

        private SetVoltageDelegate ptSetProgrammingVoltage;

        /// <summary>
        /// Filled by InitializeErrorDescriptions after each load. CheckError uses it to turn a
        /// status code into readable text.
        /// </summary>
        private Dictionary<J2534Error, string> apiErrorDescriptions = new Dictionary<J2534Error, string>();
        /// <summary>
        /// Only stores the description; no DLL is touched until the first driver call.
        /// </summary>
        public J2534APIWrapper(J2534InterfaceDescription interfaceDescription)        
        {
            if (interfaceDescription != null)            
            {
                this.interfaceDescription = interfaceDescription; 
                return; }
            throw new ArgumentNullException("interfaceDescription");
        }
        public J2534InterfaceDescription InterfaceDescription
        {

            get            
            {
                return this.interfaceDescription; 
            }
        }
        /// <summary>
        /// Loads the DLL at the description's path and binds every delegate, but only when no
        /// library is currently held. Later calls return at once, so each public method can call
        /// this unconditionally.
        /// </summary>
        private void EnsureLibraryLoaded()        
        {
            if (this.library == null)            
            {
                try                {
                    this.library = new UnmanagedLibrary(this.InterfaceDescription.DLLPath); }
                catch (Exception innerException)                
                {
                    // A load failure of any kind surfaces as a J2534Exception with the original
                    // error as its inner exception, and library stays null.
                    throw new J2534Exception("Could not load J2534 DLL.", innerException); }
                // Binding happens after the load succeeds. If an export is missing, the failure
                // surfaces here rather than at the later call that would need it.
                this.ptOpen = this.library.GetUnmanagedFunction<OpenDeviceDelegate>("PassThruOpen");
                this.ptClose = this.library.GetUnmanagedFunction<CloseDeviceDelegate>("PassThruClose");
                this.ptConnect = this.library.GetUnmanagedFunction<ConnectDelegate>("PassThruConnect");
                this.ptDisconnect = this.library.GetUnmanagedFunction<DisconnectDelegate>("PassThruDisconnect");
                this.ptIoctl = this.library.GetUnmanagedFunction<ChannelIoctlDelegate>("PassThruIoctl");
                this.ptIoctlConfig = this.library.GetUnmanagedFunction<ConfigParametersDelegate>("PassThruIoctl");
                this.ptIoctlVoltage = this.library.GetUnmanagedFunction<ReadVoltageDelegate>("PassThruIoctl");
                this.ptReadVersion = this.library.GetUnmanagedFunction<ReadVersionDelegate>("PassThruReadVersion");
                this.ptGetLastError = this.library.GetUnmanagedFunction<ErrorTextDelegate>("PassThruGetLastError");
                this.ptReadMsgs = this.library.GetUnmanagedFunction<ReadMessagesDelegate>("PassThruReadMsgs");
                this.ptStartMessageFilter = this.library.GetUnmanagedFunction<StartFilterDelegate>("PassThruStartMsgFilter");
                this.ptStartPassFilter = this.library.GetUnmanagedFunction<StartPassFilterDelegate>("PassThruStartMsgFilter");
                this.ptStopMessageFilter = this.library.GetUnmanagedFunction<StopFilterDelegate>("PassThruStopMsgFilter");
                this.ptWriteMsgs = this.library.GetUnmanagedFunction<WriteMessagesDelegate>("PassThruWriteMsgs");
                this.ptStartPeriodicMessage = this.library.GetUnmanagedFunction<StartPeriodicDelegate>("PassThruStartPeriodicMsg");
                this.ptStopPeriodicMessage = this.library.GetUnmanagedFunction<StopPeriodicDelegate>("PassThruStopPeriodicMsg");
                this.ptSetProgrammingVoltage = this.library.GetUnmanagedFunction<SetVoltageDelegate>("PassThruSetProgrammingVoltage");
                // The table is filled on every load. Indexer assignment overwrites existing keys,
                // so reloading after Detach does not throw on duplicates.
                this.InitializeErrorDescriptions();
            }
        }
        /// <summary>
        /// After this, the next public call loads the library again through EnsureLibraryLoaded.
        /// </summary>
        private void Detach()        
        {
            if (this.library != null)            
            {
                this.library.Dispose();
                this.library = null;
            }
        }
        private void InitializeErrorDescriptions()        
        {
            this.apiErrorDescriptions[J2534Error.STATUS_NOERROR] = "No error.";
            this.apiErrorDescriptions[J2534Error.ERR_NOT_SUPPORTED] = "Requested function is not supported.";
            this.apiErrorDescriptions[J2534Error.ERR_INVALID_CHANNEL_ID] = "The channel ID used is invalid.";
            this.apiErrorDescriptions[J2534Error.ERR_INVALID_PROTOCOL_ID] = "The protocol ID used is invalid.";
            this.apiErrorDescriptions[J2534Error.ERR_NULL_PARAMETER] = "One or more parameters are unexpectedly NULL.";
            this.apiErrorDescriptions[J2534Error.ERR_INVALID_IOCTL_VALUE] = "An invalid value was read during an IOCTL.";
            this.apiErrorDescriptions[J2534Error.ERR_INVALID_FLAGS] = "Invalid flags were set in a message structure.";
            this.apiErrorDescriptions[J2534Error.ERR_FAILED] = "An undetermined error occurred.";
            this.apiErrorDescriptions[J2534Error.ERR_DEVICE_NOT_CONNECTED] = "The J2534 device is not connected to a vehicle or is otherwise unavailable.";
            this.apiErrorDescriptions[J2534Error.ERR_TIMEOUT] = "The operation timed out.  Some channel activities (e.g. ISO 15765) will buffer new messages during this timeout.";
            this.apiErrorDescriptions[J2534Error.ERR_INVALID_MSG] = "The message is missing a field or has an invalid field.";
            this.apiErrorDescriptions[J2534Error.ERR_INVALID_TIME_INTERVAL] = "For Periodic Messages, the interval time is not an acceptable multiple.";
            this.apiErrorDescriptions[J2534Error.ERR_EXCEEDED_LIMIT] = "The number of messages exceeded the limit. For Filters, see max limits of PassThruStartMsgFilter.";
            this.apiErrorDescriptions[J2534Error.ERR_INVALID_MSG_ID] = "The requested message ID is invalid.";
            this.apiErrorDescriptions[J2534Error.ERR_DEVICE_IN_USE] = "The requested device is currently in use, or is otherwise unavailable.";
            this.apiErrorDescriptions[J2534Error.ERR_INVALID_IOCTL_ID] = "The requested IOCTL_ID is invalid";
            this.apiErrorDescriptions[J2534Error.ERR_BUFFER_EMPTY] = "The receive queue contained no new messages at the time of transfer.";
            this.apiErrorDescriptions[J2534Error.ERR_BUFFER_FULL] = "The transmit queue buffer is full, probably because the device is still transmitting old messages. Wait and try again.";
            this.apiErrorDescriptions[J2534Error.ERR_BUFFER_OVERFLOW] = "The receive queue buffer is full (i.e. the tool is trying to receive messages faster than it can process).";
            this.apiErrorDescriptions[J2534Error.ERR_PIN_INVALID] = "An incorrect Pin Number was used.";
            this.apiErrorDescriptions[J2534Error.ERR_CHANNEL_IN_USE] = "The requested channel ID is currently use.";
            this.apiErrorDescriptions[J2534Error.ERR_MSG_PROTOCOL_ID] = "The protocol ID in the message structure is not the same as the protocol ID of the channel.";
            this.apiErrorDescriptions[J2534Error.ERR_INVALID_FILTER_ID] = "An invalid filter ID was used.";
            this.apiErrorDescriptions[J2534Error.ERR_NO_FLOW_CONTROL] = "No flow control filter is set, or Pass-thru ISO/15765 messages were attempted before the filter was set.";
            this.apiErrorDescriptions[J2534Error.ERR_NOT_UNIQUE] = "A message with the matching CAN ID already exists in the list.";
            this.apiErrorDescriptions[J2534Error.ERR_INVALID_BAUDRATE] = "The requested baud rate (J2534Constants.BAUD_REQUEST) is not achievable or was otherwise not accepted.";
            this.apiErrorDescriptions[J2534Error.ERR_INVALID_DEVICE_ID] = "Indicated device, identified by its DeviceID, is not present.";
        }
        /// <summary>
        /// Returns quietly for STATUS_NOERROR. For any other code, it builds a message from the
        /// description table (falling back to "Unspecified error"), adds the driver's last-error
        /// text, and throws. For example, a result of ERR_TIMEOUT throws a
        /// VehicleInterfaceException of type ReadTimeout that wraps a J2534Exception carrying
        /// ERR_TIMEOUT.
        /// </summary>
        public void CheckError(int result)        
        {
            J2534Error jErrorCode = (J2534Error)result;
            if (jErrorCode != J2534Error.STATUS_NOERROR)            
            {
                // With no library loaded, a nonzero code is not thrown, because ptGetLastError
                // would be unbound.
                if (this.library != null)                
                {
                    string message = "Unspecified error";
                    if (this.apiErrorDescriptions.ContainsKey(jErrorCode))                    
                    {
                        message = this.apiErrorDescriptions[jErrorCode];
                    }
                    // An 80-character buffer is handed to PassThruGetLastError for the driver to
                    // write its text into.
                    StringBuilder errorBuffer = new StringBuilder(80);
                    // The driver text is appended only when the call itself reports success and
                    // actually wrote something.
                    if (this.ptGetLastError(errorBuffer) == 0 && errorBuffer.Length > 0)                    
                    {
                        message += Environment.NewLine;
                        message += errorBuffer.ToString();
                    }
                    J2534Exception ptException = new J2534Exception(message, jErrorCode);
                    throw new VehicleInterfaceException(this.DetermineExceptionType(jErrorCode), ptException);
                }
            }
        }
        /// <summary>
        /// Only three codes get a specific category. ERR_DEVICE_NOT_CONNECTED maps to
        /// InterfaceNotConnected, while ERR_TIMEOUT and ERR_BUFFER_EMPTY both map to ReadTimeout.
        /// Every other code maps to Unknown.
        /// </summary>
        private VehicleInterfaceExceptionType DetermineExceptionType(J2534Error errorCode)        
        {
            if (errorCode != J2534Error.ERR_DEVICE_NOT_CONNECTED)            
            {
                if (errorCode == J2534Error.ERR_TIMEOUT)                
                {
                    return VehicleInterfaceExceptionType.ReadTimeout; }
                if (errorCode == J2534Error.ERR_BUFFER_EMPTY)                
                {
                    return VehicleInterfaceExceptionType.ReadTimeout; }            
            }
            else            
            {
                return VehicleInterfaceExceptionType.InterfaceNotConnected; }
            return VehicleInterfaceExceptionType.Unknown;
        }
        /// <summary>
        /// Returns the device id written by PassThruOpen. That id is needed later by Close,
        /// Connect, ReadVersion and the voltage calls.
        /// </summary>
        public uint Open(string deviceName)        
        {
            this.EnsureLibraryLoaded();
            uint deviceID;
            this.CheckError(this.ptOpen(deviceName, out deviceID));
            return deviceID;
        }
        public void Close(uint deviceID)        
        {
            this.EnsureLibraryLoaded();
            this.CheckError(this.ptClose(deviceID));
        }
        /// <summary>
        /// Opens a logical channel on an open device. The returned channel id scopes all later
        /// reads, writes, filters and IOCTLs.
        /// </summary>
        public uint Connect(uint deviceID, J2534ProtocolID protocolID, J2534PassThruConnectFlags flags, uint baudRate)        
        {
            this.EnsureLibraryLoaded();
            uint channelID;
            this.CheckError(this.ptConnect(deviceID, protocolID, flags, baudRate, out channelID));
            return channelID;
        }
        public void Disconnect(uint channelID)        
        {
            this.EnsureLibraryLoaded();
            this.CheckError(this.ptDisconnect(channelID));
        }
        /// <summary>
        /// Builds a ConfigParamList with one entry per requested parameter, each value starting at
        /// 0, and issues GET_CONFIG. It then reads the values back from the same entries. For
        /// example, querying two parameters sends NumOfParams 2 and returns a two-entry dictionary.
        /// </summary>
        public Dictionary<J2534ConfigurationParameter, uint> GetConfigurationParameterValues(uint channelID, List<J2534ConfigurationParameter> parametersToQuery)        
        {
            this.EnsureLibraryLoaded();
            ConfigParamList config = default(ConfigParamList);
            int count = parametersToQuery.Count;
            config.NumOfParams = (uint)count;
            config.ConfigPtr = new ConfigParamEntry[count];
            for (int i = 0; i < count; i++)            
            {
                config.ConfigPtr[i] = default(ConfigParamEntry);
                config.ConfigPtr[i].Config = (uint)parametersToQuery[i];
                config.ConfigPtr[i].Value = 0u;
            }
            this.CheckError(this.ptIoctlConfig(channelID, IoctlId.GET_CONFIG, ref config, IntPtr.Zero));
            Dictionary<J2534ConfigurationParameter, uint> dictionary = new Dictionary<J2534ConfigurationParameter, uint>(count);
            int j = 0;
            while (j < count)            
            {
                J2534ConfigurationParameter key = (J2534ConfigurationParameter)config.ConfigPtr[j].Config;
                // If a parameter is queried twice, both entries map to one key and the later entry
                // wins, so the dictionary can have fewer entries than the list.
                dictionary[key] = config.ConfigPtr[j].Value;
                j++;
            }
            return dictionary;
        }
        /// <summary>
        /// Packs every pair into a ConfigParamList and applies them with one SET_CONFIG call. A
        /// failure of any entry throws for the whole batch.
        /// </summary>
        public void SetConfigurationParameterValues(uint channelID, Dictionary<J2534ConfigurationParameter, uint> parameterValues)        
        {
            this.EnsureLibraryLoaded();
            ConfigParamList config = default(ConfigParamList);
            int count = parameterValues.Count;
            config.NumOfParams = (uint)count;
            config.ConfigPtr = new ConfigParamEntry[count];
            int index = 0;
            // Entries are sent in the dictionary's enumeration order.
            foreach (KeyValuePair<J2534ConfigurationParameter, uint> current in parameterValues)            
            {
                config.ConfigPtr[index] = default(ConfigParamEntry);
                config.ConfigPtr[index].Config = (uint)current.Key;
                config.ConfigPtr[index].Value = current.Value;
                index++;
            }
            this.CheckError(this.ptIoctlConfig(channelID, IoctlId.SET_CONFIG, ref config, IntPtr.Zero));
        }
        /// <summary>
        /// Each version string is read through its own 80-character buffer that the driver fills.
        /// </summary>
        public void ReadVersion(uint deviceID, out string firmwareVersion, out string dllVersion, out string apiVersion)        
        {
            this.EnsureLibraryLoaded();
            StringBuilder ptFirmwareVersion = new StringBuilder(80);
            StringBuilder ptDllVersion = new StringBuilder(80);
            StringBuilder ptApiVersion = new StringBuilder(80);
            this.CheckError(this.ptReadVersion(deviceID, ptFirmwareVersion, ptDllVersion, ptApiVersion));
            firmwareVersion = ptFirmwareVersion.ToString();
            dllVersion = ptDllVersion.ToString();
            apiVersion = ptApiVersion.ToString();
        }
        /// <summary>
        /// Returns the battery reading exactly as the driver reports it through READ_VBATT.
        /// J2534Interface divides it by 1000 to get volts.
        /// </summary>
        public uint ReadBatteryVoltage(uint deviceID)        
        {
            this.EnsureLibraryLoaded();
            uint value;
            this.CheckError(this.ptIoctlVoltage(deviceID, IoctlId.READ_VBATT, IntPtr.Zero, out value));
            return value;
        }
        /// <summary>
        /// Allocates a buffer for desiredMessageCount messages and lets the driver fill it. The
        /// returned array is trimmed to the count the driver reports.
        /// </summary>
        public J2534PassThruMsg[] ReadMessages(uint channelID, uint desiredMessageCount, uint timeout)        
        {
            this.EnsureLibraryLoaded();
            J2534PassThruMsg[] messages = new J2534PassThruMsg[(int)desiredMessageCount];
            // The driver overwrites desiredMessageCount with the number of messages actually read.
            int result = this.ptReadMsgs(channelID, messages, ref desiredMessageCount, timeout);
            try
            {
                CheckError(result);
            }
            catch (VehicleInterfaceException exception)
            {
                // A ReadTimeout (ERR_TIMEOUT or ERR_BUFFER_EMPTY) is tolerated only when at least
                // one message arrived. For example, asking for 10 and getting 3 with ERR_TIMEOUT
                // returns those 3, while getting 0 rethrows.
                if (exception.ExceptionType != VehicleInterfaceExceptionType.ReadTimeout || desiredMessageCount <= 0u)
                {
                    throw;
                }
            }
            // Copies only the filled entries, so the result length equals the driver's count.
            J2534PassThruMsg[] received = new J2534PassThruMsg[(int)desiredMessageCount];
            Array.Copy(messages, received, desiredMessageCount);
            return received;
        }
        /// <summary>
        /// Asks for exactly one message. A success status with zero messages becomes a
        /// J2534Exception with ERR_FAILED, and a timeout with zero messages propagates from
        /// ReadMessages.
        /// </summary>
        public J2534PassThruMsg ReadSingleMessage(uint channelID, uint timeout)        
        {
            J2534PassThruMsg[] messages = this.ReadMessages(channelID, 1u, timeout);
            if (messages.Length == 1)            
            {
                return messages[0]; }
            throw new J2534Exception("API returned an unexpected number of messages.", J2534Error.ERR_FAILED);
        }
        /// <summary>
        /// Passes all three messages by reference, for filter types that need a flow-control
        /// message. Returns the filter id that StopMessageFilter expects.
        /// </summary>
        public uint StartMessageFilter(uint channelID, J2534FilterType filterType, J2534PassThruMsg maskMessage, J2534PassThruMsg patternMessage, J2534PassThruMsg flowControlMessage)        
        {
            this.EnsureLibraryLoaded();
            uint filterID;
            this.CheckError(this.ptStartMessageFilter(channelID, filterType, ref maskMessage, ref patternMessage, ref flowControlMessage, out filterID));
            return filterID;
        }
        /// <summary>
        /// Same driver call as the overload above, but the flow-control argument is a null pointer,
        /// which suits pass and block filters.
        /// </summary>
        public uint StartMessageFilter(uint channelID, J2534FilterType filterType, J2534PassThruMsg maskMessage, J2534PassThruMsg patternMessage)        
        {
            this.EnsureLibraryLoaded();
            uint filterID;
            this.CheckError(this.ptStartPassFilter(channelID, filterType, ref maskMessage, ref patternMessage, IntPtr.Zero, out filterID));
            return filterID;
        }
        public void StopMessageFilter(uint channelID, uint filterID)        
        {
            this.EnsureLibraryLoaded();
            this.CheckError(this.ptStopMessageFilter(channelID, filterID));
        }
        /// <summary>
        /// The clear IOCTLs below take no input or output, so both pointers are passed as zero.
        /// </summary>
        public void ClearMessageFilters(uint channelID)        
        {
            this.EnsureLibraryLoaded();
            this.CheckError(this.ptIoctl(channelID, IoctlId.CLEAR_MSG_FILTERS, IntPtr.Zero, IntPtr.Zero));
        }
        public void ClearReceiveBuffer(uint channelID)        
        {
            this.EnsureLibraryLoaded();
            this.CheckError(this.ptIoctl(channelID, IoctlId.CLEAR_RX_BUFFER, IntPtr.Zero, IntPtr.Zero));
        }
        /// <summary>
        /// The count starts as the array length. The driver overwrites it with the number it
        /// actually queued, which can be smaller when the call times out.
        /// </summary>
        public uint WriteMessages(uint channelID, J2534PassThruMsg[] messages, uint timeout)        
        {
            this.EnsureLibraryLoaded();
            uint count = (uint)messages.Length;
            this.CheckError(this.ptWriteMsgs(channelID, messages, ref count, timeout));
            return count;
        }
        /// <summary>
        /// Registers a message the driver resends every timeInterval. The returned id is what
        /// StopPeriodicMessage takes.
        /// </summary>
        public uint StartPeriodicMessage(uint channelID, J2534PassThruMsg message, uint timeInterval)        
        {
            this.EnsureLibraryLoaded();
            uint periodicMessageID;
            this.CheckError(this.ptStartPeriodicMessage(channelID, ref message, out periodicMessageID, timeInterval));
            return periodicMessageID;
        }
        public void StopPeriodicMessage(uint channelID, uint periodicMessageID)        
        {
            this.EnsureLibraryLoaded();
            this.CheckError(this.ptStopPeriodicMessage(channelID, periodicMessageID));
        }
        public void ClearPeriodicMessages(uint channelID)        
        {
            this.EnsureLibraryLoaded();
            this.CheckError(this.ptIoctl(channelID, IoctlId.CLEAR_PERIODIC_MSGS, IntPtr.Zero, IntPtr.Zero));
        }
        public void ClearTransmitBuffer(uint channelID)        
        {
            this.EnsureLibraryLoaded();
            this.CheckError(this.ptIoctl(channelID, IoctlId.CLEAR_TX_BUFFER, IntPtr.Zero, IntPtr.Zero));
        }
        /// <summary>
        /// Passes pin number and voltage straight to the driver, which rejects an invalid pin with
        /// ERR_PIN_INVALID.
        /// </summary>
        public void SetProgrammingVoltage(uint deviceID, uint pinNumber, uint voltage)        
        {
            this.EnsureLibraryLoaded();
            this.CheckError(this.ptSetProgrammingVoltage(deviceID, pinNumber, voltage));
        }
        /// <summary>
        /// Uses the same voltage IOCTL delegate as ReadBatteryVoltage, with READ_PROG_VOLTAGE
        /// instead.
        /// </summary>
        public uint ReadProgrammingVoltage(uint deviceID)        
        {
            this.EnsureLibraryLoaded();
            uint value;
            this.CheckError(this.ptIoctlVoltage(deviceID, IoctlId.READ_PROG_VOLTAGE, IntPtr.Zero, out value));
            return value;
        }
        /// <summary>
        /// Only unloads the DLL. Open devices and channels are not closed here, so callers such as
        /// J2534Interface close them first.
        /// </summary>
        public void Dispose()        
        {
            this.Detach();
        }

        /// <summary>
        /// The delegates below mirror the driver exports' parameter lists. Every export returns an
        /// int status code that goes to CheckError.
        /// </summary>
        private delegate int CloseDeviceDelegate(uint deviceID);

        private delegate int ConnectDelegate(uint deviceID, J2534ProtocolID protocolID, J2534PassThruConnectFlags flags, uint baudRate, out uint channelID);

        private delegate int DisconnectDelegate(uint channelID);

        private delegate int ChannelIoctlDelegate(uint channelID, IoctlId ioctlID, IntPtr input, IntPtr output);

        private delegate int ErrorTextDelegate(StringBuilder errorDescription);

        private delegate int ConfigParametersDelegate(uint channelID, IoctlId ioctlID, ref ConfigParamList input, IntPtr output);

        private delegate int ReadVoltageDelegate(uint deviceID, IoctlId ioctlID, IntPtr input, out uint voltage);

        private delegate int OpenDeviceDelegate(string name, out uint deviceID);

        /// <summary>
        /// The [Out] attribute marshals the array contents back from the driver after the call.
        /// </summary>
        private delegate int ReadMessagesDelegate(uint channelID, [Out] J2534PassThruMsg[] messages, ref uint numMessages, uint timeout);

        private delegate int ReadVersionDelegate(uint deviceID, StringBuilder firmwareVersion, StringBuilder dllVersion, StringBuilder apiVersion);

        private delegate int StartFilterDelegate(uint channelID, J2534FilterType filterType, ref J2534PassThruMsg maskMessage, ref J2534PassThruMsg patternMessage, ref J2534PassThruMsg flowControlMessage, out uint filterID);

        private delegate int SetVoltageDelegate(uint deviceID, uint pinNumber, uint voltage);

        private delegate int StartPassFilterDelegate(uint channelID, J2534FilterType filterType, ref J2534PassThruMsg maskMessage, ref J2534PassThruMsg patternMessage, IntPtr flowControlMessage, out uint filterID);

        private delegate int StartPeriodicDelegate(uint channelID, ref J2534PassThruMsg message, out uint periodicMessageID, uint timeInterval);

        private delegate int StopFilterDelegate(uint channelID, uint filterID);

        private delegate int StopPeriodicDelegate(uint channelID, uint periodicMessageID);

        /// <summary>
        /// The [In] attribute copies the messages to the driver only, with no copy back.
        /// </summary>
        private delegate int WriteMessagesDelegate(uint channelID, [In] J2534PassThruMsg[] messages, ref uint numMessages, uint timeout);
    }
}
