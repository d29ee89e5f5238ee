/*
 * Gives view models change notification and column-based validation: derived classes list required
 * and validated property names, the indexer checks one column at a time, and IsValid asks the
 * indexer about every listed column. Required checks read the property by reflection, so each
 * listed name must match a public property of the runtime type.
 */
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace MidaRo.FrontEnd.Common
{
    partial class BaseViewModel : INotifyPropertyChanged, IDataErrorInfo
    {
        #region Wpf issues

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copying the event into a local means a handler removed between the null check and
            // the call cannot leave a null delegate to invoke.
            var handler = PropertyChanged;
            if(handler !=null)
            {
                var ev = new PropertyChangedEventArgs(propertyName);
                handler(this,ev);
            }
        }
        #endregion

        #region IDataErrorInfo implementation

        protected virtual IEnumerable<string> RequiredColumns
        {
            get { return Enumerable.Empty<string>(); }
        }

        protected virtual IEnumerable<string> ValidatedColumns
        {
            get { return Enumerable.Empty<string>(); }
        }

        public bool IsValid
        {
            get
            { 
                // Valid only when no listed column yields a message; with both lists empty this is
                // true.
                return RequiredColumns.Concat(ValidatedColumns).All(c => this[c] == null);
            }
        }

        public string this[string columnName]
        {
            get 
            {
                string result = null;
                // The required check runs first, and validation runs only if it passed, so an
                // empty required field reports just the required message.
                if (RequiredColumns.Contains(columnName))
                {
                    result = CheckRequired(columnName);
                }
                if (result == null && ValidatedColumns.Contains(columnName))
                {
                    result = ValidateColumn(columnName);
                }
                return result;
            }
        }

        private string CheckRequired(string columnName)
        {
            object value = null;
            var isInvalid = false;
            var property = this.GetType().GetProperty(columnName);
            value = property.GetValue(this, null);
            // Strings count as missing when null or empty, other types only when null, so an int
            // holding zero is present.
            if (property.PropertyType == typeof(string))
            {
                if (string.IsNullOrEmpty(value as string))
                {
                    isInvalid = true;
                }
            }
            else
            {
                if (value == null)
                {
                    isInvalid = true;
                }
            }

            if (isInvalid)
            {
                return columnName + " is required.";
            }

            return null;
        }

        /// <summary>
        /// Derived classes return an error text for a column here, or null when it passes.
        /// </summary>
        protected virtual string ValidateColumn(string columnName)
        {
            return null;
        }
        #endregion
    }
}
