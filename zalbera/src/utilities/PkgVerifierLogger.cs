/*
 * Forwards NuGet's ILogger calls to the application's logger under one tag. Most calls become Info
 * entries; only the Debug, Error, Verbose and Warning calls map to matching levels.
 */
using System.Threading.Tasks;
using Crestron.Zalbera.Common.Impl.Logger;
using NuGet.Common;
using LogLevel = NuGet.Common.LogLevel;

namespace zalbera.utilities
{
    public class PkgVerifierLogger : ILogger
    {
        private const string Tag = "NuGet.Pkg.Verifier";
        void ILogger.Log(LogLevel level, string data)
        {
            // The NuGet level appears only inside the text; the entry itself is always written at
            // Info, whatever the level.
            Log.Info(Tag, "Log: lavel:{0}, data: {1}", level.ToString(), data);
        }

        void ILogger.Log(ILogMessage message)
        {
            Log.Info(Tag, "Log: {0}", message.ToString());
        }

        Task ILogger.LogAsync(LogLevel level, string data)
        {
            Log.Info(Tag, "LogAsync: Level: {0}, data: {1}", level, data);
            // Returns an already completed task, since the logging happens synchronously before
            // the method returns.
            return Task.FromResult(0);
        }

        Task ILogger.LogAsync(ILogMessage message)
        {
            // Logs only the message's level and text, not the other properties of the message.
            Log.Info(Tag, "LogAsync: Level: {0}, message: {1}", message.Level, message.Message);
            return Task.FromResult(0);
        }

        void ILogger.LogDebug(string data)
        {
            Log.Debug(Tag, "LogDebug: data: {0}", data);
        }

        void ILogger.LogError(string data)
        {
            Log.Error(Tag, "LogError: data: {0}", data);
        }

        void ILogger.LogInformation(string data)
        {
            Log.Info(Tag, "LogInformation: data: {0}", data);
        }

        void ILogger.LogInformationSummary(string data)
        {
            Log.Info(Tag, "LogInformationSummary: data: {0}", data);
        }

        void ILogger.LogMinimal(string data)
        {
            // Minimal and summary messages are written at Info, the same as ordinary information.
            Log.Info(Tag, "LogMinimal: data: {0}", data);
        }

        void ILogger.LogVerbose(string data)
        {
            Log.Verbose(Tag, "LogVerbose: data: {0}", data);
        }

        void ILogger.LogWarning(string data)
        {
            Log.Warn(Tag, "LogWarning: data: {0}", data);
        }
    }
}
