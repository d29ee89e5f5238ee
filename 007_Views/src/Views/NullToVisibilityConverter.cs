/*
 * Converts a bound value to Visibility: non-null shows, null hides. The parameter "INVERTED" swaps
 * the two cases, and "NOTHIDDEN" uses Hidden rather than Collapsed for the hidden case.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Views
{
    [ValueConversion(typeof(object), typeof(Visibility))]
    public sealed partial class NullToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any target type other than Visibility throws.
            if (targetType != typeof(Visibility))
                throw new Exception(Strings.BoolToVisibilityConverter_ValueMustBeVisibility);

            bool isVisible = (value != null);

            var stringParam = parameter as string;
            // The parameter holds one string, so with INVERTED the hidden case is always
            // Collapsed, never Hidden.
            bool isInverted = stringParam == "INVERTED";

            if (isInverted)
                isVisible = !isVisible;

            if (isVisible)
                return System.Windows.Visibility.Visible;
            else if (stringParam == "NOTHIDDEN")
                return System.Windows.Visibility.Hidden;
            else
                return System.Windows.Visibility.Collapsed;
        }
    }
}
