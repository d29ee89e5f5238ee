using System.Linq;

namespace MidaRo.FrontEnd.Common
{
    partial class BaseViewModel
    {
        /// <summary>The first error of the checked columns, or null when the object is valid.</summary>
        public string Error
        {
            get { return RequiredColumns.Concat(ValidatedColumns).Select(c => this[c]).FirstOrDefault(e => e != null); }
        }
    }
}
