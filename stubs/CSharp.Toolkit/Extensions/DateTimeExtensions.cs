// Stand-in for CSharp.Toolkit's DateTime extensions (the library is not served by any registry).
namespace CSharp.Toolkit.Extensions
{
    using System;
    using System.Globalization;

    public static class DateTimeExtensions
    {
        /// <summary>
        /// Date and time to the millisecond, the same in every culture.
        /// </summary>
        public static string ToTimestamp(this DateTime time)
        {
            return time.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }
    }
}
