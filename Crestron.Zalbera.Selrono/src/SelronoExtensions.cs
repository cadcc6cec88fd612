/*
 * Splits a display name of the form "twelve hex digits, then @, then a name" into its MAC and name
 * parts. If the input has no such prefix, the whole input is returned as the name.
 */
namespace Crestron.Zalbera.Selrono
{
    using System.Text.RegularExpressions;

    public static class SelronoExtensions
    {
        private static readonly Regex DeviceNameExpression = new Regex("^(?<mac>[0-9a-fA-F]{12})@(?<hostname>.*)?", RegexOptions.IgnoreCase);

        public static void ParseDeviceName(this string input, out string mac, out string name)
        {
            mac = string.Empty;
            name = input;

            // A null input makes Matches throw. The empty catch swallows it, leaving mac empty and
            // name null.
            try
            {
                var matches = DeviceNameExpression.Matches(input);

                if(matches.Count <= 0)
                {
                    return;
                }

                var first = matches[0];

                mac = first.Groups["mac"].Value;
                // Example: "AABBCCDDEEFF@Room" yields "AABBCCDDEEFF" and "Room"; "AABBCCDDEEFF@"
                // yields an empty name.
                name = first.Groups["hostname"].Value;
            }
            catch
            {
            }

            return;
        }
    }
}
