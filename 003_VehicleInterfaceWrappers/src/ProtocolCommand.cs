using System;
using System.IO;

/// <summary>
/// A setup command whose text is a format with one argument, e.g. "STCCBS {0:X}"; the single reply
/// line is checked like any AtCommandBase reply.
/// </summary>
internal sealed class ProtocolCommand : AtCommandBase
{
    private string argument;

    public ProtocolCommand(Stream stream, string format, bool useRetries)
        : base(stream, format, useRetries)
    {
    }

    public void SetArgument(string value)
    {
        argument = value;
    }

    protected override string GetCommand()
    {
        return String.Format(base.GetCommand(), argument);
    }
}
