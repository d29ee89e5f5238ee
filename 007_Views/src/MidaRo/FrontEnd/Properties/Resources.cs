namespace MidaRo.FrontEnd.Properties
{
    /// <summary>
    /// The front end's own texts that the table information panel of the tune editor shows (the
    /// project has no .resx for them).
    /// </summary>
    internal static class Resources
    {
        internal static string TUNE_EDITOR_TABLE_INFORMATION_VIEW_TRANSLATION_NO_LANGUAGE
        {
            get { return "Choose a language to translate the description into."; }
        }

        internal static string TUNE_EDITOR_TABLE_INFORMATION_VIEW_TRANSLATION_ERROR
        {
            get { return "The description could not be translated."; }
        }
    }
}
