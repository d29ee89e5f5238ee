/*
 * Turns a bool into a WPF Visibility for one-way bindings: true gives Visible, false gives
 * Collapsed, and the converter parameter can invert the input or choose Hidden instead.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Views
{
	[ValueConversion(typeof(bool), typeof(Visibility))]
	public sealed class BoolToVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (!(value is bool flag))
			{
				throw new Exception("Value Input Must be a bool");
			}
			if (targetType != typeof(Visibility))
			{
				throw new Exception("Target Output Must be of type System.Visibility");
			}
			string text = parameter as string;
			if (text == "inverse")
			{
				flag = !flag;
			}
			if (flag)
			{
				return Visibility.Visible;
			}
			// The parameter holds a single word, so "inverse" and "invisible" can't be combined,
			// and an inverted false always ends as Collapsed.
			return text == "invisible" ? Visibility.Hidden : Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return DependencyProperty.UnsetValue;
		}
	}
}
