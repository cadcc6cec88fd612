using System;
using System.IO;
using System.Reflection;

namespace Crestron.Zalbera.Presentation.Core.Utilities
{
    /// <summary>
    ///     Helper to read build information of the host assembly.
    /// </summary>
    public static class BuildSystem
    {
        private static string _copyright;
        private static string _description;
        private static DateTime? _timestampUtc;
        private static DateTime? _timestampLocal;

        /// <summary>
        ///     Build package format.
        /// </summary>
        /// <param name="major">The major.</param>
        /// <param name="minor">The minor.</param>
        /// <param name="build">The build.</param>
        /// <param name="revision">The revision.</param>
        public static string ToString(int major, int minor, int build, int revision) { return string.Format("{0}.{1}.{2}.{3}", major, minor, build, revision); }

        public static string FullVersion
        {
            // The output has the form "major.minor.build.revision type [utc timestamp]". Building
            // it reads the assembly file the first time.
            get { return string.Format("{0} {1} [{2}]", Version, Type, TimestampUtc.ToUsEnglish()); }
        }

        public static string Version { get {return ToString(Major, Minor, Build, Revision);} }

        /// <summary>
        ///     Get host assembly (the program's, now that this class lives in a library).
        /// </summary>
        public static System.Reflection.Assembly Host { get { return System.Reflection.Assembly.GetEntryAssembly() ?? System.Reflection.Assembly.GetExecutingAssembly(); } }

        /// <summary>
        ///     Get Major identification number.
        /// </summary>
        public static int Major { get { return Host.GetName().Version.Major; } }
        /// <summary>
        ///     Get Minor identification number.
        /// </summary>
        public static int Minor { get { return Host.GetName().Version.Minor; } }
        /// <summary>
        ///     Gets the Build identification number.
        /// </summary>
        public static int Build { get { return Host.GetName().Version.Build; } }
        /// <summary>
        ///     Gets the Revision identification number.
        /// </summary>
        public static int Revision { get { return Host.GetName().Version.Revision; } }

        /// <summary>
        ///     Gets the copyright.
        /// </summary>
        public static string Copyright
        {
	        get
	        {
                // The attribute lookup repeats on every call while the cached value is null or
                // whitespace, so an empty attribute is never cached.
                if (string.IsNullOrWhiteSpace(_copyright))
                {
                    var a = Host.GetCustomAttribute(typeof(System.Reflection.AssemblyCopyrightAttribute)) as System.Reflection.AssemblyCopyrightAttribute;
                    if (a != null) _copyright = a.Copyright;
                }
		        return _copyright;
	        }
        }

        /// <summary>
        ///     Gets the description.
        /// </summary>
        public static string Description
        {
	        get
	        {
		        if (string.IsNullOrWhiteSpace(_description))
                {
                    var a = Host.GetCustomAttribute(typeof(System.Reflection.AssemblyDescriptionAttribute)) as System.Reflection.AssemblyDescriptionAttribute;
                    if (a != null) _description = a.Description;
                }
		        return _description;
	        }
        }

        /// <summary>
        ///     Gets the type of the compiler configuration
        ///     (debug, release).
        /// </summary>
        /// <value>The type.</value>
        public static string Type
        {
            get { return new System.Resources.ResourceManager(Host.GetName().Name + ".Properties.Resources", Host).GetString("app_version_release"); }
        }
        
        public static string TimestampView
        {
            get { return TimestampLocal.ToString(System.Globalization.CultureInfo.CurrentCulture); } 
        }

        /// <summary>
        ///     A time as the updater shows it (its last check), in the current culture.
        /// </summary>
        public static string ToCultureFormat(DateTime timestamp)
        {
            return timestamp.ToString(System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>
        ///     Gets the build timestamp (local time).
        /// </summary>
        public static DateTime TimestampLocal
        {
            get
            {
                // This is derived from the cached UTC stamp using the time zone in effect on first
                // access, and is not recomputed later.
                if (!_timestampLocal.HasValue)
                    _timestampLocal = TimestampUtc.ToLocalTime();

                return _timestampLocal.Value;
            }
        }

        /// <summary>
        ///     Gets the build timestamp (UTC).
        /// </summary>
        public static DateTime TimestampUtc
        {
            get
            {
                // The stamp is read from disk once and cached for the process lifetime. The first
                // access opens the host file and may throw if it cannot be read.
                if (!_timestampUtc.HasValue)
                {
                    var utc = GetTimestamp(Host.Location);
                    _timestampUtc = utc;
                }
                return _timestampUtc.Value;
            }
        }

        /// <summary>
        /// Gets the timestamp for the given file (options are assembly dll or exe).
        /// </summary>
        /// <param name="filepath">The filepath.</param>
        public static DateTime GetTimestamp(string filepath)
        {
            // Only the first 2048 bytes are read. The PE header and its timestamp must lie inside
            // that span, or the conversions below index out of range.
            var data = new byte[2048];
            using (var stream = new FileStream(filepath, FileMode.Open, FileAccess.Read))
            {
                // A single Read call may return fewer bytes than requested, and its return value
                // is not checked here.
                stream.Read(data, 0, 2048);
                stream.Close();
            }

            // Offset 60 of a PE file holds the file offset of the PE header. The linker timestamp
            // sits 8 bytes past that offset.
            int i = BitConverter.ToInt32(data, PeFormat.HeaderOffset);
            // The timestamp is a 32-bit count of seconds since 1970-01-01 UTC.
            int s = BitConverter.ToInt32(data, i + PeFormat.LinkerTimestampOffset);

            var dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return  dt.AddSeconds(s);
        }
        
        private static class PeFormat
        {
            public const int HeaderOffset = 60;
            public const int LinkerTimestampOffset = 8;
        }
    }
}
