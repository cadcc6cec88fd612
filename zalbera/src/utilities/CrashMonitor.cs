/*
 * Starts and stops an external monitoring executable kept in the user settings folder, pointing it
 * at the current process by name. Enable picks Launch or Close. Launch, Close and the Exited
 * handler all run under one lock and share one static process handle, so at most one monitor is
 * tracked at a time. The handle is cleared when the external process ends on its own or when Close
 * detaches it, and a later Launch can then start a new one. Failures are logged, not thrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using Caliburn.Micro;
using zalbera.app.Settings;
using Crestron.Zalbera.Common.Impl.Logger;
using Crestron.Zalbera.Presentation.Core.Utilities;

namespace zalbera.utilities
{
    public static class CrashMonitor
    {
        private const string Tag = "monitor.crashes";
        private static readonly object _sync = new object();
        /// <summary>
        /// Holds the tracked monitor process, or null when none is tracked; it is read and written
        /// only inside the lock on _sync.
        /// </summary>
        private static Process _procdump = null;

        /// <summary>
        /// Passing false stops tracking any running monitor, so one call can switch monitoring on
        /// or off from a setting.
        /// </summary>
        public static void Enable(bool launch, string args)
        {
            if (launch)
                Launch(args);
            else
                Close();
        }

        private static void Launch(string args)
        {
            // It doesn't make much sense to attach at startup as you'll probably be in half
            // the startup of the main process (which is what you really want to catch) and
            // you're more likely to hang the procdump process because of it as well.
            if (Debugger.IsAttached) return;

            lock (_sync)
            {
                // A second Launch while a monitor is tracked does nothing, so repeated calls never
                // start duplicates.
                if (_procdump != null)
                    return;

                var settings = IoC.Get<Settings>();
                // If the executable is absent, the method returns quietly and no monitor runs.
                if (!File.Exists(Path.Combine(Settings.UserSettingsPath, "procdump.exe")))
                    return;

                try
                {
                    var pname = Process.GetCurrentProcess().ProcessName;

                    // Null or blank args add no prefix. Otherwise the trimmed text gets one
                    // trailing space so it joins the fixed arguments; for example, "  x " gives "x
                    // -e -accepteula <process name>.exe".
                    if (!string.IsNullOrWhiteSpace(args))
                    {
                        args = args.Trim();
                        if (!string.IsNullOrWhiteSpace(args))
                            args += " ";
                    }

                    _procdump = new Process()
                    {
                        StartInfo = new ProcessStartInfo("procdump.exe")
                        {
                            Arguments = $"{args}-e -accepteula {pname}.exe",
                            WindowStyle = ProcessWindowStyle.Hidden,
                            WorkingDirectory = Settings.UserSettingsPath,
                            UseShellExecute = false,
                            CreateNoWindow = true,
                            RedirectStandardError = false,
                            RedirectStandardOutput = false,
                            RedirectStandardInput = false,
                        },

                        EnableRaisingEvents = true,
                    };
                    // With UseShellExecute false, the working directory is not used to find the
                    // executable, so the file name is made absolute here.
                    _procdump.StartInfo.FileName = _procdump.StartInfo.WorkingDirectory + "\\" + _procdump.StartInfo.FileName;
                    // Exited is raised only because EnableRaisingEvents is set above.
                    _procdump.Exited += OnExited;

                    Logging.WriteToLog(Log.MessageType.Warn, DateTime.Now, CrashMonitor.Tag, $"launch  {_procdump.StartInfo.FileName} {_procdump.StartInfo.Arguments}");
                    _procdump.Start();
                }
                catch (Exception e)
                {
                    Logging.WriteToLog(Log.MessageType.Error, DateTime.Now, CrashMonitor.Tag, $"launch  EXCEPTION  {e}");
                }
            }
        }

        private static void OnExited(object sender, EventArgs e)
        {
            lock (_sync)
            {
                // Close may already have detached and cleared the handle, so a late event is
                // ignored.
                if (_procdump == null)
                    return;

                Logging.WriteToLog(Log.MessageType.Warn, DateTime.Now, CrashMonitor.Tag, "triggered");

                // Clearing the handle in finally lets a later Launch start a new monitor even if
                // detaching throws.
                try { _procdump.Exited -= OnExited; }
                finally { _procdump = null; }
            }
        }

        public static void Close()
        {
            lock (_sync)
            {
                if (_procdump == null)
                    return;

                Logging.WriteToLog(Log.MessageType.Warn, DateTime.Now, CrashMonitor.Tag, "close");

                try
                {
                    // Detaching first keeps OnExited from logging a trigger for this instance.
                    // Process.Close releases the component's resources but does not end the
                    // external process.
                    _procdump.Exited -= OnExited;
                    _procdump.Close();
                }
                catch (Exception e)
                {
                    Logging.WriteToLog(Log.MessageType.Error, DateTime.Now, CrashMonitor.Tag, $"close  EXCEPTION  {e}");
                }
                finally { _procdump = null; }
            }
        }
    }
}
