/*
 * Builds an AT command that sets a flag: GetCommand appends the current enabled value as 0 or 1 to
 * the base command text and stores the result in CommandText.
 */
using System;
using System.IO;

internal sealed class ElmSettings
    : AtCommandBase
{
    private bool _enabled;

    public ElmSettings(Stream stream, string label, bool useRetries)
        : base(stream, label, useRetries)
    {
    }

    public bool GetEnabled()
    {
        return this._enabled;
    }

    public void SetEnabled(bool value)
    {
        this._enabled = value;
    }

    protected override string GetCommand()
    {
        string baseName = base.GetCommand();
        int enabled = Convert.ToInt32(this.GetEnabled());
        string command = baseName + enabled.ToString();
        this.CommandText = command;
        return command;
    }
}
