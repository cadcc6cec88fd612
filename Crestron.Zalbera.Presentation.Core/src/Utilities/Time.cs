using System;
using System.Diagnostics;
using System.Globalization;

namespace Crestron.Zalbera.Presentation.Core.Utilities
{
    /// <summary>
    /// Process-wide clock started on first use of the class; Elapsed measures from then, not from
    /// process start.
    /// </summary>
    public static class Time
    {
        public static readonly Stopwatch Clock = Stopwatch.StartNew();

        public static TimeSpan Elapsed
        {
            get { return Clock.Elapsed; }
        }

        /// <summary>
        /// Captured once at type initialization and public and writable.
        /// </summary>
        public static DateTime Timestamp = DateTime.Now;

        public static string ToUsEnglish(this DateTime timestamp)
        {
            // Local times include the offset via "zz", e.g. "+02"; UTC times omit it but keep the AM/PM
            // marker.
            return timestamp.ToString(timestamp.Kind == DateTimeKind.Utc ? "dddd, yyyy-MMM-dd hh:mm:ss tt" : "dddd, yyyy-MMM-dd hh:mm:ss tt zz", new CultureInfo("en-US"));
        }
    }
}
