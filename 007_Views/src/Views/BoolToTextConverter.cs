/*
 * Turns a bound boolean into one of two resource texts for display. Any non-boolean value or any
 * target type other than string throws an exception.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Views
{
    /// <summary>
    /// Converts a boolean value to one of two texts.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(string))]
    public sealed partial class BoolToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value also fails this check, so it throws rather than being treated as false.
            if (!(value is bool))
            {
                throw new Exception(ResourceStrings.ale(-1919775179));
            }
            if (targetType != typeof(string))
            {
                throw new Exception(ResourceStrings.ale(-1919775083));
            }
            if ((bool)value)
            {
                return ResourceStrings.ale(-1919775051);
            }
            return ResourceStrings.ale(-1919775041);
        }
    }
}
