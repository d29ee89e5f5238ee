/*
 * Drives one J2534 device through J2534APIWrapper as a vehicle interface. Initialize opens the
 * device and an ISO 15765 channel at 500000 baud, which PerformRequest, SendData and ReadData then
 * use. StartMonitoring opens a second raw CAN channel whose pass filters feed a background thread
 * that raises MonitoringMessageReceived. Device and channel ids use uint.MaxValue to mean none, so
 * Initialize must run before any request. Outgoing data gets requestIdPrefix prepended, and
 * incoming frames are split into a 4-byte id and a payload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MidaRo.Infrastructure;

namespace MidaRo.VehicleInterfaceWrappers.J2534
{
    public partial class J2534Interface : IDisposable, IVehicleInterface    {

        private J2534APIWrapper api;

        /// <summary>
        /// uint.MaxValue marks "no open device", and the two channel ids use the same marker.
        /// Dispose and Initialize test it before closing.
        /// </summary>
        private uint deviceID = uint.MaxValue;

        private uint logicalChannelID = uint.MaxValue;

        private uint deviceChannelID = uint.MaxValue;

        private bool monitoring;

        private IVehicleInterfaceDescription description;

        private EventHandler<MonitoringEventArgs> monitoringHandler;

        private Thread monitoringThread;

        /// <summary>
        /// Starts empty, so ConvertIntoRequestMessage sends data unchanged until the prefix is
        /// given bytes.
        /// </summary>
        private byte[] requestIdPrefix = new byte[0];
        public J2534Interface(J2534InterfaceDescription interfaceDescription)        
        {
            if (interfaceDescription == null)            
            {
                throw new ArgumentNullException("interfaceDescription"); }
            this.api = new J2534APIWrapper(interfaceDescription);
            this.InitializeDescription(interfaceDescription);
        }
        /// <summary>
        /// Monitoring is stopped first, so its thread can disconnect the CAN channel before the
        /// device closes and the DLL unloads.
        /// </summary>
        public void Dispose()        
        {
            this.StopMonitoring();
            if (this.deviceID != uint.MaxValue)            
            {
                this.api.Close(this.deviceID);
                this.deviceID = uint.MaxValue;
            }
            this.api.Dispose();
        }
        /// <summary>
        /// Reopening closes any previous device, so calling this twice does not leak a device
        /// handle. The version strings read here are discarded.
        /// </summary>
        public void Initialize(uint requestCANID, uint responseCANID)        
        {
            if (this.deviceID != uint.MaxValue)            
            {
                this.api.Close(this.deviceID);
                this.deviceID = uint.MaxValue;
            }
            this.deviceID = this.api.Open(null);
            string firmwareVersion;
            string dllVersion;
            string apiVersion;
            this.api.ReadVersion(this.deviceID, out firmwareVersion, out dllVersion, out apiVersion);
            this.logicalChannelID = this.api.Connect(this.deviceID, J2534ProtocolID.ISO15765, J2534PassThruConnectFlags.None, 500000u);
            this.InitializeCANIDs(requestCANID, responseCANID);
            this.api.ClearReceiveBuffer(this.logicalChannelID);
        }
        /// <summary>
        /// The receive buffer is cleared before sending, so ReadData only sees frames that arrive
        /// after this request.
        /// </summary>
        public VehicleResponse PerformRequest(byte[] data, int readTimeout, int writeTimeout, int? expectedResponseFrames = default(int?), bool busyResponseExpected = false)        
        {
            this.api.ClearReceiveBuffer(this.logicalChannelID);
            this.SendData(data, writeTimeout);
            return this.ReadData(readTimeout);
        }
        public bool IsMonitoring
        {

            get            
            {
                return this.monitoring; 
            }
        }
        public IVehicleInterfaceDescription Description
        {

            get            
            {
                return this.description; 
            }
        }
        private void InitializeDescription(IVehicleInterfaceDescription value)        
        {
            this.description = value;
        }
        public event EventHandler<MonitoringEventArgs> MonitoringMessageReceived
        {

            // The handler is swapped in with a compare-and-swap loop. If another thread changed
            // the handler between read and swap, the loop retries with the new value.
            add            
            {
                EventHandler<MonitoringEventArgs> eventHandler = this.monitoringHandler;
                EventHandler<MonitoringEventArgs> eventHandler2;
                do                
                {
                    eventHandler2 = eventHandler;
                    EventHandler<MonitoringEventArgs> value2 = (EventHandler<MonitoringEventArgs>)Delegate.Combine(eventHandler2, value);
                    eventHandler = Interlocked.CompareExchange<EventHandler<MonitoringEventArgs>>(ref this.monitoringHandler, value2, eventHandler2);
                }                while (eventHandler != eventHandler2);
            }
            remove            
            {
                EventHandler<MonitoringEventArgs> eventHandler = this.monitoringHandler;
                EventHandler<MonitoringEventArgs> eventHandler2;
                do                
                {
                    eventHandler2 = eventHandler;
                    EventHandler<MonitoringEventArgs> value2 = (EventHandler<MonitoringEventArgs>)Delegate.Remove(eventHandler2, value);
                    eventHandler = Interlocked.CompareExchange<EventHandler<MonitoringEventArgs>>(ref this.monitoringHandler, value2, eventHandler2);
                }                while (eventHandler != eventHandler2);
            }
        }
        /// <summary>
        /// Any running monitor is stopped first. A new CAN channel is then connected, and one pass
        /// filter is added per id in filters.
        /// </summary>
        public void StartMonitoring(IEnumerable<uint> filters)        
        {
            this.StopMonitoring();
            this.deviceChannelID = this.api.Connect(this.deviceID, J2534ProtocolID.CAN, J2534PassThruConnectFlags.None, 500000u);
            using (IEnumerator<uint> enumerator = filters.GetEnumerator())            
            {
                while (enumerator.MoveNext())                
                {
                    uint current = enumerator.Current;
                    // The mask covers the first 4 of 12 bytes with 0xFF and zeroes the rest. A
                    // frame therefore passes when its 4 id bytes equal the pattern's, whatever its
                    // payload.
                    J2534PassThruMsg maskMessage = new J2534PassThruMsg(new byte[]
                    {
                           255,
                           255,
                           255,
                           255,
                           0,
                           0,
                           0,
                           0,
                           0,
                           0,
                           0,
                           0
                    }, J2534TxFlags.NONE, J2534ProtocolID.CAN);
                    byte[] bytes = current.ToByteArray();
                    byte[] pattern = Enumerable.Repeat<byte>(0, 12).ToArray<byte>();
                    // The id's 4 bytes fill the id field the mask covers.
                    bytes.CopyTo(pattern, 0);
                    J2534PassThruMsg patternMessage = new J2534PassThruMsg(pattern, J2534TxFlags.NONE, J2534ProtocolID.CAN);
                    this.api.StartMessageFilter(this.deviceChannelID, J2534FilterType.PASS_FILTER, maskMessage, patternMessage);
                }
            }
            // The buffer is cleared after the filters are in place, so the thread starts without
            // any frames queued beforehand.
            this.api.ClearReceiveBuffer(this.deviceChannelID);
            this.monitoring = true;
            this.monitoringThread = new Thread(new ThreadStart(this.MessageMonitoringThreadStart));
            this.monitoringThread.Start();
        }
        /// <summary>
        /// Polls up to 10 messages with a zero timeout while monitoring is true. It raises the
        /// event on this thread once per message.
        /// </summary>
        private void MessageMonitoringThreadStart()        
        {
            while (this.monitoring)            
            {
                J2534PassThruMsg[] messages;
                try
                {
                    messages = this.api.ReadMessages(this.deviceChannelID, 10u, 0u);
                }
                catch (VehicleInterfaceException ex) when (ex.ExceptionType == VehicleInterfaceExceptionType.ReadTimeout)
                {
                    // A poll of an empty buffer is reported as ReadTimeout: no frame yet.
                    continue;
                }
                if (messages.Length != 0)                
                {
                    for (int i = 0; i < messages.Length; i++)                    
                    {
                        VehicleResponse resp = this.ConvertReceivedMessage(messages[i]).ToGenericResponse();
                        if (this.monitoringHandler != null)                        
                        {
                            EventHandler<MonitoringEventArgs> eventHandler = this.monitoringHandler;
                            MonitoringEventArgs monitoringEventArgs = new MonitoringEventArgs();
                            monitoringEventArgs.SetResponse(resp);
                            eventHandler(this, monitoringEventArgs);
                        }
                    }
                }
            }
            // The CAN channel is disconnected by this thread after the loop ends, not by
            // StopMonitoring.
            if (this.deviceChannelID != uint.MaxValue)            
            {
                this.api.Disconnect(this.deviceChannelID);
            }
        }
        /// <summary>
        /// Clearing the flag lets the loop exit. If the thread does not finish within 2 seconds, it
        /// is aborted and given 2 more seconds.
        /// </summary>
        public void StopMonitoring()        
        {
            if (this.monitoring)            
            {
                this.monitoring = false;
                if (!this.monitoringThread.Join(2000))                
                {
                    this.monitoringThread.Abort();
                    this.monitoringThread.Join(2000);
                }
            }
        }
        /// <summary>
        /// Builds one ISO 15765 message as prefix followed by data, with frame padding requested.
        /// </summary>
        private J2534PassThruMsg ConvertIntoRequestMessage(byte[] data)        
        {
            byte[] array = new byte[this.requestIdPrefix.Length + data.Length];
            this.requestIdPrefix.CopyTo(array, 0);
            data.CopyTo(array, this.requestIdPrefix.Length);
            return new J2534PassThruMsg(array, J2534TxFlags.ISO15765_FRAME_PAD, J2534ProtocolID.ISO15765);
        }
        /// <summary>
        /// The first 4 bytes become the id and the rest becomes the payload. For example, a
        /// DataSize of 12 gives an 8-byte payload.
        /// </summary>
        private ReceivedMessage ConvertReceivedMessage(J2534PassThruMsg msg)        
        {
            int count = (int)msg.DataSize - 4;
            byte[] data = msg.Data.SubArray(4, count);
            return new ReceivedMessage(msg.Data.SubArray(0, 4).ToUInt32(), data, msg.Timestamp);
        }
        public void SendData(byte[] data, int writeTimeout)        
        {
            J2534PassThruMsg requestMessage = this.ConvertIntoRequestMessage(data);
            this.api.WriteMessages(this.logicalChannelID, new J2534PassThruMsg[]
            {
                requestMessage
            }, (uint)writeTimeout);
        }
        /// <summary>
        /// Frames with any RxStatus bit set are skipped, and each attempt waits up to readTimeout.
        /// A timeout with no frame throws from ReadSingleMessage.
        /// </summary>
        public VehicleResponse ReadData(int readTimeout)        
        {
            J2534PassThruMsg j2534PassThruMsg;
            do            
            {
                j2534PassThruMsg = this.api.ReadSingleMessage(this.logicalChannelID, (uint)readTimeout);
            }
            while (j2534PassThruMsg.RxStatus != 0u);
            return this.ConvertReceivedMessage(j2534PassThruMsg).ToGenericResponse();
        }
        public float GetBatteryVoltage()        
        {
            // The driver's reading is divided by 1000, so 12600 becomes 12.6 volts.
            return this.api.ReadBatteryVoltage(this.deviceID) / 1000f;
        }
        public void ClearBuffer()        
        {
            this.api.ClearReceiveBuffer(this.logicalChannelID);
        }
        public VehicleInterfaceCapabilities GetCapabilities()        
        {
            // Reports every capability regardless of the device or driver.
            return VehicleInterfaceCapabilities.All;
        }
    }
}
