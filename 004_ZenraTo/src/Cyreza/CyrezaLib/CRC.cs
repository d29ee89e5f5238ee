/*
 * Computes a 16-bit checksum of a byte array bit by bit, most significant first; an empty array
 * yields 0xFFFF.
 */
namespace Cyreza.CyrezaLib
{
    public static class CRC
    {
        /// <summary>
        /// CRC-16/CCITT: polynomial 0x1021, initial value 0xFFFF, no reflection, no final XOR.
        /// </summary>
        public static class CCITT
        {
            public static ushort GetCRC(byte[] data)
            {
                ushort crc = 0xFFFF;
                foreach (byte b in data)
                {
                    crc ^= (ushort)(b << 8);
                    for (int i = 0; i < 8; i++)
                    {
                        // When the top bit shifts out, the polynomial is XORed in; the cast drops
                        // bit 16.
                        crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                    }
                }
                return crc;
            }
        }
    }
}
