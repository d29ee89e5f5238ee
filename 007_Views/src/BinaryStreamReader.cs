/*
 * Reads and converts binary data, with a few small helpers alongside. BinaryStreamReader wraps a
 * DataStream, stages fixed-size values in a shared byte buffer through FillBuffer, and assembles
 * them with per-method byte orders. Text is decoded through one stateful Decoder in chunks of at
 * most 128 bytes. Floating-point and decimal values are rearranged in a reusable scratch buffer
 * before being parsed. FloatValue and IntValue copy another ValueBase by switching on its numeric
 * kind code, and SharedProvider lazily creates one ComponentRegistry that every loader it creates
 * shares.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

internal sealed partial class ResourceScope : IBlockTransform, IDisposable
{
	private readonly BufferHeader header;

	private readonly bool forward;

	private readonly bool leaveOpen;

	private readonly int inputBlockSize;

	private readonly int outputBlockSize;

	private ScopeState state;

	private bool completed;

	private readonly object syncRoot = new object();

	/// <summary>
	/// Both block sizes are computed once from the block id in the header's descriptor and from the
	/// direction flag, so they stay fixed for the scope's lifetime.
	/// </summary>
	public ResourceScope(bool forward, BufferHeader header, bool leaveOpen = false)
	{
		this.forward = forward;
		this.header = header;
		this.leaveOpen = leaveOpen;
		int blockId = header.GetDescriptor().GetBlockId();
		inputBlockSize = CalculateInputBlockSize(blockId, forward);
		outputBlockSize = CalculateOutputBlockSize(blockId, forward);
	}

	/// <summary>
	/// Disposes the held resource only when state exists and its resource also implements
	/// IDisposable; otherwise it returns early and state is left as it was.
	/// </summary>
	public void Dispose()
	{
		IDisposable resource = state?.resource as IDisposable;
		if (resource == null)
		{
			return;
		}
		resource.Dispose();
		state = null;
	}

	private sealed class ScopeState
	{
		public bool isActive;

		public IBlockTransform resource;
	}
}

internal sealed class CounterState
{
	private int count;

	private bool enabled;

	public int GetCount()
	{
		return count;
	}

	public void SetCount(int value)
	{
		count = value;
	}

	public bool GetEnabled()
	{
		return enabled;
	}

	public void SetEnabled(bool value)
	{
		enabled = value;
	}
}

internal static class SharedProvider
{
	private static ComponentRegistry registry;

	[ThreadStatic]
	private static Stream threadStream;

	/// <summary>
	/// The Synchronized attribute locks the method, so concurrent callers cannot both see a null
	/// registry and create two; every loader returned receives the same registry instance.
	/// </summary>
	[MethodImpl(MethodImplOptions.Synchronized)]
	public static ComponentLoader CreateWrapper()
	{
		if (registry == null)
		{
			registry = new ComponentRegistry();
		}
		return new ComponentLoader(registry);
	}

	/// <summary>
	/// The label is looked up in the string table by a fixed numeric key rather than stored inline.
	/// </summary>
	public static string GetLabel()
	{
		return StringTable.GetString(-1919778145);
	}
}

internal sealed class BinaryStreamReader : IDisposable
{
	private DataStream source;

	private byte[] buffer;

	private Decoder decoder;

	private byte[] charBytes;

	private char[] singleChar;

	private char[] charBuffer;

	private int maxCharsSize;

	private bool is2BytesPerChar;

	private bool isMemoryStream;

	private byte[] scratchBuffer;

	private MemoryStream scratchStream;

	private BinaryReader scratchReader;

	/// <summary>
	/// The 16-byte minimum for buffer lets FillBuffer stage a whole decimal. maxCharsSize is the
	/// most characters that 128 bytes can decode to, which matches the chunk size used by
	/// ReadString.
	/// </summary>
	private BinaryStreamReader(DataStream input, Encoding encoding)
	{
		if (input == null)
		{
			throw new ArgumentNullException();
		}
		if (encoding == null)
		{
			throw new ArgumentNullException();
		}
		if (!input.CanRead())
		{
			throw new ArgumentException();
		}
		source = input;
		decoder = encoding.GetDecoder();
		maxCharsSize = encoding.GetMaxCharCount(128);
		int minBufferSize = encoding.GetMaxByteCount(1);
		if (minBufferSize < 16)
		{
			minBufferSize = 16;
		}
		buffer = new byte[minBufferSize];
		charBuffer = null;
		charBytes = null;
		// UTF-16 needs two bytes per character, which the char-reading loops use to size their
		// byte requests.
		is2BytesPerChar = encoding is UnicodeEncoding;
		// A ResizableMemoryStream source lets ReadInt32 and InternalReadChars use the stream's own
		// buffer directly instead of copying.
		isMemoryStream = source is ResizableMemoryStream;
	}

	public DataStream GetSource()
	{
		return source;
	}

	public void Close()
	{
		Dispose(true);
	}

	/// <summary>
	/// The source is closed only when disposing is true. Clearing the fields afterwards makes
	/// EnsureOpen throw on any later read.
	/// </summary>
	private void Dispose(bool disposing)
	{
		if (disposing)
		{
			DataStream stream = source;
			source = null;
			if (stream != null)
			{
				stream.Close();
			}
		}
		source = null;
		buffer = null;
		decoder = null;
		charBytes = null;
		singleChar = null;
		charBuffer = null;
	}

	void IDisposable.Dispose()
	{
		Dispose(true);
	}

	/// <summary>
	/// Without seeking the position cannot be restored, so a non-seekable stream reports -1 instead
	/// of consuming a character.
	/// </summary>
	public int PeekChar()
	{
		EnsureOpen();
		if (!source.CanSeek())
		{
			return -1;
		}
		long position = source.GetCurrentPosition();
		int ch = ReadChar();
		source.SetPosition(position);
		return ch;
	}

	public int ReadChar()
	{
		EnsureOpen();
		return InternalReadOneChar();
	}

	public bool ReadBoolean()
	{
		FillBuffer(1);
		return buffer[0] != 0;
	}

	public byte ReadByte()
	{
		EnsureOpen();
		// End of stream (-1) is turned into an exception, so Read7BitEncodedInt, which relies on
		// this method, also fails on truncated input.
		int value = source.ReadByte();
		if (value == -1)
		{
			throw new Exception();
		}
		return (byte)value;
	}

	public sbyte ReadSByte()
	{
		FillBuffer(1);
		return (sbyte)buffer[0];
	}

	public char ReadChar2()
	{
		int value = ReadChar();
		if (value == -1)
		{
			throw new Exception();
		}
		return (char)value;
	}

	/// <summary>
	/// Bit 31 of flags is the sign and bits 16 to 23 are the scale. For example, flags 0x00020000
	/// with lo 12345 gives 123.45.
	/// </summary>
	private static decimal DecimalFromParts(int lo, int mid, int hi, int flags)
	{
		bool isNegative = (flags & int.MinValue) != 0;
		byte scale = (byte)(flags >> 16);
		return new decimal(lo, mid, hi, isNegative, scale);
	}

	/// <summary>
	/// Each group of four bytes forms one little-endian int, in the order lo, mid, hi, flags.
	/// </summary>
	internal static decimal DecimalFromBytes(byte[] bytes)
	{
		int lo = bytes[0] | bytes[1] << 8 | bytes[2] << 16 | bytes[3] << 24;
		int mid = bytes[4] | bytes[5] << 8 | bytes[6] << 16 | bytes[7] << 24;
		int hi = bytes[8] | bytes[9] << 8 | bytes[10] << 16 | bytes[11] << 24;
		int flags = bytes[12] | bytes[13] << 8 | bytes[14] << 16 | bytes[15] << 24;
		return DecimalFromParts(lo, mid, hi, flags);
	}

	/// <summary>
	/// The prefix is a byte count, not a character count. A string that arrives in a single read is
	/// built straight from charBuffer; longer strings go through a StringBuilder. Because the
	/// decoder keeps state across calls, a multi-byte character split between two chunks still
	/// decodes correctly.
	/// </summary>
	public string ReadString()
	{
		int stringLength;
		int currentPosition = 0;
		EnsureOpen();
		stringLength = Read7BitEncodedInt();
		if (stringLength < 0)
		{
			throw new IOException();
		}
		if (stringLength == 0)
		{
			return string.Empty;
		}
		if (charBytes == null)
		{
			charBytes = new byte[128];
		}
		if (charBuffer == null)
		{
			charBuffer = new char[maxCharsSize];
		}
		StringBuilder builder = null;
		do
		{
			// Chunks are capped at 128 bytes. For example, a 300-byte string is read as 128, 128
			// and then 44 bytes.
			int readLength = stringLength - currentPosition > 128 ? 128 : stringLength - currentPosition;
			int bytesRead = source.Read(charBytes, 0, readLength);
			if (bytesRead == 0)
			{
				throw new Exception();
			}
			int charsRead = decoder.GetChars(charBytes, 0, bytesRead, charBuffer, 0);
			if (currentPosition == 0 && bytesRead == stringLength)
			{
				return new string(charBuffer, 0, charsRead);
			}
			if (builder == null)
			{
				builder = new StringBuilder(stringLength);
			}
			builder.Append(charBuffer, 0, charsRead);
			currentPosition += bytesRead;
		}
		while (currentPosition < stringLength);
		return builder.ToString();
	}

	public int ReadChars(char[] chars, int index, int count)
	{
		if (chars == null)
		{
			throw new ArgumentNullException(StringTable.GetString(-1919778253), StringTable.GetString(-1919778106));
		}
		if (index < 0)
		{
			throw new ArgumentOutOfRangeException();
		}
		if (count < 0)
		{
			throw new ArgumentOutOfRangeException();
		}
		if (chars.Length - index < count)
		{
			throw new ArgumentException();
		}
		EnsureOpen();
		return InternalReadChars(chars, index, count);
	}

	/// <summary>
	/// Each pass asks for as many bytes as characters remain, doubled for UTF-16 and capped at 128.
	/// The loop stops when all characters are filled; if the stream ends early, it returns only the
	/// count actually produced.
	/// </summary>
	private int InternalReadChars(char[] chars, int index, int count)
	{
		int charsRead = 0;
		int numBytes = 0;
		int charsRemaining = count;
		if (charBytes == null)
		{
			charBytes = new byte[128];
		}
		while (charsRemaining > 0)
		{
			numBytes = charsRemaining;
			if (is2BytesPerChar)
			{
				numBytes <<= 1;
			}
			if (numBytes > 128)
			{
				numBytes = 128;
			}
			if (isMemoryStream)
			{
				// Skip advances the stream and returns how many bytes were available, so decoding
				// starts from the position saved before the skip.
				ResizableMemoryStream memoryStream = (ResizableMemoryStream)source;
				int position = memoryStream.GetPosition();
				numBytes = memoryStream.Skip(numBytes);
				if (numBytes == 0)
				{
					return count - charsRemaining;
				}
				charsRead = decoder.GetChars(memoryStream.GetBuffer(), position, numBytes, chars, index);
			}
			else
			{
				numBytes = source.Read(charBytes, 0, numBytes);
				if (numBytes == 0)
				{
					return count - charsRemaining;
				}
				charsRead = decoder.GetChars(charBytes, 0, numBytes, chars, index);
			}
			charsRemaining -= charsRead;
			index += charsRead;
		}
		return count;
	}

	/// <summary>
	/// Bytes are fed one at a time, or in pairs for UTF-16, until the decoder emits a character,
	/// which lets multi-byte sequences accumulate inside the decoder.
	/// </summary>
	private int InternalReadOneChar()
	{
		int charsRead = 0;
		int numBytes = 0;
		long position = 0L;
		if (source.CanSeek())
		{
			position = source.GetCurrentPosition();
		}
		if (charBytes == null)
		{
			charBytes = new byte[128];
		}
		if (singleChar == null)
		{
			singleChar = new char[1];
		}
		do
		{
			numBytes = is2BytesPerChar ? 2 : 1;
			int value = source.ReadByte();
			charBytes[0] = (byte)value;
			if (value == -1)
			{
				numBytes = 0;
			}
			if (numBytes == 2)
			{
				value = source.ReadByte();
				charBytes[1] = (byte)value;
				if (value == -1)
				{
					numBytes = 1;
				}
			}
			if (numBytes == 0)
			{
				return -1;
			}
			try
			{
				charsRead = decoder.GetChars(charBytes, 0, numBytes, singleChar, 0);
			}
			catch
			{
				// When decoding throws, the stream is moved back by the number of bytes consumed
				// since entry, so the caller sees the original position before the exception
				// propagates.
				if (source.CanSeek())
				{
					source.Seek(position - source.GetCurrentPosition(), 1);
				}
				throw;
			}
		}
		while (charsRead == 0);
		return singleChar[0];
	}

	public char[] ReadCharArray(int count)
	{
		EnsureOpen();
		if (count < 0)
		{
			throw new ArgumentOutOfRangeException();
		}
		char[] chars = new char[count];
		int charsRead = InternalReadChars(chars, 0, count);
		if (charsRead != count)
		{
			char[] copy = new char[charsRead];
			// Buffer.BlockCopy counts bytes, hence two bytes per char when shrinking the array to
			// the characters actually read.
			Buffer.BlockCopy(chars, 0, copy, 0, 2 * charsRead);
			chars = copy;
		}
		return chars;
	}

	public int ReadBytesInto(byte[] bytes, int index, int count)
	{
		if (bytes == null)
		{
			throw new ArgumentNullException();
		}
		if (index < 0)
		{
			throw new ArgumentOutOfRangeException();
		}
		if (count < 0)
		{
			throw new ArgumentOutOfRangeException();
		}
		if (bytes.Length - index < count)
		{
			throw new ArgumentException();
		}
		EnsureOpen();
		return source.Read(bytes, index, count);
	}

	private void EnsureOpen()
	{
		if (source == null)
		{
			throw new Exception();
		}
	}

	/// <summary>
	/// Unlike FillBuffer, a short stream does not throw; the result is shrunk to the bytes actually
	/// read.
	/// </summary>
	public byte[] ReadBytes(int count)
	{
		if (count < 0)
		{
			throw new ArgumentOutOfRangeException();
		}
		EnsureOpen();
		byte[] result = new byte[count];
		int numRead = 0;
		do
		{
			// count is reduced after each read, so it always holds the bytes still missing from
			// position numRead onward.
			int bytesRead = source.Read(result, numRead, count);
			if (bytesRead == 0)
			{
				break;
			}
			numRead += bytesRead;
			count -= bytesRead;
		}
		while (count > 0);
		if (numRead != result.Length)
		{
			byte[] copy = new byte[numRead];
			Buffer.BlockCopy(result, 0, copy, 0, numRead);
			result = copy;
		}
		return result;
	}

	/// <summary>
	/// Reads exactly numBytes into the start of buffer, or throws if the stream ends first. A
	/// single byte takes the ReadByte path and skips the loop.
	/// </summary>
	private void FillBuffer(int numBytes)
	{
		EnsureOpen();
		int bytesRead = 0;
		int n = 0;
		if (numBytes == 1)
		{
			n = source.ReadByte();
			if (n == -1)
			{
				throw new Exception();
			}
			buffer[0] = (byte)n;
			return;
		}
		do
		{
			n = source.Read(buffer, bytesRead, numBytes - bytesRead);
			if (n == 0)
			{
				throw new Exception();
			}
			bytesRead += n;
		}
		while (bytesRead < numBytes);
	}

	/// <summary>
	/// Each byte contributes its low 7 bits, least significant group first, and its high bit marks
	/// that another byte follows. For example, 0x96 0x01 gives 0x16 + (1 &lt;&lt; 7) = 150. A sixth
	/// byte (shift 35) throws a FormatException.
	/// </summary>
	internal int Read7BitEncodedInt()
	{
		int count = 0;
		int shift = 0;
		byte b;
		do
		{
			if (shift == 35)
			{
				throw new FormatException();
			}
			b = ReadByte();
			count |= (b & 0x7F) << shift;
			shift += 7;
		}
		while ((b & 0x80) != 0);
		return count;
	}

	public int ReadInt32()
	{
		if (isMemoryStream)
		{
			return ((ResizableMemoryStream)source).ReadBigEndianInt32();
		}
		FillBuffer(4);
		// The staged bytes map to value positions as follows: buffer[3] is the low byte, then
		// buffer[0], buffer[1], and buffer[2] is the high byte. For example, bytes 01 02 03 04
		// give 0x03020401.
		return buffer[1] << 16 | buffer[2] << 24 | buffer[3] | buffer[0] << 8;
	}

	public uint ReadUInt32()
	{
		FillBuffer(4);
		// Here buffer[0] is the most significant byte and buffer[2] the least, so bytes 01 02 03
		// 04 give 0x01030402.
		return (uint)(buffer[3] << 8 | buffer[0] << 24 | buffer[1] << 16 | buffer[2]);
	}

	public long ReadInt64()
	{
		FillBuffer(8);
		byte[] data = buffer;
		// The low 32 bits come from bytes 3, 5, 4, 7 (high to low) and the high 32 bits from bytes
		// 0, 6, 2, 1.
		return (uint)(data[5] << 16 | data[3] << 24 | data[4] << 8 | data[7]) | (long)(data[6] << 16 | data[0] << 24 | data[2] << 8 | data[1]) << 32;
	}

	public ulong ReadUInt64()
	{
		FillBuffer(8);
		byte[] data = buffer;
		return (ulong)((uint)(data[1] << 16 | data[6] << 24 | data[4] << 8 | data[0]) | (long)(data[7] << 24 | data[2] << 8 | data[5] << 16 | data[3]) << 32);
	}

	public short ReadInt16()
	{
		FillBuffer(2);
		byte[] data = buffer;
		// Big-endian: bytes 01 02 give 0x0102.
		return (short)(data[1] | data[0] << 8);
	}

	public ushort ReadUInt16()
	{
		FillBuffer(2);
		byte[] data = buffer;
		// Little-endian, unlike ReadInt16: bytes 01 02 give 0x0201.
		return (ushort)(data[0] | data[1] << 8);
	}

	private byte[] GetScratchBuffer()
	{
		byte[] result = scratchBuffer;
		if (result == null)
		{
			byte[] created = new byte[16];
			result = created;
			scratchBuffer = created;
		}
		return result;
	}

	/// <summary>
	/// The four bytes are reordered into scratch and then parsed by BinaryReader.ReadSingle. Only
	/// the first four scratch bytes are used.
	/// </summary>
	public float ReadSingle2()
	{
		FillBuffer(4);
		byte[] data = buffer;
		byte[] scratch = GetScratchBuffer();
		scratch[1] = data[2];
		scratch[0] = data[3];
		scratch[3] = data[1];
		scratch[2] = data[0];
		return GetScratchReader(scratch).ReadSingle();
	}

	public double ReadDouble2()
	{
		FillBuffer(8);
		byte[] data = buffer;
		byte[] scratch = GetScratchBuffer();
		scratch[7] = data[3];
		scratch[4] = data[0];
		scratch[0] = data[6];
		scratch[6] = data[1];
		scratch[3] = data[7];
		scratch[5] = data[5];
		scratch[2] = data[2];
		scratch[1] = data[4];
		return GetScratchReader(scratch).ReadDouble();
	}

	/// <summary>
	/// All 16 bytes are permuted into scratch, and DecimalFromBytes then reads them as lo, mid, hi
	/// and flags.
	/// </summary>
	public decimal ReadDecimal()
	{
		FillBuffer(16);
		byte[] data = buffer;
		byte[] scratch = GetScratchBuffer();
		scratch[0] = data[1];
		scratch[1] = data[6];
		scratch[2] = data[14];
		scratch[15] = data[3];
		scratch[5] = data[0];
		scratch[4] = data[5];
		scratch[3] = data[10];
		scratch[8] = data[9];
		scratch[14] = data[12];
		scratch[11] = data[13];
		scratch[12] = data[11];
		scratch[6] = data[15];
		scratch[9] = data[4];
		scratch[7] = data[7];
		scratch[10] = data[2];
		scratch[13] = data[8];
		return DecimalFromBytes(scratch);
	}

	/// <summary>
	/// The MemoryStream and BinaryReader are created once and reused. Each call overwrites the
	/// stream from offset 0 with the whole array and rewinds, so the next read starts at the
	/// freshly written bytes.
	/// </summary>
	private BinaryReader GetScratchReader(byte[] data)
	{
		MemoryStream stream = scratchStream;
		BinaryReader reader = scratchReader;
		if (stream == null)
		{
			stream = new MemoryStream(8);
			scratchStream = stream;
			scratchReader = reader = new BinaryReader(stream);
		}
		else
		{
			reader.BaseStream.Position = 0L;
		}
		stream.Write(data, 0, data.Length);
		stream.Position = 0L;
		return reader;
	}
}

internal sealed class FloatValue : ValueBase
{
	private float value;

	public float GetValue()
	{
		return value;
	}

	public void SetValue(float value)
	{
		this.value = value;
	}

	public override object GetBoxedValue()
	{
		return GetValue();
	}

	public override void SetBoxedValue(object value)
	{
		SetValue(Convert.ToSingle(value));
	}

	public override ValueBase Clone()
	{
		FloatValue clone = new FloatValue();
		clone.SetValue(value);
		clone.SetTag(GetTag());
		return clone;
	}

	/// <summary>
	/// The tag is always copied first. The kind code then selects which concrete class other is
	/// cast to; kinds without a case throw ArgumentOutOfRangeException after the tag has already
	/// changed.
	/// </summary>
	public override ValueBase ReadFrom(ValueBase other)
	{
		this.SetTag(other.GetTag());
		int kind = other.GetKind();
		switch (kind)
		{
		case 26:
			SetValue((float)((UInt64Value)other).GetValue());
			break;
		case 11:
			SetValue(((FloatValue)other).GetValue());
			break;
		case 4:
			SetValue((float)((Int64Value)other).GetValue());
			break;
		case 1:
			SetValue((float)((IntValue)other).GetValue());
			break;
		case 10:
			SetValue((float)((DoubleValue)other).GetValue());
			break;
		case 19:
			SetValue((float)((SByteValue)other).GetValue());
			break;
		case 9:
			SetValue((float)((UInt16Value)other).GetValue());
			break;
		case 2:
			SetValue((float)((ByteValue)other).GetValue());
			break;
		case 20:
			SetValue((float)((Int16Value)other).GetValue());
			break;
		case 16:
			SetValue((float)((UInt32Value)other).GetValue());
			break;
		case 12:
			SetValue(Convert.ToSingle((object)((ObjectValue)other).GetValue()));
			break;
		case 21:
			SetValue((float)((DecimalValue)other).GetValue());
			break;
		case 3:
		case 5:
		case 6:
		case 7:
		case 8:
		case 13:
		case 14:
		case 15:
		case 17:
		case 18:
		default:
			throw new ArgumentOutOfRangeException();
		}
		return this;
	}
}

internal sealed partial class IntValue : ValueBase
{
	private int value;

	public IntValue(int value)
		: this()
	{
		this.value = value;
	}

	public int GetValue()
	{
		return value;
	}

	public void SetValue(int value)
	{
		this.value = value;
	}

	public override object GetBoxedValue()
	{
		return GetValue();
	}

	/// <summary>
	/// Explicit casts in an unchecked context truncate toward zero or wrap, whereas the
	/// Convert.ToInt32 fallback rounds and throws on overflow. For example, 2.7f becomes 2 here,
	/// but a boxed decimal 2.7 reaches Convert and becomes 3.
	/// </summary>
	public override void SetBoxedValue(object value)
	{
		if (value is long)
		{
			SetValue((int)(long)value);
			return;
		}
		if (value is ushort)
		{
			SetValue((int)(ushort)value);
			return;
		}
		if (value is uint)
		{
			SetValue((int)(uint)value);
			return;
		}
		if (value is ulong)
		{
			SetValue((int)(ulong)value);
			return;
		}
		if (value is float)
		{
			SetValue((int)(float)value);
			return;
		}
		if (value is double)
		{
			SetValue((int)(double)value);
			return;
		}
		SetValue(Convert.ToInt32(value));
	}

	public override ValueBase Clone()
	{
		IntValue clone = new IntValue();
		clone.SetValue(value);
		clone.SetTag(GetTag());
		return clone;
	}

	/// <summary>
	/// As in FloatValue, the tag is set before the kind is checked. Kind 10 rounds through
	/// Convert.ToInt32, so 2.7 gives 3, while kind 11 truncates, so 2.7f gives 2. Kind 25 maps true
	/// to 1 and false to 0.
	/// </summary>
	public override ValueBase ReadFrom(ValueBase other)
	{
		this.SetTag(other.GetTag());
		switch (other.GetKind())
		{
		case 25:
			SetValue((int)Convert.ToByte(((BooleanValue)other).GetValue()));
			break;
		case 4:
			SetValue((int)((Int64Value)other).GetValue());
			break;
		case 26:
			SetValue((int)((UInt64Value)other).GetValue());
			break;
		case 1:
			SetValue(((IntValue)other).GetValue());
			break;
		case 19:
			SetValue((int)((SByteValue)other).GetValue());
			break;
		case 9:
			SetValue((int)((UInt16Value)other).GetValue());
			break;
		case 10:
			SetValue(Convert.ToInt32(((DoubleValue)other).GetValue()));
			break;
		case 12:
			SetValue(Convert.ToInt32((object)((ObjectValue)other).GetValue()));
			break;
		case 21:
			SetValue(Convert.ToInt32(((DecimalValue)other).GetValue()));
			break;
		case 8:
			SetValue(((IntPtrValue)other).GetValue().ToInt32());
			break;
		case 0:
			SetValue((int)((UIntPtrValue)other).GetValue().ToUInt32());
			break;
		case 11:
			SetValue((int)((FloatValue)other).GetValue());
			break;
		case 16:
			SetValue((int)((UInt32Value)other).GetValue());
			break;
		case 20:
			SetValue((int)((Int16Value)other).GetValue());
			break;
		case 2:
			SetValue((int)((ByteValue)other).GetValue());
			break;
		case 3:
		case 5:
		case 6:
		case 7:
		case 13:
		case 14:
		case 15:
		case 17:
		case 18:
		case 22:
		case 23:
		case 24:
		default:
			throw new ArgumentOutOfRangeException();
		}
		return this;
	}
}
