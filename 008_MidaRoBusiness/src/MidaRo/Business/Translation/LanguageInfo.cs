namespace MidaRo.Business.Translation
{
    /// <summary>
    /// A language the translation service translates into.
    /// </summary>
    public class LanguageInfo
    {
        /// <summary>
        /// The language of the program's own texts.
        /// </summary>
        public const string EnglishCode = "en";

        public LanguageInfo(string code, string name)
        {
            Code = code;
            Name = name;
        }

        public string Code { get; private set; }

        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
