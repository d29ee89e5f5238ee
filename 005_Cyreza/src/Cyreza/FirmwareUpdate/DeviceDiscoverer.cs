/*
 * Opens a byte stream to a firmware-update device over a serial port or TCP, and pairs it with a
 * resetter chosen by device ID. For TCP, GetTcpDeviceAddress waits for a UDP announcement to learn
 * the device's endpoint, and SetupTcpStream connects to it. That stream is wrapped so socket
 * timeouts and resets call RecoverTcpClient, which reconnects to the remembered address.
 * CurrentClient and CurrentAddress are the state shared between connecting and recovery. For
 * serial, the port's stream is wrapped in a VariableSpeedStream before the resetter is built on
 * it.
 */
using ZenraTo;
using ZenraTo.DeviceResetters;
using System;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;

namespace Cyreza.FirmwareUpdate
{
    public enum DeviceCommunicationMethod
    {
        SerialPort,
        TCP,
        /// <summary>
        /// GetCommunicationMethod never returns this value; Bluetooth IDs map to SerialPort.
        /// </summary>
        Bluetooth,
    };

    public class DeviceDiscoverer
    {
        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        public SerialPort SerialPort { get; private set; }
        public ZenraTo.IO.VariableSpeedStream VariableStream { get; private set; }
        /// <summary>
        /// Replaced by RecoverTcpClient on each reconnect, so it holds the live connection rather
        /// than the first one.
        /// </summary>
        public TcpClient CurrentClient { get; set; }
        /// <summary>
        /// Set only after a successful Connect; recovery needs it non-null before it can reconnect.
        /// </summary>
        public IPEndPoint CurrentAddress { get; set; }

        /// <summary>
        /// Where the TCP device is looked for when no announcement arrives in time.
        /// </summary>
        public IPEndPoint FallbackAddress { get; set; } = new IPEndPoint(IPAddress.Parse("192.168.0.10"), 35000);

        /// <summary>
        /// Unlike GetSerialPortDevice, this also hands the underlying SerialPort to the
        /// VariableSpeedStream, and builds the resetter on the wrapped stream.
        /// </summary>
        public Device GetDevice(string serialPortName, int baudRate, ushort deviceID)
        {
            var stream = SetupSerialPort(serialPortName, baudRate, deviceID);
            this.VariableStream = new ZenraTo.IO.VariableSpeedStream(stream, baudRate);
            this.VariableStream.SerialPort = SerialPort;

            var resetter = GetDeviceResetter(deviceID, this.VariableStream);
            return new Device(this.VariableStream, resetter);
        }

        private Stream SetupCommunicationMethod()
        {
            return null;
        }

        private Stream SetupSerialPort(string serialPortName, int baudRate, ushort deviceID)
        {
            var initializer = new ZenraTo.IO.SerialPortInitializer(serialPortName, baudRate, deviceID);
            this.SerialPort = initializer.SerialPort;
            return initializer.Stream;
        }

        private Stream SetupTcpStream()
        {
            Stream stream = null;
            var attempts = 1;
            // With attempts at 1 the loop runs once; raising it adds retries, and each pass
            // listens again for the device's announcement.
            for (int i = 0; i < attempts; i++)
            {
                System.Net.Sockets.TcpClient client = null;
                try
                {
                    var address = GetTcpDeviceAddress();
                    client = new System.Net.Sockets.TcpClient();
                    client.Client.Blocking = true;
                    client.NoDelay = true;
                    client.Client.NoDelay = true;
                    // Stored before Connect so that, on failure, the catch can close it and clear
                    // the property.
                    CurrentClient = client;
                    client.Connect(address);
                    CurrentAddress = address;

                    // Timeouts are applied after connecting; a receive that stalls for 5 seconds
                    // raises the error that RecoverTcpClient handles.
                    client.Client.ReceiveTimeout = 5000;
                    client.SendTimeout = 1000;
                    // Read and write errors on the network stream are passed to RecoverTcpClient,
                    // which can swap the wrapper's BaseStream.
                    stream = new TimeoutRecoveryStream(client.GetStream(), RecoverTcpClient);
                    break;
                }
                catch (System.Net.Sockets.SocketException e)
                {
                    _logger.Trace(e, e.Message);
                    // The failed client is closed and not kept as the current one.
                    client?.Close();
                    CurrentClient = null;
                    continue;
                }
            }

            // Reached with null only when every attempt threw a SocketException; other exception
            // types leave the method directly.
            if (stream == null)
            {
                throw new ZenraTo.OperationErrorException("Unable to establish a connection.");
            }

            return stream;
        }

        /// <summary>
        /// Acts only on an IOException from a NetworkStream that wraps a SocketException with
        /// TimedOut, ConnectionReset or ConnectionAborted, and only when a client and address were
        /// recorded; every other case returns false.
        /// </summary>
        private bool RecoverTcpClient(TimeoutRecoveryStream caller, Exception e)
        {

            if (caller.BaseStream is System.Net.Sockets.NetworkStream
                && e is System.IO.IOException
                && e.InnerException is System.Net.Sockets.SocketException)
            {
                var sEx = (System.Net.Sockets.SocketException)e.InnerException;

                if (sEx.SocketErrorCode == System.Net.Sockets.SocketError.TimedOut
                    || sEx.SocketErrorCode == System.Net.Sockets.SocketError.ConnectionReset
                    || sEx.SocketErrorCode == System.Net.Sockets.SocketError.ConnectionAborted)
                {
                    if (this.CurrentClient != null && this.CurrentAddress != null)
                    {
                        this.CurrentClient.Client.Close();
                        this.CurrentClient.Close();
                        // Pauses for one second before reconnecting to the same endpoint; a
                        // Connect failure here propagates as a SocketException.
                        System.Threading.Thread.Sleep(1000);

                        this.CurrentClient = new System.Net.Sockets.TcpClient();
                        this.CurrentClient.Connect(this.CurrentAddress);
                        // The new connection gets a 4-second receive timeout, shorter than the 5
                        // seconds set on the first one.
                        this.CurrentClient.Client.ReceiveTimeout = 4000;
                        caller.BaseStream = this.CurrentClient.GetStream();

                      
                        _logger.Debug("Reestablished connection");
                        // After the new socket is swapped in, the timeout is still reported,
                        // wrapping the original error, so the current operation fails while later
                        // ones use the fresh connection.
                        throw new System.TimeoutException("Socket Timeout.", e);
                    }
                }

            }

            return false;
        }

