// Stand-in for the Bluetooth library 32feet.NET (InTheHand.Net), which is not served. It holds only
// the members the program calls. There is no radio unless the environment variable
// INTHEHAND_BLUETOOTH_DEVICES names devices: entries "address|name|host:port" separated by ';',
// e.g. "001122334455|OBDII|127.0.0.1:35000" (address: 12 hex digits). Such a device is in range and
// its serial-port (RFCOMM) service is reached over TCP at host:port, where a stand-in adapter
// listens. Without the variable, BluetoothRadio.PrimaryRadio is null and BluetoothClient throws
// PlatformNotSupportedException, as 32feet does on a machine without a Bluetooth stack.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;

namespace InTheHand.Net
{
    public sealed class BluetoothAddress
    {
        private readonly long address;

        public BluetoothAddress(long address)
        {
            this.address = address & 0xFFFFFFFFFFFFL;
        }

        internal static BluetoothAddress Parse(string text)
        {
            return new BluetoothAddress(long.Parse(text.Replace(":", ""), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
        }

        public long ToInt64()
        {
            return address;
        }

        public override bool Equals(object obj)
        {
            var other = obj as BluetoothAddress;
            return other != null && other.address == address;
        }

        public override int GetHashCode()
        {
            return address.GetHashCode();
        }

        public static bool operator ==(BluetoothAddress x, BluetoothAddress y)
        {
            return ReferenceEquals(x, null) ? ReferenceEquals(y, null) : x.Equals(y);
        }

        public static bool operator !=(BluetoothAddress x, BluetoothAddress y)
        {
            return !(x == y);
        }

        public override string ToString()
        {
            return address.ToString("X12", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// The devices the environment names (see the top of this file).
    /// </summary>
    internal static class StandInDevices
    {
        public const string Variable = "INTHEHAND_BLUETOOTH_DEVICES";

        public sealed class Device
        {
            public BluetoothAddress Address;
            public string Name;
            public string Host;
            public int Port;
        }

        public static List<Device> Read()
        {
            var devices = new List<Device>();
            string value = Environment.GetEnvironmentVariable(Variable);
            if (string.IsNullOrEmpty(value))
                return devices;
            foreach (string entry in value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Split('|');
                string[] endPoint = parts.Length > 2 ? parts[2].Split(':') : new string[0];
                devices.Add(new Device
                {
                    Address = BluetoothAddress.Parse(parts[0].Trim()),
                    Name = parts.Length > 1 ? parts[1] : parts[0],
                    Host = endPoint.Length == 2 ? endPoint[0] : null,
                    Port = endPoint.Length == 2 ? int.Parse(endPoint[1], CultureInfo.InvariantCulture) : 0,
                });
            }
            return devices;
        }

        public static Device Find(BluetoothAddress address)
        {
            return Read().FirstOrDefault(device => device.Address == address);
        }
    }
}

namespace InTheHand.Net.Bluetooth
{
    public sealed class BluetoothRadio
    {
        private BluetoothRadio()
        {
        }

        /// <summary>
        /// Null when no device is named, i.e. there is no radio.
        /// </summary>
        public static BluetoothRadio PrimaryRadio
        {
            get { return StandInDevices.Read().Count > 0 ? new BluetoothRadio() : null; }
        }
    }

    public static class BluetoothService
    {
        public static readonly Guid SerialPort = new Guid("00001101-0000-1000-8000-00805F9B34FB");
    }
}

namespace InTheHand.Net.Sockets
{
    public sealed class BluetoothDeviceInfo
    {
        public BluetoothDeviceInfo(BluetoothAddress address)
        {
            DeviceAddress = address;
            var device = StandInDevices.Find(address);
            DeviceName = device != null ? device.Name : address.ToString();
        }

        public BluetoothAddress DeviceAddress { get; private set; }

        public string DeviceName { get; private set; }
    }

    public sealed class BluetoothClient : IDisposable
    {
        private TcpClient connection;

        public BluetoothClient()
        {
            if (BluetoothRadio.PrimaryRadio == null)
                throw new PlatformNotSupportedException("No supported Bluetooth protocol stack found.");
        }

        public BluetoothDeviceInfo[] DiscoverDevices(int maxDevices, bool authenticated, bool remembered, bool unknown, bool discoverableOnly)
        {
            return StandInDevices.Read().Take(maxDevices).Select(device => new BluetoothDeviceInfo(device.Address)).ToArray();
        }

        /// <summary>
        /// Connects to the device's service; throws SocketException when the device is not in
        /// range or nothing answers.
        /// </summary>
        public void Connect(BluetoothAddress address, Guid service)
        {
            var device = StandInDevices.Find(address);
            if (device == null || device.Host == null)
                throw new SocketException((int)SocketError.HostNotFound);
            connection = new TcpClient();
            connection.Connect(device.Host, device.Port);
        }

        public NetworkStream GetStream()
        {
            if (connection == null)
                throw new InvalidOperationException("Not connected.");
            return connection.GetStream();
        }

        public void Dispose()
        {
            if (connection != null)
                connection.Close();
            connection = null;
        }
    }
}
