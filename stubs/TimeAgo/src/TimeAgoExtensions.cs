// Stand-in for the TimeAgo package (its DateTime extension, which is not served): it hands on to
// the served Humanizer package, which words the time between a date and now ("2 days ago").
using System;
using Humanizer;

namespace TimeAgo
{
    public static class TimeAgoExtensions
    {
        /// <summary>
        /// How long ago the date was, in words; a UTC date is compared with the UTC clock, any
        /// other with the local clock.
        /// </summary>
        public static string TimeAgo(this DateTime dateTime)
        {
            return dateTime.Humanize(dateTime.Kind == DateTimeKind.Utc);
        }
    }
}
