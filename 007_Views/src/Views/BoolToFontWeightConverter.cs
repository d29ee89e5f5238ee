using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Views
{
	/// <summary>
	/// True gives bold, false normal: the tune grid marks a cell that differs from the compared
	/// tune. One-way only.
	/// </summary>
	[ValueConversion(typeof(bool), typeof(FontWeight))]
	public sealed class BoolToFontWeightConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (!(value is bool flag))
			{
				throw new ArgumentException("Value must be of type Boolean.");
			}
			return flag ? FontWeights.Bold : FontWeights.Normal;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
