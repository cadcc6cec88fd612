using System;
using Crestron.Zalbera.Common.Impl.Logger;

namespace Crestron.Zalbera.Presentation.Core.Utilities
{
    /// <summary>
    /// The app's four-argument log call (its settings, index, updater, registry and crash
    /// monitor), handed on to Log by message type. Log stamps its own time, so the given time is not
    /// written again.
    /// </summary>
    public static class Logging
    {
        /// <summary>
        /// The user's ZalbeRa folder, where the logs are kept.
        /// </summary>
        public static string UserLoggingPath => Crestron.Zalbera.Common.Utilities.DirectoryHelper.GetUserSettingsPath();

        public static void WriteToLog(Log.MessageType type, DateTime time, string tag, string message)
        {
            switch (type)
            {
                case Log.MessageType.Verbose:
                    Log.Verbose(tag, message);
                    break;
                case Log.MessageType.Debug:
                    Log.Debug(tag, message);
                    break;
                case Log.MessageType.Highlight:
                    Log.Highlight(tag, message);
                    break;
                case Log.MessageType.Warning:
                    Log.Warn(tag, message);
                    break;
                case Log.MessageType.Error:
                    Log.Error(tag, message);
                    break;
                default:
                    Log.Info(tag, message);
                    break;
            }
        }
    }
}
