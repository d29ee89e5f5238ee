using System.IO;

namespace Cyreza.CyrezaLib.ReadWriteExtensions
{
    public static class BinaryReaderExtensions
    {
        /// <summary>
        /// Reads a big-endian 16-bit value, the order of the bootloader's protocol fields.
        /// </summary>
        public static ushort ReadUInt16BigEndian(this BinaryReader reader)
        {
            byte[] b = reader.ReadBytes(2);
            if (b.Length < 2)
            {
                throw new EndOfStreamException();
            }
            return (ushort)((b[0] << 8) | b[1]);
        }

        /// <summary>
        /// Reads a big-endian 32-bit value.
        /// </summary>
        public static uint ReadUInt32BigEndian(this BinaryReader reader)
        {
            return ((uint)reader.ReadUInt16BigEndian() << 16) | reader.ReadUInt16BigEndian();
        }
    }
}
