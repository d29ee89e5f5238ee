using System;

/// <summary>
/// Carries the ButtonAction a wizard page reports to the wizard. Its pages set it by SetAction;
/// GetAction reads it.
/// </summary>
public sealed class ActionEventArgs : EventArgs
{
    private ButtonAction action;

    public void SetAction(ButtonAction value)
    {
        this.action = value;
    }

    public ButtonAction GetAction()
    {
        return this.action;
    }
}
