using MidaRo.Business.Translation;

namespace MidaRo.FrontEnd.TuneEditor
{
    /// <summary>
    /// Sent when the user picks the language that table descriptions are translated into.
    /// </summary>
    internal class LanguageChangedMessage
    {
        public LanguageInfo SelectedLanguage { get; set; }
    }
}
