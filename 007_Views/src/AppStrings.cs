/// <summary>
/// Texts of the front end's own dialogs.
/// </summary>
internal static class AppStrings
{
    public static string DialogWindowProgressCancelMsg
    {
        get { return "Do you want to cancel the operation in progress?"; }
    }

    public static string DialogWindowProgressCancelTitle
    {
        get { return "Cancel"; }
    }
}
