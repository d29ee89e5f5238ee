/*
 * Wraps a stream and copies every byte read from or written to it into a log file created in the
 * configured directory. All other members pass straight through to the inner stream; Close and
 * Dispose also shut the log writer. With a LogEncryptor set, logged data is split at carriage
 * returns and each piece is encrypted on its own line; otherwise the raw text is appended.
 */
using System;
using System.IO;
using System.Text;
using MidaRo.VehicleInterfaceWrappers;

internal sealed class LoggingStream : Stream
{
    private readonly Stream stream;
    private readonly LoggingConfiguration configuration;
    private StreamWriter writer;

    internal LoggingStream(Stream baseStream, LoggingConfiguration configuration)
    {
        if (baseStream == null) { throw new ArgumentNullException("baseStream"); }
        this.stream = baseStream;
        this.configuration = configuration ?? throw new ArgumentNullException("configuration");

        if (String.IsNullOrEmpty(configuration.LogPath)) { throw new ArgumentException("Log configuration must specify a log path.", "configuration"); }
        // The directory is created when missing; the file name holds the local time to the second
        // and is opened for appending.
        if (!System.IO.Directory.Exists(configuration.LogPath)) System.IO.Directory.CreateDirectory(configuration.LogPath);
        string logFilePath = System.IO.Path.Combine(configuration.LogPath, "log" + DateTime.Now.ToString("yyyy_MM_dd_hh_mm_ss") + ".txt");
        writer = System.IO.File.AppendText(logFilePath);
    }

    // pass on access to the underlying stream
    public Stream GetInnerStream() { return this.stream; }

    public override bool CanRead { get { return stream.CanRead; } }
    public override bool CanSeek { get { return stream.CanSeek; } }
    public override bool CanWrite { get { return stream.CanWrite; } }
    public override long Length { get { return stream.Length; } }

    public override long Position { get { return stream.Position; } set { stream.Position = value; } }

    public override void Flush() { stream.Flush(); }
    public override void Close() { stream.Close(); writer.Close(); }

    /// <summary>
    /// The inner stream and the log writer are disposed together.
    /// </summary>
    protected override void Dispose(bool disposing) { if (disposing) { stream.Dispose(); writer.Dispose(); } }

    // log when we receive the data
    public override int Read(byte[] buffer, int offset, int count)
    {
        int read = stream.Read(buffer, offset, count);
        // Only the bytes actually read are logged, not the full requested count.
        LogBytes(buffer, offset, read);

        return read;
    }

    public override long Seek(long offset, SeekOrigin origin) { return stream.Seek(offset, origin); }

    public override void SetLength(long value) { stream.SetLength(value); }

    // log when we send the data
    public override void Write(byte[] buffer, int offset, int count)
    {
        // Logged before the write, so the bytes appear in the log even if the inner write throws.
        LogBytes(buffer, offset, count);
        stream.Write(buffer, offset, count);
    }

    private void LogBytes(byte[] buffer, int offset, int readOrWritten)
    {
        string data = Encoding.ASCII.GetString(buffer, offset, readOrWritten);

        if (configuration.LogEncryptor != null)
        {
            // Trailing carriage returns are dropped and empty pieces kept, so "AB\r\rCD\r" logs
            // "AB", "" and "CD" as three lines.
            string[] lines = data.TrimEnd('\r').Split(new[] { "\r" }, StringSplitOptions.None);

            foreach (string input in lines) writer.WriteLine(configuration.LogEncryptor.EncryptText(input));
        }
        else { writer.Write(data); }

        // Flushed on every call so each chunk is in the file before Read or Write returns.
        writer.Flush();
    }
}
