/*
 * Maps a bool to Visibility inversely for one-way bindings: false gives Visible and true gives
 * Collapsed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Views
{
	public sealed class InverseBoolToVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Null or any non-bool value throws rather than falling back to a default visibility.
			if (!(value is bool flag))
			{
				throw new ArgumentException("Value must be of type Boolean.");
			}
			if (targetType != typeof(Visibility))
			{
				throw new ArgumentException("Target Type must be of type Visibility.");
			}
			return (!flag) ? Visibility.Visible : Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
