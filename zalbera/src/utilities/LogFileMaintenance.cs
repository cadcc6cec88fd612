/*
 * Deletes old application log files from the user settings folder and from a subfolder under it.
 * CleanUp runs under a lock, checks that each folder exists and passes it to CleanUpLogFiles. That
 * method selects *.log files whose lowercased path contains the name prefix and whose last write
 * time is more than MonthsCutOffTime months in the past. Errors are logged, not rethrown.
 */
using System;
using System.IO;
using System.Linq;
using Crestron.Zalbera.Common.Impl.Logger;

namespace zalbera.utilities
{
    public static class LogFileMaintenance
    {
        private static readonly object _sync = new object();

        private const string Tag = "LogFileMaintenance.FileMaintenance";

        static string LogFileExtension = "*.log";
        static string ZalbeRaLogFileName = "zalbera_".ToLower();
        static string _zalbeRaPeripheralWCLogsDir = "wc-logs";

        public static void CleanUp(string userSettingsPath)
        {
            lock (_sync)
            {
                try
                {
                    // Stores the combined subfolder path back in the same static field, which the
                    // Exists check below then reads.
                    _zalbeRaPeripheralWCLogsDir = Path.Combine(userSettingsPath, _zalbeRaPeripheralWCLogsDir);
                    if (Directory.Exists(userSettingsPath))
                    {
                        CleanUpLogFiles(userSettingsPath);
                    }
                    else
                    {
                        Log.Error(LogFileMaintenance.Tag, "LogFile Maintenance Invalid folder path");
                    }
                    if (Directory.Exists(_zalbeRaPeripheralWCLogsDir))
                    {
                        CleanUpLogFiles(_zalbeRaPeripheralWCLogsDir);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(LogFileMaintenance.Tag, "LogFileMaintenance.CleanUp  EXCEPTION  {0}", e);
                }
            }
        }

        /// <summary>
        /// Negative month offset passed to AddMonths. At -1, a run on 15 March uses a cutoff of 15
        /// February, and files last written before that are deleted.
        /// </summary>
        static int MonthsCutOffTime = -1;

        static private void CleanUpLogFiles(string LogFilePath)
        {
            var fileWithDate = Directory.GetFiles(LogFilePath, LogFileExtension)  // Getting Text files
                                .Select(p => new { Path = p.ToLower(), Date = File.GetLastWriteTime(p) });

            var oldfiles = from f in fileWithDate
                           where f.Date < DateTime.Now.AddMonths(MonthsCutOffTime) && f.Path.Contains(ZalbeRaLogFileName)
                           select f;

            foreach (var file in oldfiles)
            {
                try
                {
                    // Each delete has its own catch, so one locked or missing file does not stop
                    // the rest. The path is lowercased but still resolves on the case-insensitive
                    // Windows file system.
                    File.Delete(file.Path);
                    Log.Info(LogFileMaintenance.Tag, "Removing old log file:  {0}", file);
                }
                catch
                {
                    Log.Error(LogFileMaintenance.Tag, "Unable to remove old log file:  {0}", file);
                }
            }
        }
    }
}
