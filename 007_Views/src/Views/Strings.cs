namespace Views
{
    /// <summary>
    /// Texts of the converters' errors.
    /// </summary>
    internal static class Strings
    {
        public static string BoolToVisibilityConverter_ValueMustBeVisibility
        {
            get { return "The target type must be Visibility."; }
        }
    }
}
