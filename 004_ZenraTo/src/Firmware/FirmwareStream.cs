/*
 * Presents a window of a readable, seekable stream as firmware data. Offset and Length mark the
 * window, and Position is measured from Offset, so position 0 is the window's first byte. Read
 * stops the base stream from moving past the window's end. ReadBytes trims a short read to the
 * bytes actually returned. LoadIntoMemory copies the whole window into a read-only MemoryStream
 * wrapped in a new instance. Because Position maps straight onto BaseStream.Position, the instance
 * shares that position with any other user of the stream.
 */
using System;
using System.IO;
using ZenraTo.Commands;
using Cyreza.CyrezaLib.NativeTypeExtensions.GenericArray;

namespace ZenraTo.Firmware
{
    public class FirmwareStream : IDisposable
    {
        public const EncryptionMode DefaultEncryptionMode = EncryptionMode.Default;
        private bool _disposed;

		public Stream BaseStream { get; private set; }

		public long Offset { get; private set; }

		public long Length { get; private set; }

		public long Position
		{
			get
			{
				return BaseStream.Position - Offset;
			}
			set
			{
				BaseStream.Position = Offset + value;
			}
		}

        public EncryptionMode EncryptionMode { get; private set; }

		

		public FirmwareStream(Stream stream)
			: this(stream, -1L, -1L, EncryptionMode.Default)
		{
		}

		public FirmwareStream(Stream stream, long firmwareOffset)
			: this(stream, firmwareOffset, -1L, EncryptionMode.Default)
		{
		}

		public FirmwareStream(Stream stream, long firmwareOffset, long firmwareLength)
			: this(stream, firmwareOffset, firmwareLength, EncryptionMode.Default)
		{
		}

		public FirmwareStream(Stream stream, long firmwareOffset, long firmwareLength, EncryptionMode encryptionMode)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}

			if (stream.Length == 0 || !stream.CanRead || !stream.CanSeek)
			{
				throw new ArgumentException("Stream is invalid.", "stream");
			}
            if (!Enum.IsDefined(typeof(EncryptionMode), encryptionMode))
            {
                throw new ArgumentException("Encryption mode is invalid.", "encryptionMode");
            }

			BaseStream = stream;
			// A negative offset makes the window start wherever the stream is now, and a negative
			// length makes it run to the stream's end; for example, offset 16 in a 100-byte stream
			// gives Length 84.
			Offset = firmwareOffset < 0 ? stream.Position : firmwareOffset;
			Length = firmwareLength < 0 ? stream.Length - Offset : firmwareLength;
            EncryptionMode = encryptionMode;
		}

		public FirmwareStream LoadIntoMemory()
		{
			byte[] data = new byte[Length];

			Position = 0;
			Read(data, 0, (int)Length);

            return new FirmwareStream(new MemoryStream(data, false));
		}

		public int Read(byte[] buffer, int offset, int count)
		{
			// A base stream left before the window is moved to its start first.
			if (Position < 0)
			{
				Position = 0;
			}

			if (Position >= Length)
			{
				return 0;
			}

			int result = BaseStream.Read(buffer, offset, count);
			// Bytes read past the window end are given back. With Offset 0, Length 100, Position
			// 90, count 16 and 16 bytes available, the base stream reaches 106, so it seeks back 6
			// and 10 is returned.
			int extraBytes = (int)(BaseStream.Position - (Offset + Length));

			if (extraBytes > 0)
			{
				BaseStream.Seek(-extraBytes, SeekOrigin.Current);
				result -= extraBytes;
			}

			return result;
		}

		public byte[] ReadBytes(int count)
		{
			byte[] buffer = new byte[count];

			int bytesRead = Read(buffer, 0, count);
			
			if (bytesRead == 0)
			{
				return new byte[0];
			}
			else if (bytesRead == count)
			{
				return buffer;
			}

			byte[] result = new byte[bytesRead];
			buffer.CopySubsetTo(result, 0, 0, bytesRead);
			return result;
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only a MemoryStream base stream is disposed, which includes the one LoadIntoMemory
		/// creates; any other stream is left open for its owner.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing && BaseStream != null)
				{
					if (BaseStream is MemoryStream)
					{
						BaseStream.Dispose();
					}
				}
				_disposed = true;
			}
		}

		#endregion
	}
}
