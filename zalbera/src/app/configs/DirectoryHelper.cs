namespace zalbera.app.configs
{
  using System;
  using System.IO;

    /// <summary>
    /// Provides the ZalbeRa application data directories.
    /// </summary>
    internal static class DirectoryHelper
    {
        #region Methods

        /// <summary>
        /// Gets the ~/Users/{User}/AppData/Roaming/Crestron/ZalbeRa directory
        /// </summary>
        internal static String GetUserZalbeRaDirectory()
        {
            var pathLocal = GetCrestronZalbeRaPath(GetAppDataSpecialPath());
            return pathLocal;
        }

        /// <summary>
        /// Gets the ~/ProgramData/Crestron/ZalbeRa directory
        /// </summary>
        internal static String GetSystemZalbeRaDirectory()
        {
            var pathGlobal = GetCrestronZalbeRaPath(GetCommonAppDataSpecialPath());
            return pathGlobal;
        }

        private static String GetAppDataSpecialPath()
        {
            // The per-user roaming application data folder of the current user.
            var directory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            return directory;
        }

        private static String GetCommonAppDataSpecialPath()
        {
            // The machine-wide application data folder shared by all users.
            var directory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            return directory;
        }

        /// <summary>
        /// Appends Crestron\ZalbeRa to the base folder, for example C:\ProgramData becomes
        /// C:\ProgramData\Crestron\ZalbeRa. The directory is not created here.
        /// </summary>
        private static String GetCrestronZalbeRaPath(String pathUser)
        {
            var path = Path.Combine(Path.Combine(pathUser, "Crestron"), "ZalbeRa");
            return path;
        }

    #endregion
  }
}
