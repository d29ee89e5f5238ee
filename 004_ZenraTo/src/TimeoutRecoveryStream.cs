using System;
using System.IO;

namespace ZenraTo
{
    /// <summary>
    /// Wraps a stream whose link can drop (a TCP connection). When a read or write throws, the
    /// recovery handler is asked; it may replace BaseStream (reconnect) and returns true to have
    /// the call tried again on the new stream, false to let the exception through. It may also
    /// throw an exception of its own (e.g. a TimeoutException so the command is resent).
    /// </summary>
    public class TimeoutRecoveryStream : Stream
    {
        public delegate bool RecoveryHandler(TimeoutRecoveryStream caller, Exception e);

        private readonly RecoveryHandler _recover;

        public Stream BaseStream { get; set; }

        public TimeoutRecoveryStream(Stream stream, RecoveryHandler recover)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            BaseStream = stream;
            _recover = recover;
        }

        public override bool CanRead { get { return BaseStream.CanRead; } }
        public override bool CanWrite { get { return BaseStream.CanWrite; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanTimeout { get { return BaseStream.CanTimeout; } }

        public override int ReadTimeout
        {
            get { return BaseStream.ReadTimeout; }
            set { BaseStream.ReadTimeout = value; }
        }

        public override int WriteTimeout
        {
            get { return BaseStream.WriteTimeout; }
            set { BaseStream.WriteTimeout = value; }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            while (true)
            {
                try
                {
                    return BaseStream.Read(buffer, offset, count);
                }
                catch (Exception e)
                {
                    if (_recover == null || !_recover(this, e))
                    {
                        throw;
                    }
                }
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            while (true)
            {
                try
                {
                    BaseStream.Write(buffer, offset, count);
                    return;
                }
                catch (Exception e)
                {
                    if (_recover == null || !_recover(this, e))
                    {
                        throw;
                    }
                }
            }
        }

        public override void Flush()
        {
            BaseStream.Flush();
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
