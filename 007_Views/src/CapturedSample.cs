/*
 * Holds a byte array with an offset, length and timestamp as mutable fields.
 */
using System;

internal sealed class CapturedSample
{
    public byte[] Data;
    public int Offset;
    public int Length;
    public DateTime Timestamp;
}
