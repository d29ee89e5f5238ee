using System;
using System.IO;

/// <summary>
/// All internal fields are absolute indices into buffer. The public Length, Position and
/// GetCapacity subtract origin. For example, offset 4 and count 10 give origin 4 and length 14, so
/// Length returns 10.
/// </summary>
internal sealed class ResizableMemoryStream : Stream
{
    #region Fields
    /// <summary>
    /// Holds the upcoming data.
    /// </summary>
    private byte[] buffer;

    /// <summary>
    /// Holds the starting position in the array.
    /// </summary>
    private int origin;

    /// <summary>
    /// Holds the current position in the array.
    /// </summary>
    private int position;

    /// <summary>
    /// Holds the current length of the array
    /// </summary>
    private int length;

    /// <summary>
    /// Holds the capacity of the array.
    /// </summary>
    private int capacity;

    /// <summary>
    /// Indicates if the stream is expandable.
    /// </summary>
    private bool expandable;

    /// <summary>
    /// Indicates if the stream is writeable.
    /// </summary>
    private bool writeable;

    /// <summary>
    /// Indicates if the stream is open.
    /// </summary>
    private bool open;

    /// <summary>
    /// Indicates if the stream has been disposed.
    /// </summary>
    private bool disposed;
    #endregion Fields

    #region Constructors
    /// <summary>
    /// Initializes a resizable, writeable memory stream with the given capacity.
    /// </summary>
    public ResizableMemoryStream(int capacity)
    {
        if (capacity < 0) throw new ArgumentOutOfRangeException();

        // Growable stream starting at length 0. Only this constructor sets expandable, so the
        // other constructors never reallocate.
        this.buffer = new byte[capacity];
        this.capacity = capacity;
        this.expandable = true;
        this.writeable = true;
        this.origin = 0;
        this.open = true;
    }

    /// <summary>
    /// Initializes a non-resizable stream over the given array.
    /// </summary>
    /// <param name="buffer">
    /// The array holding the data.
    /// </param>
    /// <param name="writeable">
    /// Indicates whether the stream supports writing.
    /// </param>
    public ResizableMemoryStream(byte[] buffer, bool writeable)
    {
        if (buffer == null) throw new ArgumentNullException();

        this.buffer = buffer;
        this.capacity = this.length = buffer.Length;
        this.writeable = writeable;
        this.origin = 0;
        this.open = true;
    }

    /// <summary>
    /// Initializes a non-resizable stream over a subset of the given array.
    /// </summary>
    /// <param name="buffer">
    /// The array holding the data.
    /// </param>
    /// <param name="offset">
    /// The index of the first byte to get from the array.
    /// </param>
    /// <param name="count">
    /// The length of the subset.
    /// </param>
    /// <param name="writeable">
    /// Indicates whether the stream supports writing.
    /// </param>
    public ResizableMemoryStream(byte[] buffer, int offset, int count, bool writeable)
    {
        if (buffer == null) throw new ArgumentNullException();
        if (offset < 0) throw new ArgumentOutOfRangeException();
        if (count < 0) throw new ArgumentOutOfRangeException();
        if ((buffer.Length - offset) < count) throw new ArgumentException();
        this.buffer = buffer;
        this.origin = offset;
        this.position = offset;
        // Capacity is fixed at the end of the given slice. Writing past it reaches SetCapacity,
        // which throws because the stream is not expandable.
        this.capacity = this.length = offset + count;
        this.writeable = writeable;
        this.expandable = false;
        this.open = true;
    }
    #endregion Constructors

    #region Overrides
    /// <summary>
    /// Indicates the ability to read of the stream.
    /// </summary>
    public override bool CanRead
    {
        get
        {
            return this.open;
        }
    }

    /// <summary>
    /// Indicates the ability to search in the stream.
    /// </summary>
    public override bool CanSeek
    {
        get
        {
            return this.open;
        }
    }

    /// <summary>
    /// Indicates the ability to write in the stream.
    /// </summary>
    public override bool CanWrite
    {
        get
        {
            return this.writeable;
        }
    }

    /// <summary>
    /// Gets the length of the stream in bytes.
    /// </summary>
    public override long Length
    {
        get
        {
            if (!this.open) throw new Exception();

            return this.length - this.origin;
        }
    }

