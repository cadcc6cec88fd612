using System.IO;
using System.Reflection;

namespace zalbera.utilities
{
    /// <summary>
    /// Where the installed program lies, so a restart can start it again.
    /// </summary>
    public static class InstallerHelper
    {
        /// <summary>
        /// The folder of the running program.
        /// </summary>
        public static string InitializePath()
        {
            var entry = Assembly.GetEntryAssembly();
            return entry == null ? "" : Path.GetDirectoryName(entry.Location);
        }

        /// <summary>
        /// The file name of the running program; empty when there is none.
        /// </summary>
        public static string InitializeFileName()
        {
            var entry = Assembly.GetEntryAssembly();
            return entry == null ? "" : Path.GetFileName(entry.Location);
        }
    }
}
