/*
 * Sends one command over a stream and turns the reply into trimmed lines for a subclass. Execute
 * runs ExecuteOnce either directly or under Retry.Do with the retry policy. Each attempt asks the
 * subclass for its text, drains stale input and writes the text with a carriage return.
 * PerformCommand then reads up to the prompt, strips the echo, raises known error lines and passes
 * the rest to HandleResponse. One 4096-byte buffer is shared by reading and draining.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using MidaRo.Infrastructure.Patterns;
using MidaRo.VehicleInterfaceWrappers;
using MidaRo.VehicleInterfaceWrappers.ELM327;

/// <summary>
/// <para>Sends a text command to a device and reads the reply up to the prompt sign.</para>
/// <para>Known error messages in the reply are raised as exceptions.</para>
/// </summary>
internal abstract partial class ElmCommandBase
{
    private string m_command;
    private bool m_useRetries;
    private readonly RetryPolicy m_retryPolicy;
    private Stream m_stream;

    protected abstract string GetCommand();

    protected abstract void HandleResponse(string[] responses);

    /// <summary>
    /// Maps whole normalized reply lines to descriptions; a line must equal a key exactly to count
    /// as an error.
    /// </summary>
    private readonly Dictionary<string, string> errorData = new Dictionary<string, string>
    {
        {"?", "CPU was working with a command it could not "},
        { "BUFFER FULL", "Internal IC buffer ran out of space." },
        { "BUS BUSY", "Exceeding the normal traffic of CAN messages" },
        { "BUS ERROR", "Internal CAN error" },
        { "BUS INIT: ...ERROR", "Internal CAN error due to wrong communication " +
        "parameters with the car." },
        { "CAN ERROR", "Internal CAN error" },
        { "DATA ERROR", "Invalid data structure received from car, or malformed " +
        "request structure sent to car" },
        { "ERR", "Major internal error" },
        { "FB ERROR", "Similar to ‘RX ERROR’." },
        { "LP ALERT", "CYREZA is entering Low Power or Mute mode in the next second" },
        { "LV RESET", "Message when the device enters lower power mode and with the " +
        "ignition, restarts it." },
        { "NO DATA", "An expected response was not received or was malformed " +
        "such that expected bytes could not be extracted." },
        { "<RX ERROR", "Similar to ‘BUS ERROR’." },
        { "STOPPED", "Activity ended during, or even right before receiving expected " +
        "message size, even though response data might" },
        { "UNABLE TO CONNECT", "There is a problem with the car connection"}
    };

    /// <summary>
    /// The whole reply up to its prompt must fit here, since each read appends after the earlier
    /// ones.
    /// </summary>
    private byte[] buffer = new byte[4096];

    public ElmCommandBase(Stream stream, bool useRetries = false, RetryPolicy retryPolicy = null)
    {
        SetStream(stream);
        m_useRetries = useRetries;
        // Without a policy a default RetryPolicy is used; its filter, count and delay apply only
        // when useRetries is set.
        m_retryPolicy = retryPolicy ?? new RetryPolicy();
    }

    protected Stream GetStream()
    {
        return m_stream;
    }

    private void SetStream(Stream stream)
    {
        m_stream = stream;
    }

    public void Execute()
    {
        if (m_useRetries)
        {
            Retry.Do(ExecuteOnce, m_retryPolicy.GetTransientFilter(), m_retryPolicy.GetMaxRetries(), m_retryPolicy.GetDelay());
            return;
        }
        ExecuteOnce();
    }

    private void ExecuteOnce()
    {
        // Taken on every attempt, so a retry sends freshly built text.
        m_command = GetCommand();
        try
        {
            // Leftover bytes are cleared first so they are not read as this command's reply.
            DrainPendingData();
            // A null command sends nothing and only reads a reply; it also skips echo removal
            // later.
            if (m_command != null)
            {
                byte[] bytes = Encoding.ASCII.GetBytes(m_command + "\r");
                GetStream().Write(bytes, 0, bytes.Length);
                GetStream().Flush();
            }
            PerformCommand();
        }
        catch (IOException exception)
        {
            // Only IOException becomes InterfaceNotConnected; reply errors from PerformCommand
            // keep their own type.
            throw new VehicleInterfaceException(VehicleInterfaceExceptionType.InterfaceNotConnected, exception);
        }
    }

    /// <summary>
    /// <para>Reads the reply until the prompt sign is found.</para>
    /// <para>The echoed command is removed, the remaining lines are checked for error
    /// messages and handed on.</para>
    /// </summary>
    /// <exception cref="VehicleInterfaceException">
    /// Thrown when the stream ends before a prompt sign is read.
    /// </exception>
    protected virtual void PerformCommand()
    {
        int start = 0;
        int lengthRead;
        int previousPromptIndex = -1;
        int promptIndex = -1;
        string reply = null;
        // Each read appends at start. If the buffer fills, the count reaches zero, Read returns 0
        // and the loop ends without a reply.
        while ((lengthRead = GetStream().Read(buffer, start, buffer.Length - start)) > 0)
        {
            // Searches backward over just the bytes from this read; e.g. start 10 with 5 bytes
            // read covers indices 14 down to 10.
            promptIndex = Array.LastIndexOf(buffer, (byte)'>', start + lengthRead - 1, lengthRead);
            if (promptIndex >= 0)
            {
                // The reply is the text between the last prompt and the one before it, or from
                // index 0; for "x>AB>" the prompts are at 1 and 4, giving "AB".
                previousPromptIndex = promptIndex > 0 ? Array.LastIndexOf(buffer, (byte)'>', promptIndex - 1) : -1;
                reply = Encoding.ASCII.GetString(buffer, previousPromptIndex + 1, promptIndex - previousPromptIndex - 1);
                break;
            }
            start += lengthRead;
        }
        if (reply == null)
        {
            throw new VehicleInterfaceException(VehicleInterfaceExceptionType.ReadTimeout);
        }
        // Only an exact leading copy of the sent text is removed, plus the line breaks after it.
        if (m_command != null && reply.StartsWith(m_command))
        {
            reply = reply.Remove(0, m_command.Length);
            reply = reply.TrimStart('\r', '\n');
        }
        // Empty pieces are dropped, so "\r41 00\r\r" gives the single line "41 00".
        var responseLines = reply.Split(new string[] { "\r" }, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < responseLines.Length; i++)
        {
            responseLines[i] = responseLines[i].Trim();
        }
        // Errors are raised before HandleResponse, so subclasses never get an error line as data.
        CheckForErrors(responseLines);
        HandleResponse(responseLines);
    }

    private void CheckForErrors(IEnumerable<string> lines)
    {
        // The first line matching a key throws; later lines are not examined.
        foreach (string line in lines.Select(NormalizeLine))
        {
            string description;
            if (!errorData.TryGetValue(line, out description))
            {
                continue;
            }

            Exception error = new ELM327Exception(description, line);
            // These two are wrapped as ReadTimeout with the ELM327Exception inside; every other
            // match throws the ELM327Exception itself.
            if (line == "LV RESET" || line == "BUS INIT: ...ERROR")
            {
                throw new VehicleInterfaceException(VehicleInterfaceExceptionType.ReadTimeout, error);
            }
            throw error;
        }
    }

    protected void ValidateResponse(bool condition, string message)
    {
        if (!condition)
        {
            throw new ELM327Exception(message, (string)null);
        }
    }

    public void DrainPendingData()
    {
        Stream stream = GetStream();
        // The NetworkStream and serial checks have to look past the logging wrapper, so the type
        // tests run on the inner stream.
        LoggingStream loggingStream = GetStream() as LoggingStream;
        if (loggingStream != null)
        {
            stream = loggingStream.GetInnerStream();
        }

        NetworkStream networkStream = stream as NetworkStream;
        if (networkStream != null && networkStream.DataAvailable)
        {
            // On a network stream one Read of up to 4096 bytes discards what is waiting and skips
            // the purge step.
            networkStream.Read(buffer, 0, buffer.Length);
            return;
        }

        KeepAliveSource keepAliveSource = stream as KeepAliveSource;
        if (keepAliveSource != null)
        {
            keepAliveSource.Purge();
        }
    }
}
