using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using GalaSoft.MvvmLight;

namespace MidaRo.FrontEnd
{
    /// <summary>
    /// View model of a form: the properties listed in RequiredColumns must hold a value (a string
    /// must not be empty), WPF reads the errors through IDataErrorInfo, and IsValid is true when
    /// none is missing.
    /// </summary>
    internal abstract class FormViewModelBase : ViewModelBase, IDataErrorInfo
    {
        protected virtual IEnumerable<string> RequiredColumns
        {
            get { return Enumerable.Empty<string>(); }
        }

        public bool IsValid
        {
            get { return RequiredColumns.All(column => this[column] == null); }
        }

        public string Error
        {
            get { return RequiredColumns.Select(column => this[column]).FirstOrDefault(error => error != null); }
        }

        public string this[string columnName]
        {
            get
            {
                if (!RequiredColumns.Contains(columnName))
                    return null;
                object value = GetType().GetProperty(columnName).GetValue(this, null);
                bool missing = value is string text ? string.IsNullOrEmpty(text) : value == null;
                return missing ? columnName + " is required." : null;
            }
        }

        /// <summary>
        /// Sets the property and has the named property validated again (its error is read anew
        /// and IsValid follows).
        /// </summary>
        protected bool Set<T>(ref T field, T newValue, string validateProperty, [CallerMemberName] string propertyName = null)
        {
            if (!Set(propertyName, ref field, newValue))
                return false;
            if (validateProperty != propertyName)
                RaisePropertyChanged(validateProperty);
            RaisePropertyChanged(nameof(IsValid));
            return true;
        }
    }
}
