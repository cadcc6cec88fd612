using System;
using System.Diagnostics;
using System.IO;
using Crestron.Zalbera.Common.Interfaces.Peripheral;
using Crestron.Zalbera.Peripheral.AVAdapter;
using Crestron.Zalbera.Peripheral.Public;

namespace zalbera.utilities
{
    /// <summary>
    /// Gives the app its conferencing peripherals manager (WCManager) and tells whether the
    /// peripheral host installed beside the AV adapter, which starts it, is recent enough.
    /// </summary>
    public class PeripheralWrapper
    {
        private const string HostFileName = "Crestron.Zalbera.PeripheralHost.exe";

        public IWCManager Instance { get; private set; }

        /// <summary>
        /// False, and no manager, when no peripheral host is installed.
        /// </summary>
        public bool Initialize()
        {
            if (Version == null)
                return false;

            Instance = new WCManager();
            return true;
        }

        /// <summary>
        /// The file version of the installed peripheral host; null when there is none.
        /// </summary>
        public static string Version
        {
            get
            {
                var path = Path.Combine(Path.GetDirectoryName(typeof(AVAdapter).Assembly.Location), HostFileName);
                return File.Exists(path) ? FileVersionInfo.GetVersionInfo(path).FileVersion ?? "0.0.0.0" : null;
            }
        }

        /// <summary>
        /// The installed host is at least as new as the AV adapter that talks to it.
        /// </summary>
        public static bool PHostMinVerMet
        {
            get
            {
                return System.Version.TryParse(Version, out var version)
                    && version >= typeof(AVAdapter).Assembly.GetName().Version;
            }
        }

        /// <summary>
        /// A host is installed, whatever its version.
        /// </summary>
        public static bool PHostPartialLoad
        {
            get { return Version != null; }
        }
    }
}
