using System;
using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Views
{
    /// <summary>
    /// Shows an element only when the bound list has items.
    /// </summary>
    [ValueConversion(typeof(IList), typeof(Visibility))]
    public sealed partial class VisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Maps a bound list to a Visibility, so that an element shows only while the list has
        /// items. Any non-null value that is not a list, or any target type other than Visibility,
        /// throws ArgumentException.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is IList) && value != null)
            {
                throw new ArgumentException(ResourceStrings.ale(-1919775388));
            }
            if (targetType != typeof(Visibility))
            {
                throw new ArgumentException(ResourceStrings.ale(-1919774912));
            }
            // Null and a list with Count 0 both give Collapsed, which also frees the element's
            // layout space.
            if (value == null || ((IList)value).Count == 0)
            {
                return Visibility.Collapsed;
            }
            return Visibility.Visible;
        }
    }
}
