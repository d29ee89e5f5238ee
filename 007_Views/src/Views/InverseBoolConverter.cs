/*
 * Negates a bool in both binding directions, so true shows as false and an edited false writes
 * back true.
 */
using System;

using System.Globalization;

using System.Windows.Data;



namespace Views
{
    [ValueConversion(typeof(bool), typeof(bool))]
    public sealed class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            if (!(value is bool))

                throw new ArgumentException(StringTable.ale(-1919775179));



            // Nullable bool targets are accepted here, as for bool? properties such as
            // ToggleButton.IsChecked; ConvertBack accepts only a plain bool target.
            if (targetType != typeof(bool) &&

                targetType != typeof(bool?))

                throw new ArgumentException(StringTable.ale(-1919775458));



            return !(bool)value;

        }



        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)

        {

            // A boxed bool? is either null or a boxed bool, so in practice only a non-null bool
            // passes this check.
            if (!(value is bool) &&

                !(value is bool?))

            {

                throw new ArgumentException(StringTable.ale(-1919775291));

            }



            if (targetType != typeof(bool))

                throw new ArgumentException(StringTable.ale(-1919775596));



            return !(bool)value;

        }

    }

}
