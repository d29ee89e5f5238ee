/*
 * One-way WPF binding converter from a bool to a Visibility; converting back is unsupported.
 */
using System;

using System.Globalization;

using System.Windows.Data;

using System.Windows;



namespace Views
{

    /// <summary>

    /// Converts a bool true to visible and false to hidden

    /// </summary>

    sealed class BoolToVisibleOrHiddenConverter : IValueConverter

    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)

        {

            // The target is checked before the value, so a wrong target type is reported even when
            // the value is also wrong.
            if (targetType != typeof(Visibility))

                throw new InvalidOperationException(StringTable.ale(-1919761737));



            if (!(value is bool))

                throw new InvalidOperationException(StringTable.ale(-1919775257));



            // Hidden, unlike Collapsed, keeps the element's layout space, so false leaves a gap
            // rather than shifting neighbours.
            return (bool)value ? Visibility.Visible : Visibility.Hidden;

        }



        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>

            throw new NotSupportedException();

    }

}
