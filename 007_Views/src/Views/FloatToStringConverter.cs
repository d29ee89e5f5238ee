/*
 * One-way converter for showing a float as text, where a NaN value appears as a blank field.
 */
using System;

using System.Globalization;

using System.Windows;

using System.Windows.Data;



namespace Views
{

    /// <summary>

    /// Converter that translates a Float.NaN value to String.Empty

    /// </summary>

    public sealed class FloatToStringConverter : IValueConverter

    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)

        {

            // Null, a non-float value or a non-string target throws NotSupportedException.
            if (value is float &&

                targetType == typeof(String))

            {

                // Example: 2.5f gives its ToString() text such as "2.5", while float.NaN gives an
                // empty string; the culture argument is not used.
                return float.IsNaN((float)value) ?

                    string.Empty :

                    value.ToString();

            }

            else

                throw new NotSupportedException();

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)

        {

            throw new NotSupportedException();

        }

    }

}
