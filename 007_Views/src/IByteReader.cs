/*
 * Disposable contract for reading a byte at a position and updating one by reference.
 */
using System;

internal interface IByteReader : IDisposable
{
    void TryReadByte(int position, out byte value);

    void UpdateByte(int position, ref byte value);
}
