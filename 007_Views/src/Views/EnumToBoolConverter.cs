/*
 * Maps an enum value to whether it equals the member named in the converter parameter, so several
 * toggle controls can bind to one enum property, each naming its own member. ConvertBack turns a
 * checked control back into that member.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Views
{
	[ValueConversion(typeof(Enum), typeof(bool))]
	public sealed class EnumToBoolConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (parameter is string memberName)
			{
				// An undefined value, such as an unnamed flag combination, yields UnsetValue and
				// not a comparison.
				if (!Enum.IsDefined(value.GetType(), value))
				{
					return DependencyProperty.UnsetValue;
				}
				return Enum.Parse(value.GetType(), memberName).Equals(value);
			}
			return DependencyProperty.UnsetValue;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (parameter is string memberName)
			{
				// Only a checked button writes its member back; an unchecked one leaves the source.
				if (!(value is bool isChecked) || !isChecked)
				{
					return Binding.DoNothing;
				}
				return Enum.Parse(targetType, memberName);
			}
			return DependencyProperty.UnsetValue;
		}
	}
}
