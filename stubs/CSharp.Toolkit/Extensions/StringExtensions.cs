// Stand-in for CSharp.Toolkit's string extensions (the library is not served by any registry).
namespace CSharp.Toolkit.Extensions
{
    using System;
    using System.Collections.Generic;

    public static class StringExtensions
    {
        /// <summary>
        /// Joins the items with the separator; ", " when none is given.
        /// </summary>
        public static string Concatenate(this IEnumerable<string> items, string separator = ", ")
        {
            return items == null ? string.Empty : string.Join(separator, items);
        }

        /// <summary>
        /// Whether the text holds the value, ignoring case when asked.
        /// </summary>
        public static bool Contains(this string text, string value, bool ignoreCase)
        {
            return text.IndexOf(value, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) >= 0;
        }

        /// <summary>
        /// The text after the last occurrence of the character, or the whole string without one.
        /// </summary>
        public static string LastOf(this string text, char c)
        {
            var index = text.LastIndexOf(c);
            return index < 0 ? text : text.Substring(index + 1);
        }

        /// <summary>
        /// Drops the last occurrence of the value; the string is unchanged without one.
        /// </summary>
        public static string RemoveLastOf(this string text, string value)
        {
            var index = text.LastIndexOf(value, StringComparison.Ordinal);
            return index < 0 ? text : text.Remove(index, value.Length);
        }

        /// <summary>
        /// Replaces the text after the last occurrence of the character (or the whole string
        /// without one) with the replacement.
        /// </summary>
        public static string ReplaceLastOf(this string text, char c, string replacement)
        {
            var index = text.LastIndexOf(c);
            return text.Substring(0, index + 1) + replacement;
        }

        /// <summary>
        /// Parses the enum member by name or value, ignoring case.
        /// </summary>
        public static T ToEnum<T>(this string text) where T : struct
        {
            return (T)Enum.Parse(typeof(T), text, true);
        }
    }
}
