namespace ZenraTo
{
    /// <summary>
    /// The initialisation date the device reports, kept as it came: a 4-byte big-endian value or
    /// 6 raw bytes.
    /// </summary>
    public class DeviceDateTime
    {
        public byte[] Bytes { get; private set; }

        public DeviceDateTime(int value)
        {
            Bytes = new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        public DeviceDateTime(byte[] data)
        {
            Bytes = (byte[])data.Clone();
        }
    }
}
