using System;

namespace Common.Extension
{
    public static class DateTimeExtension
    {
        /// <summary>
        /// The day as yyyy-MM-dd: the name of the day's Access file and, with its dashes made
        /// underscores, the suffix of the day's table names.
        /// </summary>
        public static string ToYMD(this DateTime time)
        {
            return time.ToString("yyyy-MM-dd");
        }
    }
}
