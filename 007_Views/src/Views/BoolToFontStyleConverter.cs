/*
 * Maps a bool to a font style for one-way WPF bindings: true gives italic and false gives normal.
 */
using System;

using System.Globalization;

using System.Windows;

using System.Windows.Data;



namespace Views
{
    [ValueConversion(typeof(bool), typeof(FontStyle))]
    public sealed class BoolToFontStyleConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)

        {

            // Null or non-bool input throws, as does any target other than FontStyle, so a
            // misbound property fails at once.
            if (!(value is bool))

                throw new Exception(StringTable.ale(-1919775179));



            if (targetType != typeof(FontStyle))

                throw new Exception(StringTable.ale(-1919775026));



            return ((bool)value) ? FontStyles.Italic : FontStyles.Normal;

        }



        public object ConvertBack(object value, Type targetType,

            object parameter, CultureInfo culture) =>

            throw new NotSupportedException();

    }

}
