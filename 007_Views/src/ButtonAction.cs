/// <summary>
/// What a wizard page's button asked for; the wizard keeps the last one (WizardWindow.GetChosenAction)
/// and DialogService acts on FlashingWindow, RestoreWindow and ReflashWindow.
/// </summary>
public enum ButtonAction
{
    None,
    FlashingWindow,
    RestoreWindow,
    ReflashWindow,
    Continue,
    Cancel,
    Yes,
    No,
    Abort,
    Primary,
    Secondary
}