    /// <summary>
    /// Gets or sets the read/write position relative to the start of the stream.
    /// </summary>
    public override long Position
    {
        get
        {
            if (!this.open) throw new Exception();

            return this.position - this.origin;
        }
        set
        {
            if (!this.open) throw new Exception();
            if (value < 0) throw new ArgumentOutOfRangeException();
            if (value > int.MaxValue) throw new ArgumentOutOfRangeException();

            // Positions beyond the current length are accepted. A later write zero-fills the gap;
            // reads there return no data.
            this.position = this.origin + (int)value;
        }
    }

    /// <summary>
    /// Gets the amount of memory allocated for the underlying array.
    /// </summary>
    public int GetCapacity()
    {
        if (!this.open) throw new Exception();

        return this.capacity - this.origin;
    }

    /// <summary>
    /// Changes the size of the underlying array.
    /// </summary>
    public void SetCapacity(int value)
    {
        if (!this.open) throw new Exception();

        // Copying starts at index 0, so any bytes before origin are kept. Shrinking below length
        // throws, and a value of 0 drops the array.
        if (value != this.capacity)
        {
            if (!this.expandable) throw new Exception();
            if (value < this.length) throw new ArgumentOutOfRangeException();

            if (value > 0)
            {
                byte[] newBuffer = new byte[value];
                if (this.length > 0)
                {
                    Buffer.BlockCopy(this.buffer, 0, newBuffer, 0, this.length);
                }
                this.buffer = newBuffer;
            }
            else
            {
                this.buffer = null;
            }

            this.capacity = value;
        }
    }

    /// <summary>
    /// Sets the length of this stream to the given value
    /// </summary>
    /// <param name="value">
    /// The new length for the stream.
    /// </param>
    public override void SetLength(long value)
    {
        if (!this.writeable) throw new Exception();
        if (value > int.MaxValue) throw new ArgumentOutOfRangeException();
        if (value < 0 || value > int.MaxValue - this.origin) throw new ArgumentOutOfRangeException();

        int newLength = this.origin + (int)value;
        // A freshly allocated array is already zeroed. Only when the old array is kept can the
        // bytes between the old and new length hold earlier data, so only then are they cleared.
        if (!EnsureCapacity(newLength))
        {
            // Zero fill when we're artificially expanding the length.
            if (newLength > this.length)
            {
                Array.Clear(this.buffer, this.length, newLength - this.length);
            }
        }
        this.length = newLength;

        // Clamp the position so it never points past a shortened stream.
        if (this.position > newLength) this.position = newLength;
    }

    /// <summary>
    /// Gets the buffer of the stream.
    /// </summary>
    /// <returns>
    /// A byte array.
    /// </returns>
    internal byte[] GetBuffer()
    {
        return this.buffer;
    }

    /// <summary>
    /// Gets the start and the end of the data in the buffer.
    /// </summary>
    internal void GetBounds(out int start, out int end)
    {
        // Both values are absolute indices into GetBuffer(); end is exclusive.
        if (!this.open) throw new Exception();

        start = this.origin;
        end = this.length;
    }

    /// <summary>
    /// Gets the current position in the buffer.
    /// </summary>
    internal int GetPosition()
    {
        if (!this.open) throw new Exception();

        return this.position;
    }

    /// <summary>
    /// Advances the position by up to the given number of bytes.
    /// </summary>
    /// <returns> The number of bytes skipped. </returns>
    public int Skip(int count)
    {
        if (!this.open) throw new Exception();

        int n = this.length - this.position;
        if (n > count) n = count;
        // A position already past length gives a negative n, which is treated as nothing to skip.
        if (n < 0) n = 0;

        this.position += n;
        return n;
    }

    /// <summary>
    /// Releases the unmanaged resources used by the stream and optionally releases the
    /// managed resources.
    /// </summary>
    /// <param name="disposing">
    /// True to release both managed and unmanaged resources; false to release only
    /// unmanaged resources.
    /// </param>
    protected override void Dispose(bool disposing)
    {
        if (!this.disposed)
        {
            // Only the flags change and the buffer is kept. Later calls that check open throw, but
            // GetBuffer and ToArray still return data.
            if (disposing)
            {
                this.open = false;
                this.writeable = false;
                this.expandable = false;
            }
            this.disposed = true;
        }
    }

