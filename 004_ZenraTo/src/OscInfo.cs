namespace ZenraTo
{
    /// <summary>
    /// The oscillator information the device reports, kept as its 20 raw bytes.
    /// </summary>
    public class OscInfo
    {
        public byte[] Bytes { get; private set; }

        public OscInfo(byte[] data)
        {
            Bytes = (byte[])data.Clone();
        }
    }
}
