using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;

namespace ZenraTo.IO
{
    /// <summary>
    /// Wraps the stream of a serial line whose speed can change while it is in use: the caller
    /// may swap BaseStream and set BaudRate after changing the port's speed. The timeouts are kept
    /// here and applied to whichever base stream is current. A read waits, on top of ReadTimeout,
    /// for the bytes last written to go out at BaudRate (10 bit times a byte), so a long packet
    /// at a low speed is not taken for a missing answer. Flush also drops unread input when the
    /// SerialPort is known, so no stale reply is taken for the answer to the next command.
    /// </summary>
    public class VariableSpeedStream : Stream
    {
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private long _writeDoneAt;
        private int _readTimeout;
        private int _writeTimeout;

        public Stream BaseStream { get; set; }
        public SerialPort SerialPort { get; set; }
        public int BaudRate { get; set; }

        public VariableSpeedStream(Stream stream, int baudRate)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            BaseStream = stream;
            BaudRate = baudRate;
            _readTimeout = stream.CanTimeout ? stream.ReadTimeout : -1;
            _writeTimeout = stream.CanTimeout ? stream.WriteTimeout : -1;
        }

        public override bool CanRead { get { return BaseStream.CanRead; } }
        public override bool CanWrite { get { return BaseStream.CanWrite; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanTimeout { get { return true; } }

        public override int ReadTimeout
        {
            get { return _readTimeout; }
            set { _readTimeout = value; }
        }

        public override int WriteTimeout
        {
            get { return _writeTimeout; }
            set { _writeTimeout = value; }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int timeout = _readTimeout;
            if (timeout >= 0)
            {
                timeout += (int)Math.Max(0, _writeDoneAt - _clock.ElapsedMilliseconds);
            }
            if (BaseStream.CanTimeout)
            {
                BaseStream.ReadTimeout = timeout;
            }
            return BaseStream.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (BaseStream.CanTimeout)
            {
                BaseStream.WriteTimeout = _writeTimeout;
            }
            BaseStream.Write(buffer, offset, count);
            if (BaudRate > 0)
            {
                _writeDoneAt = _clock.ElapsedMilliseconds + (long)count * 10 * 1000 / BaudRate;
            }
        }

        public override void Flush()
        {
            BaseStream.Flush();
            if (SerialPort != null && SerialPort.IsOpen)
            {
                SerialPort.DiscardInBuffer();
            }
        }

        public override void Close()
        {
            BaseStream.Close();
            base.Close();
        }

        public override long Length { get { throw new NotSupportedException(); } }

        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }
    }
}
