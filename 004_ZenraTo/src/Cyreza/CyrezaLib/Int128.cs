using System;

namespace Cyreza.CyrezaLib
{
    /// <summary>
    /// A 128-bit value kept as its 16 bytes, e.g. a feature key for EnableFeature.
    /// </summary>
    public class Int128
    {
        public const int Size = 16;

        private readonly byte[] _bytes;

        public Int128(byte[] bytes)
        {
            if (bytes != null)
            {
                _bytes = (byte[])bytes.Clone();
            }
        }

        /// <summary>
        /// Only a value of exactly 16 bytes is valid.
        /// </summary>
        public bool IsValid
        {
            get { return _bytes != null && _bytes.Length == Size; }
        }

        public byte[] GetBytes()
        {
            if (!IsValid)
            {
                throw new InvalidOperationException("Value is not valid.");
            }
            return (byte[])_bytes.Clone();
        }
    }
}
