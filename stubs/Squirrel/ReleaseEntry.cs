// Stand-in for Squirrel's ReleaseEntry: one line of a RELEASES file, "<SHA1> <file name> <size>", the
// file name being "<id>-<version>-full.nupkg" or "<id>-<version>-delta.nupkg".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using NuGet;

namespace Squirrel
{
    public class ReleaseEntry
    {
        private static readonly Regex EntryRegex = new Regex(@"^([0-9a-fA-F]{40})\s+(\S+)\s+(\d+)\s*$");
        private static readonly Regex FileRegex = new Regex(@"^(?<id>.+?)-(?<version>\d+(\.\d+){0,3}(-[0-9A-Za-z.]+?)??)(-(?<kind>full|delta))?\.nupkg$", RegexOptions.IgnoreCase);

        public ReleaseEntry(string sha1, string filename, long filesize)
        {
            var match = FileRegex.Match(filename);
            if (!match.Success)
                throw new FormatException("Not a release package name: " + filename);

            SHA1 = sha1;
            Filename = filename;
            Filesize = filesize;
            Version = SemanticVersion.Parse(match.Groups["version"].Value);
            IsDelta = string.Equals(match.Groups["kind"].Value, "delta", StringComparison.OrdinalIgnoreCase);
        }

        public string SHA1 { get; }

        public string Filename { get; }

        public long Filesize { get; }

        public SemanticVersion Version { get; }

        public bool IsDelta { get; }

        /// <summary>
        /// One entry a non-empty line; a line that is not an entry throws.
        /// </summary>
        public static ReleaseEntry ParseReleaseEntry(string entry)
        {
            var match = EntryRegex.Match(entry.Trim());
            if (!match.Success)
                throw new FormatException("Not a release entry: " + entry);

            return new ReleaseEntry(match.Groups[1].Value, match.Groups[2].Value, long.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture));
        }

        public static IEnumerable<ReleaseEntry> ParseReleaseFile(string fileContents)
        {
            if (string.IsNullOrWhiteSpace(fileContents))
                return new ReleaseEntry[0];

            return fileContents.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .Select(ParseReleaseEntry)
                .ToList();
        }

        public string EntryAsString
        {
            get { return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", SHA1, Filename, Filesize); }
        }

        public override string ToString()
        {
            return Filename;
        }
    }
}
