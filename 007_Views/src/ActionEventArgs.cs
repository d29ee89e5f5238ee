using System;

/// <summary>
/// Carries the ButtonAction a wizard page reports to the wizard. SetAction and asj(action) are the
/// two names its pages set it by; asj() reads it.
/// </summary>
public sealed class ActionEventArgs : EventArgs
{
    private ButtonAction action;

    public void SetAction(ButtonAction value)
    {
        this.action = value;
    }

    public void asj(ButtonAction value)
    {
        this.action = value;
    }

    public ButtonAction asj()
    {
        return this.action;
    }
}
