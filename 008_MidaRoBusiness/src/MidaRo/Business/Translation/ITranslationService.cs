using System.Collections.Generic;
using System.Threading.Tasks;

namespace MidaRo.Business.Translation
{
    public interface ITranslationService
    {
        Task<IEnumerable<LanguageInfo>> GetSupportedLanguages();

        /// <summary>
        /// The texts in the language with the code, in the same order.
        /// </summary>
        Task<IEnumerable<string>> Translate(string[] texts, string code);
    }
}
