using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using MidaRo.Business.Data;

namespace MidaRo.Business.Translation
{
    /// <summary>
    /// The online translation service, which translates the program's English texts.
    /// </summary>
    public class TranslationService : ITranslationService
    {
        public const string FailedMessage = "The translation service could not be reached.";

        public async Task<IEnumerable<LanguageInfo>> GetSupportedLanguages()
        {
            XElement languages = await OnlineService.GetXmlAsync("translate/languages", FailedMessage).ConfigureAwait(false);
            return languages.Elements("Language").Select(l => new LanguageInfo((string)l.Attribute("Code"), (string)l.Attribute("Name"))).ToArray();
        }

        public async Task<IEnumerable<string>> Translate(string[] texts, string code)
        {
            var request = new XElement("Texts", texts.Select(t => new XElement("Text", t)));
            XElement translated = await OnlineService.PostXmlAsync("translate?to=" + Uri.EscapeDataString(code), request, FailedMessage).ConfigureAwait(false);
            return translated.Elements("Text").Select(t => t.Value).ToArray();
        }
    }
}
