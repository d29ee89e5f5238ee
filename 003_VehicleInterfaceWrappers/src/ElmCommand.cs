/*
 * Hands the command text given at construction to the base class, which sends it and reads the
 * reply, and keeps the only reply line for GetResponse.
 */
using System.IO;

/// <summary>
/// Sends a fixed command and keeps its single response line.
/// </summary>
internal sealed class ElmCommand : ElmCommandBase
{
    protected string command;
    private string response;

    public ElmCommand(Stream stream, string command, bool useRetries = false, RetryPolicy retryPolicy = null)
        : base(stream, useRetries, retryPolicy)
    {
        this.command = command;
    }

    public string GetResponse() => response;

    private void SetResponse(string value)
    {
        response = value;
    }

    protected override string GetCommand() => command;

    protected override void HandleResponse(string[] allResponses)
    {
        // Zero or several lines throw ELM327Exception, so index 0 is read only from a one-line
        // reply.
        ValidateResponse(allResponses.Length == 1, "Unexpected amount of responses received.");
        SetResponse(allResponses[0]);
    }
}
