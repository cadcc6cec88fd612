/*
 * Routes Caliburn.Micro's own logging into the toolkit Log under the module tag CALIBURN. Attach
 * must run at startup so that LogManager hands this one shared instance to every type that asks
 * for a logger.
 */
using System;
using CSharp.Toolkit.Logging;

namespace Caliburn.Micro.Toolkit.Common
{
  internal class CaliburnLogger : ILog
  {
    private static readonly ILog Instance = new CaliburnLogger();

    internal static void Attach()
    {
      // The type argument is ignored, so every logger request gets the same instance.
      LogManager.GetLog = t => Instance;
    }

    public void Info(string format, params object[] args)
    {
      var textToWrite = string.Format(format, args);
      Log.WriteAlways(Log.MessageType.Debug, "CALIBURN", textToWrite);
    }

    public void Warn(string format, params object[] args)
    {
      Log.WriteAlways(Log.MessageType.Warning, "CALIBURN", string.Format(format, args));
    }

    public void Error(Exception exception)
    {
      Log.WriteAlways(Log.MessageType.Error, "CALIBURN", "EXCEPTION  {0}", exception.ToString());
    }
  }
}