        public Device DiscoverDevice(ushort deviceID)
        {
            
            // Only the WiFi ID is discovered here; every other ID yields null.
            if (deviceID == DeviceID.OBDLink_MX_WiFi)
            {
                return GetTcpDevice(deviceID);
            }

            return null;
        }

        public Device GetTcpDevice(ushort deviceID)
        {
            var stream = SetupTcpStream();
            var resetter = GetDeviceResetter(deviceID, stream);
            return new Device(stream, resetter);
        }

        /// <summary>
        /// Returns the raw serial stream, not the VariableSpeedStream it stores in VariableStream.
        /// </summary>
        public Stream SetupSerialPortStream(string serialPortName, int baudRate, ushort deviceID)
        {
            var stream = SetupSerialPort(serialPortName, baudRate, deviceID);
            this.VariableStream = new ZenraTo.IO.VariableSpeedStream(stream, baudRate);
            return stream;
        }

        public Device GetSerialPortDevice(string serialPortName, int baudRate, ushort deviceID)
        {
            var stream = SetupSerialPort(serialPortName, baudRate, deviceID);
            this.VariableStream = new ZenraTo.IO.VariableSpeedStream(stream, baudRate);

            var resetter = GetDeviceResetter(deviceID, this.VariableStream);
            return new Device(this.VariableStream, resetter);
        }
               
        /// <summary>
        /// Range checks come first: an OBDLink-family ID gets the Bluetooth, TCP or default 11xx
        /// resetter, and an EcuSim-range ID gets EcuSimResetter. An ID in no known group gets null,
        /// which Device accepts.
        /// </summary>
        public static IDeviceResetter GetDeviceResetter(ushort deviceID, Stream stream)
        {
            if ((deviceID >= DeviceID.OBDLinkFamilyMin && deviceID <= DeviceID.OBDLinkFamilyMax)
                || (deviceID >= DeviceID.OBDLink2FamilyMin && deviceID <= DeviceID.OBDLink2FamilyMax))
            {
                if (deviceID == DeviceID.OBDLink_MX_BT || deviceID == DeviceID.OBDLink_MX_BT1)
                {
                    return new Cyreza11xxBluetoothResetter(stream);
                }
                else if (deviceID == DeviceID.OBDLink_MX_WiFi)
                {
                    return new TcpComPortResetter(stream);
                }
                return new Cyreza11xxResetter(stream);
            }
            else if (deviceID >= DeviceID.EcuSimFamilyMin && deviceID <= DeviceID.EcuSimFamilyMax)
            {
                return new EcuSimResetter(stream);
            }
            else if (deviceID == DeviceID.STM_GPIO_1)
            {
                return new UtilityIcResetter(stream);
            }

            return null;
        }

        public static DeviceCommunicationMethod GetCommunicationMethod(ushort deviceID)
        {
            // Only the WiFi ID maps to TCP; the other listed cases fall through to default along
            // with every unlisted ID.
            switch (deviceID)
            {
                case DeviceID.OBDLink_MX_WiFi:
                    return DeviceCommunicationMethod.TCP;
                case DeviceID.OBDLink_MX_BT:
                case DeviceID.OBDLink_MX_BT1:
                case 0x1153:
                case DeviceID.OBDLink_LX_BT:
                default:
                    return DeviceCommunicationMethod.SerialPort;
            }
        }

        //Fun Special byte stuff to parse out the port value.
        public IPEndPoint GetTcpDeviceAddress()
        {
            //Create a UDP listener
            var listener = new UdpClient(new IPEndPoint(IPAddress.Any, 55011));
            listener.EnableBroadcast = true;
            // Receive gives up after 8 seconds with a SocketException, which the catch turns into
            // FallbackAddress.
            listener.Client.ReceiveTimeout = 8000;

            var ip = FallbackAddress;
            try
            {
                // Receive overwrites ip with the sender's endpoint, whose address ParsePort keeps.
                var packet = listener.Receive(ref ip);
                _logger.Trace("UDP recived: {0}", BitConverter.ToString(packet));
                listener.Close();

                // Packets shorter than 10 bytes lack the two port bytes read at offsets 8 and 9.
                if (packet == null || packet.Length < 10)
                {
                    return FallbackAddress;
                }

                return ParsePort(packet, ip);
            }
            catch (SocketException)
            {
                listener.Close();
                return FallbackAddress;
            }
        }

        /// <summary>
        /// Reads bytes 8 and 9 as a big-endian port, reversing them on little-endian hosts before
        /// BitConverter; for example, 0x88 then 0xB8 gives 0x88B8, which is port 35000.
        /// </summary>
        private IPEndPoint ParsePort(byte[] packet, IPEndPoint hostIP)
        {
            var port = new byte[] { packet[8], packet[9] };

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(port);
            }

            var retPort = BitConverter.ToUInt16(port, 0);
            return new IPEndPoint(hostIP.Address, retPort);
        }
    }
}
