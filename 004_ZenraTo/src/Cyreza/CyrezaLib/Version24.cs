namespace Cyreza.CyrezaLib
{
    /// <summary>
    /// A three-part version sent as three bytes, most significant first. The parameterless form
    /// is the empty version 0.0.0.
    /// </summary>
    public class Version24
    {
        public byte Major { get; private set; }
        public byte Minor { get; private set; }
        public byte Build { get; private set; }

        public Version24()
        {
        }

        public Version24(byte major, byte minor, byte build)
        {
            Major = major;
            Minor = minor;
            Build = build;
        }
    }
}
