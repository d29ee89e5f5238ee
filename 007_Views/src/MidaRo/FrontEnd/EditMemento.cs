using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MidaRo.FrontEnd
{
    /// <summary>
    /// The values of an object's public read-write properties when the memento was made; Restore
    /// writes them back (an edit that is cancelled).
    /// </summary>
    internal sealed class EditMemento<T>
    {
        private readonly Dictionary<PropertyInfo, object> values;

        public EditMemento(T source)
        {
            values = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(property => property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0
                    && property.GetSetMethod() != null)
                .ToDictionary(property => property, property => property.GetValue(source, null));
        }

        /// <summary>True when no value was recorded.</summary>
        public bool IsEmpty()
        {
            return values.Count == 0;
        }

        public void Restore(T target)
        {
            foreach (KeyValuePair<PropertyInfo, object> value in values)
                value.Key.SetValue(target, value.Value, null);
        }
    }
}
