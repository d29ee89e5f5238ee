using System;
using System.Globalization;

namespace Views
{
    public sealed partial class BoolToTextConverter
    {
        /// <summary>The text of either state gives that state back; any other value throws.</summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (Equals(value, ResourceStrings.ale(-1919775051)))
                return true;
            if (Equals(value, ResourceStrings.ale(-1919775041)))
                return false;
            throw new NotSupportedException();
        }
    }

    public sealed partial class VisibilityConverter
    {
        /// <summary>A visibility cannot give the list back.</summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public sealed partial class NullToVisibilityConverter
    {
        /// <summary>A visibility cannot give the object back.</summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
