/*
 * Appends the stored timeout to the base command text, so a timeout of 6 adds "6" to its end, and
 * stores the result in Description each time the text is built.
 */
using System.IO;

internal sealed class AtCommand : AtCommandBase
{
    private int m_timeout;

    public AtCommand(Stream stream, string command, bool useRetries)
        : base(stream, command, useRetries)
    {
    }

    public int GetTimeout()
    {
        return m_timeout;
    }

    public void SetTimeout(int timeout)
    {
        m_timeout = timeout;
    }

    protected override string GetCommand()
    {
        string command = base.GetCommand() + GetTimeout().ToString();
        Description = "Command '" + command + "'";
        return command;
    }
}
