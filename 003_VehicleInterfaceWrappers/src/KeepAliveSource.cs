using System;
using System.IO;
using System.IO.Ports;

/// <summary>
/// The serial line of an FTDI-based adapter, as a Stream. Open opens the device with the
/// given serial number through the COM port its FTDI driver assigns (FtdiDeviceLocator, which
/// throws FTDIException with the driver status); Reset closes it. A read that times out returns 0
/// bytes, the end of a reply.
/// </summary>
internal sealed class KeepAliveSource : Stream
{
    private SerialPort port;
    private int baudRate = 115200;
    private int readTimeout = SerialPort.InfiniteTimeout;
    private int writeTimeout = SerialPort.InfiniteTimeout;

    public void SetBaudRate(int value)
    {
        baudRate = value;
        if (port != null)
            port.BaudRate = value;
    }

    public int GetBaudRate()
    {
        return baudRate;
    }

    public void Open(string serialNumber)
    {
        if (port != null)
            return;
        var serialPort = new SerialPort(FtdiDeviceLocator.GetComPortName(serialNumber), baudRate)
        {
            ReadTimeout = readTimeout,
            WriteTimeout = writeTimeout,
        };
        serialPort.Open();
        port = serialPort;
    }

    public bool IsOpen()
    {
        return port != null && port.IsOpen;
    }

    public void Reset()
    {
        if (port != null)
        {
            port.Close();
            port = null;
        }
    }

    public void Purge()
    {
        if (IsOpen())
        {
            port.DiscardInBuffer();
            port.DiscardOutBuffer();
        }
    }

    /// <summary>
    /// Reads exactly count bytes; throws IOException when the line goes quiet first.
    /// </summary>
    public byte[] ReadBytes(int count)
    {
        var bytes = new byte[count];
        for (int read = 0, n; read < count; read += n)
        {
            if ((n = Read(bytes, read, count - read)) == 0)
                throw new IOException("The adapter sent " + read + " of " + count + " bytes.");
        }
        return bytes;
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        try
        {
            return GetPort().Read(buffer, offset, count);
        }
        catch (TimeoutException)
        {
            return 0;
        }
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        GetPort().Write(buffer, offset, count);
    }

    private SerialPort GetPort()
    {
        if (port == null)
            throw new IOException("The adapter is not open.");
        return port;
    }

    public override bool CanTimeout => true;

    public override int ReadTimeout
    {
        get { return readTimeout; }
        set { readTimeout = value; if (port != null) port.ReadTimeout = value; }
    }

    public override int WriteTimeout
    {
        get { return writeTimeout; }
        set { writeTimeout = value; if (port != null) port.WriteTimeout = value; }
    }

    public override bool CanRead => true;
    public override bool CanSeek => false;
    public override bool CanWrite => true;
    public override long Length => throw new NotSupportedException();
    public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
    public override void Flush() { }
    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            Reset();
        base.Dispose(disposing);
    }
}
