// Stand-in for CSharp.Toolkit's VersionInfo (the library is not served by any registry): a dotted
// number ("1.2.10", "10.0.0.9") compared part by part as numbers, missing parts counting as 0.
namespace CSharp.Toolkit.Common
{
    using System;
    using System.Linq;

    public class VersionInfo
    {
        private readonly long[] _parts;

        /// <summary>
        /// Each part counts by its leading digits ("3-beta" is 3); a null or empty text is 0.
        /// </summary>
        public VersionInfo(string version)
        {
            _parts = (version ?? string.Empty).Split('.')
                .Select(x => new string(x.Trim().TakeWhile(char.IsDigit).ToArray()))
                .Select(x => x.Length == 0 ? 0L : long.Parse(x))
                .ToArray();
        }

        public static bool operator <(VersionInfo x, VersionInfo y)
        {
            return Compare(x, y) < 0;
        }

        public static bool operator >(VersionInfo x, VersionInfo y)
        {
            return Compare(x, y) > 0;
        }

        private static int Compare(VersionInfo x, VersionInfo y)
        {
            var count = Math.Max(x._parts.Length, y._parts.Length);
            for (var i = 0; i < count; i++)
            {
                var a = i < x._parts.Length ? x._parts[i] : 0;
                var b = i < y._parts.Length ? y._parts[i] : 0;
                if (a != b)
                    return a.CompareTo(b);
            }
            return 0;
        }
    }
}
