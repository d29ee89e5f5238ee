using System.IO;
using System.Text;

namespace ZenraTo.DeviceResetters
{
    /// <summary>
    /// Resets a device by writing a reset command to its running user firmware over the same
    /// line the bootloader is reached through; the device restarts into its bootloader, which then
    /// takes the Connect command. A bootloader that is already running ignores these bytes as
    /// junk before the next packet.
    /// </summary>
    public abstract class StreamResetter : IDeviceResetter
    {
        /// <summary>
        /// The ELM327 command set's full reset, understood by the user firmware of these adapters.
        /// </summary>
        public const string ResetCommand = "ATZ\r";

        protected Stream stream;

        protected StreamResetter(Stream stream)
        {
            this.stream = stream;
        }

        public bool IsHardwareResetter { get { return false; } }

        public virtual void ResetDevice()
        {
            byte[] command = Encoding.ASCII.GetBytes(ResetCommand);
            stream.Write(command, 0, command.Length);
            stream.Flush();
        }
    }

    /// <summary>OBDLink adapters on a USB serial line (IDs 0x11xx and 0x2xxx).</summary>
    public class Cyreza11xxResetter : StreamResetter
    {
        public Cyreza11xxResetter(Stream stream) : base(stream) { }
    }

    /// <summary>OBDLink MX Bluetooth adapters, over the Bluetooth serial port.</summary>
    public class Cyreza11xxBluetoothResetter : StreamResetter
    {
        public Cyreza11xxBluetoothResetter(Stream stream) : base(stream) { }
    }

    /// <summary>The OBDLink MX WiFi adapter, over its TCP port.</summary>
    public class TcpComPortResetter : StreamResetter
    {
        public TcpComPortResetter(Stream stream) : base(stream) { }
    }

    /// <summary>ECU simulators (IDs 0x12xx and 0x13xx).</summary>
    public class EcuSimResetter : StreamResetter
    {
        public EcuSimResetter(Stream stream) : base(stream) { }
    }

    /// <summary>The utility IC (ID 0x9001).</summary>
    public class UtilityIcResetter : StreamResetter
    {
        public UtilityIcResetter(Stream stream) : base(stream) { }
    }
}