    /// <summary>
    /// Sets the current position of the stream to the given value.
    /// </summary>
    /// <param name="offset">
    /// The point relative to the origin specified by the SeekOrigin passing
    /// to locate the new position within the stream.
    /// </param>
    /// <param name="loc">
    /// An enum indicating the reference point used to obtain the new position
    /// </param>
    /// <returns>
    /// The new position
    /// </returns>
    public override long Seek(long offset, SeekOrigin loc)
    {
        if (!this.open) throw new Exception();
        if (offset > int.MaxValue) throw new ArgumentOutOfRangeException();

        switch (loc)
        {
            case SeekOrigin.Begin:
                {
                    // Seeking before origin throws IOException, but seeking past length is
                    // allowed. The return value is the absolute index, origin included.
                    if (offset < 0) throw new System.IO.IOException();
                    this.position = this.origin + (int)offset;
                    break;
                }

            case SeekOrigin.Current:
                {
                    if (offset + this.position < this.origin) throw new System.IO.IOException();
                    this.position += (int)offset;
                    break;
                }

            case SeekOrigin.End:
                {
                    if (this.length + offset < this.origin) throw new System.IO.IOException();
                    this.position = this.length + (int)offset;
                    break;
                }

            default:
                {
                    throw new ArgumentException();
                }
        }

        return this.position;
    }

    /// <summary>
    /// Clears all buffers for the current stream and causes any buffered data to be
    /// written to the underlying device.
    /// </summary>
    /// <remarks>
    /// Calling Flush is not required for memory stream.
    /// </remarks>
    public override void Flush()
    {
    }

    /// <summary>
    /// Writes a block of bytes to the current stream using the data read from the provided buffer.
    /// </summary>
    /// <param name="sourceBuffer">
    /// The buffer supplying data.
    /// </param>
    /// <param name="offset">
    /// The read offset in the given buffer.
    /// </param>
    /// <param name="count">
    /// The number of bytes to read from the buffer.
    /// </param>
    public override void Write(byte[] sourceBuffer, int offset, int count)
    {
        if (!this.open) throw new Exception();
        if (!this.writeable) throw new Exception();
        if (sourceBuffer == null) throw new ArgumentNullException();
        if (offset < 0) throw new ArgumentOutOfRangeException();
        if (count < 0) throw new ArgumentOutOfRangeException();
        if ((sourceBuffer.Length - offset) < count) throw new ArgumentException();

        int i = this.position + count;
        // A negative sum means position + count overflowed int.
        if (i < 0) throw new System.IO.IOException();

        if (i > this.length)
        {
            // If the position was moved beyond length, the gap between length and position must
            // read as zeros. Example: length 10, position 14, count 2 clears bytes 10 to 15, then
            // writes 14 and 15.
            bool mustZero = this.position > this.length;
            if (i > this.capacity)
            {
                if (EnsureCapacity(i))
                {
                    // EnsureCapacity reallocated, so the new array is already zero and no clearing
                    // is needed.
                    mustZero = false;
                }
            }
            if (mustZero)
            {
                Array.Clear(this.buffer, this.length, i - this.length);
            }

            this.length = i;
        }

        // Writes of up to 8 bytes use a byte loop and longer ones use Buffer.BlockCopy. Both copy
        // the same bytes.
        if (count <= 8)
        {
            int byteCount = count;
            while (--byteCount >= 0)
                this.buffer[this.position + byteCount] = sourceBuffer[offset + byteCount];
        }
        else
        {
            Buffer.BlockCopy(sourceBuffer, offset, this.buffer, this.position, count);
        }
        this.position = i;
    }

