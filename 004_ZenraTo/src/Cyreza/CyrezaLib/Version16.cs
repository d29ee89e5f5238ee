/*
 * Orders two-byte major.minor versions by packing each pair into one number and comparing the
 * numbers.
 */
using System;

namespace Cyreza.CyrezaLib
{
    /// <summary>
    /// A major.minor version sent as two bytes, major first.
    /// </summary>
    public struct Version16 : IComparable<Version16>
    {
        public byte Major { get; private set; }
        public byte Minor { get; private set; }

        public Version16(byte major, byte minor) : this()
        {
            Major = major;
            Minor = minor;
        }

        public int CompareTo(Version16 other)
        {
            // Major goes into the high byte, so 1.10 packs to 266 and 2.0 to 512, which makes 2.0
            // the greater. A byte-sized minor can never reach into the major.
            return ((Major << 8) | Minor).CompareTo((other.Major << 8) | other.Minor);
        }

        public static bool operator >(Version16 a, Version16 b) { return a.CompareTo(b) > 0; }
        public static bool operator <(Version16 a, Version16 b) { return a.CompareTo(b) < 0; }
        public static bool operator >=(Version16 a, Version16 b) { return a.CompareTo(b) >= 0; }
        public static bool operator <=(Version16 a, Version16 b) { return a.CompareTo(b) <= 0; }

        public override string ToString()
        {
            // Prints both parts in decimal, e.g. "1.10".
            return Major + "." + Minor;
        }
    }
}
