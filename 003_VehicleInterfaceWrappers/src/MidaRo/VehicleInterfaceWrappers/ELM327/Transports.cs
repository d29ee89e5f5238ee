using System;
using System.IO;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;

namespace MidaRo.VehicleInterfaceWrappers.ELM327
{
    /// <summary>
    /// An FTDI USB adapter through the COM port its driver assigns (KeepAliveSource), at the
    /// description's last baud rate (38400, the ELM327 default, when none is stored).
    /// </summary>
    internal sealed class FTDISerialTransport : Transport
    {
        private readonly FTDIBasedInterfaceDescription description;
        private KeepAliveSource stream;

        public FTDISerialTransport(FTDIBasedInterfaceDescription description)
        {
            this.description = description;
        }

        public void Open()
        {
            // Open may be called again, so any earlier stream is closed first and a reopen does
            // not leave the old handle open.
            Dispose();
            // Zero means no rate has been stored yet.
            int baudRate = description.LastBaudRate != 0 ? description.LastBaudRate : 38400;
            // Timeouts are in milliseconds: reads wait up to 15.5 s, writes 200 ms.
            stream = new KeepAliveSource { ReadTimeout = 15500, WriteTimeout = 200 };
            try
            {
                stream.SetBaudRate(baudRate);
                stream.Open(description.SerialNumber);
            }
            catch (Exception exception) when (exception is FTDIException || exception is IOException)
            {
                // Driver and I/O failures both become InterfaceNotConnected; any other exception
                // propagates unchanged.
                throw new VehicleInterfaceException(VehicleInterfaceExceptionType.InterfaceNotConnected, exception);
            }
            // Stored only after a successful open, so a rate that failed is never remembered.
            description.LastBaudRate = baudRate;
        }

        public Stream GetStream()
        {
            // A closed or never-opened stream is reported as an IOException rather than handed
            // out.
            if (stream == null || !stream.IsOpen())
                throw new IOException("The adapter is not open.");
            return stream;
        }

        public bool IsReliable()
        {
            return true;
        }

        public void Dispose()
        {
            if (stream != null)
                stream.Dispose();
            stream = null;
        }
    }

    /// <summary>
    /// A Bluetooth adapter through its serial-port (RFCOMM) service. A wireless line can drop, so
    /// it is not reliable.
    /// </summary>
    internal sealed class BluetoothTransport : Transport
    {
        private readonly BluetoothELM327InterfaceDescription description;
        private BluetoothClient client;

        public BluetoothTransport(BluetoothELM327InterfaceDescription description)
        {
            this.description = description;
        }

        public void Open()
        {
            // Drops any earlier connection before connecting again.
            Dispose();
            try
            {
                client = new BluetoothClient();
                client.Connect(description.DeviceInfo.DeviceAddress, BluetoothService.SerialPort);
            }
            catch (Exception exception) when (exception is PlatformNotSupportedException || exception is System.Net.Sockets.SocketException)
            {
                // A missing Bluetooth stack and a failed socket connect both map to
                // InterfaceNotConnected.
                throw new VehicleInterfaceException(VehicleInterfaceExceptionType.InterfaceNotConnected, exception);
            }
        }

        public Stream GetStream()
        {
            // Only a null client is checked here.
            if (client == null)
                throw new IOException("The adapter is not connected.");
            return client.GetStream();
        }

        public bool IsReliable()
        {
            return false;
        }

        public void Dispose()
        {
            if (client != null)
                client.Dispose();
            client = null;
        }
    }
}