    /// <summary>
    /// Reads a block of bytes from the stream and writes the data in a given buffer.
    /// </summary>
    /// <param name="destBuffer">
    /// The destination buffer.
    /// </param>
    /// <param name="offset">
    /// The offset in the destination</param>
    /// <param name="count">
    /// The maximum number of bytes to read.
    /// </param>
    /// <returns>
    /// The total number of bytes read into the buffer.
    /// </returns>
    public override int Read(byte[] destBuffer, int offset, int count)
    {
        if (!this.open) throw new Exception();
        if (destBuffer == null) throw new ArgumentNullException();
        if (offset < 0) throw new ArgumentOutOfRangeException();
        if (count < 0) throw new ArgumentOutOfRangeException();
        if ((destBuffer.Length - offset) < count) throw new ArgumentException();

        int n = this.length - this.position;
        if (n > count) n = count;
        // Also covers a position beyond length, where n is negative.
        if (n <= 0) return 0;

        if (n <= 8)
        {
            int byteCount = n;
            while (--byteCount >= 0)
                destBuffer[offset + byteCount] = this.buffer[this.position + byteCount];
        }
        else
        {
            System.Buffer.BlockCopy(this.buffer, this.position, destBuffer, offset, n);
        }
        this.position += n;
        return n;
    }

    /// <summary>
    /// Reads a byte from the current position in the stream and advances the position
    /// within the stream by one byte.
    /// </summary>
    /// <returns>
    /// The byte, cast to an Int32, or -1 if reading from the end of the stream.
    /// </returns>
    public override int ReadByte()
    {
        if (!this.open) throw new Exception();

        if (this.position >= this.length) return -1;

        return this.buffer[this.position++];
    }

    /// <summary>
    /// Writes a byte to the current position in the stream.
    /// </summary>
    /// <param name="value">
    /// A byte value written to the stream.
    /// </param>
    public override void WriteByte(byte value)
    {
        if (!this.open) throw new Exception();
        if (!this.writeable) throw new Exception();

        if (this.position >= this.length)
        {
            int newLength = this.position + 1;
            bool mustZero = this.position > this.length;
            // Same gap-zeroing rule as Write, for a single byte.
            if (newLength >= this.capacity)
            {
                if (EnsureCapacity(newLength))
                {
                    mustZero = false;
                }
            }
            if (mustZero)
            {
                Array.Clear(this.buffer, this.length, this.position - this.length);
            }

            this.length = newLength;
        }
        this.buffer[this.position++] = value;
    }

    /// <summary>
    /// Writes the entire stream contents to the stream.
    /// </summary>
    /// <param name="stream">
    /// The stream to write to.
    /// </param>
    public void WriteTo(Stream stream)
    {
        if (!this.open) throw new Exception();
        if (stream == null) throw new ArgumentNullException();

        // Only the bytes from origin to length are written, not the whole array.
        stream.Write(this.buffer, this.origin, this.length - this.origin);
    }

    /// <summary>
    /// Copies the stream contents into a new array.
    /// </summary>
    public byte[] ToArray()
    {
        var newData = new byte[this.length - this.origin];
        Buffer.BlockCopy(this.buffer, this.origin, newData, 0, this.length - this.origin);
        return newData;
    }

    /// <summary>
    /// Reads 4 bytes from the current position and combines them into an Int32 value.
    /// </summary>
    /// <returns> 4 bytes return value. </returns>
    internal int ReadBigEndianInt32()
    {
        if (!this.open) throw new Exception();

        // The position advances before the bounds check. On a short read it is left at length, and
        // the exception follows.
        int newPosition = this.position + 4;
        this.position = newPosition;
        if (newPosition > this.length)
        {
            this.position = this.length;
            throw new Exception();
        }

        return this.buffer[newPosition - 1]                     |
                this.buffer[newPosition - 2] << 8               |
                this.buffer[newPosition - 4] << 24              |
                this.buffer[newPosition - 3] << 16;
    }
    #endregion Overrides

    #region Methods
    /// <summary>
    /// Ensures that the buffer can fit stream of the specific length.
    /// </summary>
    /// <param name="value">
    /// The value of the stream's length.
    /// </param>
    /// <returns> True if the buffer is expanded; otherwise, false. </returns>
    private bool EnsureCapacity(int value)
    {
        // Check for overflow
        if (value < 0)
        {
            throw new System.IO.IOException();
        }
        if (value > this.capacity)
        {
            int newCapacity = value;
            // Growth is at least 256 bytes and at least double the current capacity. Example:
            // capacity 100, need 120 gives 256; capacity 300, need 301 gives 600.
            if (newCapacity < 256) newCapacity = 256;
            if (newCapacity < (this.capacity * 2)) newCapacity = this.capacity * 2;
            SetCapacity(newCapacity);
            return true;
        }
        return false;
    }
    #endregion Methods
}
