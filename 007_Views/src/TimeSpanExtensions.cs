using System;
using System.Globalization;

namespace MidaRo.Infrastructure
{
    public static class TimeSpanExtensions
    {
        /// <summary>
        /// A short text for a duration, to the second: "1 h 05 min", "3 min 20 s", "45 s".
        /// </summary>
        public static string ToFriendlyString(this TimeSpan value)
        {
            if (value < TimeSpan.Zero)
                value = TimeSpan.Zero;
            if (value.TotalHours >= 1)
                return string.Format(CultureInfo.CurrentCulture, "{0} h {1:00} min", (int)value.TotalHours, value.Minutes);
            if (value.TotalMinutes >= 1)
                return string.Format(CultureInfo.CurrentCulture, "{0} min {1:00} s", value.Minutes, value.Seconds);
            return string.Format(CultureInfo.CurrentCulture, "{0} s", value.Seconds);
        }
    }
}
