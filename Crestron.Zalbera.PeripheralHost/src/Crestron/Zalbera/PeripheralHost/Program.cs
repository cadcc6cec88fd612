/*
 * Starts a peripheral streaming host, either as a standalone streamer driven by command-line
 * arguments or as a WCF service exposing CrestronStreamer. Main first points the GStreamer and
 * libsrtp environment variables and Path at folders beside the executable and reads the logging
 * settings from appSettings. It then starts native logging, hooks unhandled exceptions and exits
 * if another instance holds the named mutex. After parsing arguments it starts GStreamer
 * initialization in the background. With both an RTSP URL and a stream type it plugs devices,
 * streams and blocks on a WPF app until it exits; otherwise it opens the WCF host and blocks on a
 * named event.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Crestron.Zalbera.Common.Utilities;
using Crestron.Zalbera.PeripheralLib;

namespace Crestron.Zalbera.PeripheralHost
{
  class Program
  {
    /// <summary>
    ///   Shuts down the stream when event set
    /// </summary>
    private static readonly EventWaitHandle eventShutDownStandaloneModeWait = new EventWaitHandle(false, EventResetMode.ManualReset);
    /// <summary>
    /// Named system-wide event; the WCF host thread waits on it forever unless some process opens
    /// the same name and signals it.
    /// </summary>
    private static readonly EventWaitHandle eventWaitInfinite = new EventWaitHandle(false, EventResetMode.AutoReset, "StreamerNoShutdown");
    /// <summary>
    /// Held in a static field so the mutex object stays referenced, and so owned, for the life of
    /// the process.
    /// </summary>
    private static Mutex singleInstanceMutex;
    private const string ModuleName = "Crestron.Zalbera.PeripheralHost";
    private const string GStreamerRoot = "GSTREAMER_1_0_ROOT_X86_64";
    private const string GStreamerPlugin = "GST_PLUGIN_SYSTEM_PATH";
    private const string GStreamerPluginPath = "GST_PLUGIN_PATH";
    private const string GStreamerPluginScannerEnvVar = "GST_PLUGIN_SCANNER";
    private const string PathSeparator = ";";
    private const string EnvAppSettiongsSuffix = "Env";
    private const string GStreamerRootPathSuffix = @"\gstreamer\x86_64\";
    private const string GStreamerPluginPathSuffix = @"\gstreamer\x86_64\lib\gstreamer-1.0\";
    private const string GStreamerBinPathSuffix = @"\gstreamer\x86_64\bin\";
    private const string GStreamerPluginScannerPathSuffix = @"\gstreamer\x86_64\libexec\gstreamer-1.0\";
    private const string libsrtpBin = @"\libsrtp\bin\";
    private const string libsrtpLib = @"\libsrtp\lib\";
    private const string Channel = "WCHost";


    /// <summary>
    /// WPF, started by StartStreaming through App.Run, requires the entry thread to be
    /// single-threaded apartment.
    /// </summary>
    [STAThread]
    static void Main(string[] args)
    {
      string logFilePrefix;
      int logLevel, logRotationSize, logRotationSizeMultiplier, logMaxFiles;

      // Must run first: it produces the logging settings used below and sets the GStreamer
      // variables before CrestronStreamer touches GStreamer.
      SetEnvironmentVariables(out logFilePrefix, out logLevel, out logRotationSize, out logRotationSizeMultiplier, out logMaxFiles);

      CrestronStreamer.SetRuntimeSettings(null);

      InitializeLogging(logFilePrefix, logLevel, logRotationSize, logRotationSizeMultiplier, logMaxFiles);

      RegisterUnhandledException();

      // Runs after logging starts so the duplicate-instance message is written to the log; true
      // means another instance owns the mutex.
      if (SetSingleInstanceMutex())
      {
        return;
      }

      WCHostLogging.LogWarn(Channel, "Crestron Streamer Starting");
      LogEnvironmentVariables();

      string rtspUrl        = null;
      // Stays None unless "-s" is parsed into a value, and None sends Main to the WCF host path.
      StreamType streamType = 0; // Default to 0 (None) if the argument for type is not passed

      var argsList = args.ToList();

      foreach (string str in argsList)
      {
        switch (str)
        {
          case "-u":
            // The value is the element right after the first occurrence of the flag in the
            // argument list.
            rtspUrl = argsList[argsList.IndexOf(str) + 1];
            break;
          case "-s":
            CrestronStreamer.GetOverrideStreamType(argsList[argsList.IndexOf(str) + 1], ref streamType);
            break;
        }
      }

      WCHostLogging.LogWarn(Channel, "Initializing GStreamer");
      // Fire-and-forget on the thread pool; Main does not wait for GStreamer initialization to
      // finish.
      Task.Run(CrestronStreamer.Initialize);

      // Standalone streaming needs both "-u" and a non-None "-s"; either one missing selects the
      // WCF host.
      if (!string.IsNullOrEmpty(rtspUrl) && streamType != StreamType.None)
      {
        StartStreaming(rtspUrl, streamType);
      }
      else
      {
        StartWcfHost();
      }
    }

    private static bool SetSingleInstanceMutex()
    {
      // Requests initial ownership; isOnlyInstance is false when the named mutex already existed,
      // meaning another copy of this module is running.
      singleInstanceMutex = new Mutex(true, ModuleName, out var isOnlyInstance);

      //Only run if this is the first instance
      if (!isOnlyInstance)
      {
        WCHostLogging.LogFatal(Channel, "Crestron Streamer instance already running, shutting down");
        return true;
      }

      return false;
    }

    private static void StartStreaming(string rtspUrl, StreamType streamType)
    {
      WCHostLogging.LogInfo(Channel, $"Peripheral Test App Started with the following parameters: rtsp url: {rtspUrl}, streamType: {streamType}");

      CrestronStreamer streamer = new CrestronStreamer();
      var              plugged  = true;

      // Audio devices and the camera are plugged concurrently; each branch only ever clears the
      // shared plugged flag, so any single failure stops the stream from starting.
      Parallel.Invoke(
        () =>
        {
          // The microphone follows AudioPlaybackIsSupported, while the speaker below follows the
          // Audio bit of the stream type.
          if (CrestronStreamer.AudioPlaybackIsSupported(streamType) && !streamer.PlugMicrophone())
          {
            WCHostLogging.LogError(Channel, "Plug -- PlugMicrophone failed.");
            plugged = false;
          }

          if ((streamType & StreamType.Audio) == StreamType.Audio && !streamer.PlugSpeaker())
          {
            WCHostLogging.LogError(Channel, "Plug -- PlugSpeaker failed.");
            plugged = false;
          }
        },
        () =>
        {
          if (CrestronStreamer.VideoPlaybackIsSupported(streamType) && !streamer.PlugCamera())
          {
            WCHostLogging.LogError(Channel, "Plug -- PlugCamera failed.");
            plugged = false;
          }
        });

      if (!plugged)
      {
        return;
      }

      streamer.Connect(rtspUrl, null, 10000, (int)streamType, null, null, null);
      streamer.StartStream((int)streamType);

      // App.Run raises OnStartup, which shows MainWindow, and returns when the WPF application
      // shuts down, raising Exit first.
      var app = new App();
      // Teardown mirrors setup: pause, disconnect, then unplug the same devices in parallel,
      // combining results into stopResult, and finally release the wait below.
      app.Exit += (sender, eventArgs) =>
                  {
                    WCHostLogging.LogInfo(Channel, "Peripheral Test App is shutting down.");
                    streamer.PauseStream((int)streamType);
                    streamer.Disconnect((int)streamType);

                    var stopResult = true;

                    Parallel.Invoke(
                      () =>
                      {
                        if ((streamType & StreamType.Audio) == StreamType.Audio)
                        {
                          stopResult &= streamer.UnplugSpeaker();

                          if (!stopResult)
                          {
                            WCHostLogging.LogError(Channel, "Disconnect -- UnplugSpeaker failed.");
                          }
                        }
                      },
                      () =>
                      {
                        if (CrestronStreamer.AudioPlaybackIsSupported(streamType))
                        {
                          stopResult &= streamer.UnplugMicrophone();

                          if (!stopResult)
                          {
                            WCHostLogging.LogError(Channel, "Disconnect -- UnplugMicrophone failed.");
                          }
                        }
                      },
                      () =>
                      {
                        if (CrestronStreamer.VideoPlaybackIsSupported(streamType))
                        {
                          stopResult &= streamer.UnplugCamera();

                          if (!stopResult)
                          {
                            WCHostLogging.LogError(Channel, "Disconnect -- UnplugCamera failed.");
                          }
                        }
                      });

                    eventShutDownStandaloneModeWait.Set();
                  };
      app.Run();

      // Returns once the Exit handler has set the event, so teardown completes before the stop
      // message is logged.
      eventShutDownStandaloneModeWait.WaitOne();

      WCHostLogging.LogInfo(Channel, "Peripheral Test App Stopping");
    }

    private static void StartWcfHost()
    {
      WCHostLogging.LogWarn(Channel, "crestron.streamer.wcf.host.starting");
      ServiceHost host = null;

      try
      {
        // The service type is CrestronStreamer, with endpoints taken from configuration by
        // ServiceHost.
        host = new ServiceHost(typeof(CrestronStreamer));

        RegisterWcfHostEvents(host);

        WCHostLogging.LogWarn(Channel, "crestron.streamer.wcf.host.open");
        host.Open();

        WCHostLogging.LogWarn(Channel, "Crestron Streamer Started");

        //Prevents this process from exiting
        eventWaitInfinite.WaitOne();

        WCHostLogging.LogWarn(Channel, "Crestron Streamer Stopping");
      }
      catch (Exception ex)
      {
        // Exceptions from constructing or opening the host are logged rather than rethrown, so
        // Main returns normally.
        WCHostLogging.LogError(Channel, $"crestron.streamer.wcf.host.error {{ {ex} }}");
      }
      finally
      {
        // host is still null if the ServiceHost constructor threw; UnregisterWcfHostEvents returns
        // early in that case.
        UnregisterWcfHostEvents(host);
        WCHostLogging.LogWarn(Channel, "crestron.streamer.wcf.host.exiting");
      }
    }

    private static void LogEnvironmentVariables()
    {
      // Each % in the line is doubled to %%, the printf-style escape for a literal percent, since
      // Path values can contain percent signs.
      WCHostLogging.LogInfo(Channel, ("Env Variable " + GStreamerRoot + " = " + Environment.GetEnvironmentVariable(GStreamerRoot)).Replace("%", "%%"));
      WCHostLogging.LogInfo(Channel, ("Env Variable " + GStreamerPlugin + " = " + Environment.GetEnvironmentVariable(GStreamerPlugin)).Replace("%", "%%"));
      WCHostLogging.LogInfo(Channel, ("Env Variable " + GStreamerPluginPath + " = " + Environment.GetEnvironmentVariable(GStreamerPluginPath)).Replace("%", "%%"));
      WCHostLogging.LogInfo(Channel, ("Env Variable " + "Path" + " = " + Environment.GetEnvironmentVariable("Path")).Replace("%", "%%"));
      WCHostLogging.LogInfo(Channel, ("Env Variable " + GStreamerPluginScannerEnvVar + " = " + Environment.GetEnvironmentVariable(GStreamerPluginScannerEnvVar)).Replace("%", "%%"));
    }

    /// <summary>
    /// Any failure here ends the process with exit code 1, because without native logging nothing
    /// else can be recorded.
    /// </summary>
    private static void InitializeLogging(string logFilePrefix2, int logLevel2, int logRotationSize2,
                                          int logRotationSizeMultiplier2, int logMaxFiles2)
    {
      try
      {
        CrestronStreamer.LogLevel = logLevel2;
        InitializeGStreamerLogs();

        // Buffer for the native initializer's error text; its capacity is passed by reference as
        // MessageSize.
        var    MessageSize  = 4096;
        var    message      = new StringBuilder(MessageSize);

        if (WCHostLogging.Initialize(DirectoryHelper.GetUserSettingsPath(), logFilePrefix2, logLevel2,
                                     logRotationSize2, logRotationSizeMultiplier2, logMaxFiles2, message,
                                     ref MessageSize))
        {
          WCHostLogging.LogInfo(Channel, "ZalbeRa Peripherals native logging successfully initialized.");
        }
        else
        {
          // Logging is not available, so the reason goes to a plain file named WCHost_error.log in
          // the user settings folder.
          File.WriteAllText(Path.Combine(DirectoryHelper.GetUserSettingsPath(), $"{Channel}_error.log"), $"Could not starting ZalbeRa Peripherals native logging. Error Message: {message}.");
          Environment.Exit(1);
        }
      }
      catch (Exception ex)
      {
        File.WriteAllText(Path.Combine(DirectoryHelper.GetUserSettingsPath(), $"{Channel}_error.log"), $"Exception caught when trying to start ZalbeRa Peripherals native logging: {ex}.");
        Environment.Exit(1);
      }
    }

    private static void InitializeGStreamerLogs()
    {
      // GST_DEBUG can arrive through appSettings, which SetEnvironmentVariables copies into the
      // environment before this runs.
      var gstDebugLevel = Environment.GetEnvironmentVariable("GST_DEBUG");
      if (!string.IsNullOrEmpty(gstDebugLevel))
      {
        Environment.SetEnvironmentVariable("GST_DEBUG", gstDebugLevel);
        // Each run gets its own GStreamer debug file, named from the local time down to the
        // second.
        Environment.SetEnvironmentVariable("GST_DEBUG_FILE", Path.Combine(DirectoryHelper.GetUserSettingsPath(), string.Format("gst.{0:yyyy_MM_dd_H_mm_ss}.log", DateTime.Now.ToLocalTime())));
      }
    }

    private static void SetEnvironmentVariables(out string logFilePrefix, out int logLevel, out int logRotationSize,
                                                out int logRotationSizeMultiplier, out int logMaxFiles)
    {
      // Every bundled folder is resolved from the executable's folder, so a base of C:\Host gives
      // C:\Host\gstreamer\x86_64\bin\ for the bin path.
      var baseDirectory = Path.GetDirectoryName(Application.ExecutablePath);
      Environment.SetEnvironmentVariable(GStreamerRoot, $@"{baseDirectory}{GStreamerRootPathSuffix}");
      Environment.SetEnvironmentVariable(GStreamerPlugin, $@"{baseDirectory}{GStreamerPluginPathSuffix}");
      Environment.SetEnvironmentVariable(GStreamerPluginPath, $@"{baseDirectory}{GStreamerPluginPathSuffix}");
      Environment.SetEnvironmentVariable(GStreamerPluginScannerEnvVar, $@"{baseDirectory}{GStreamerPluginScannerPathSuffix}");

      // The bundled folders are appended after the inherited Path, so earlier entries already on
      // Path are searched first.
      var path = Environment.GetEnvironmentVariable("Path") + PathSeparator + $"{baseDirectory}{GStreamerPluginPathSuffix}";
      path = path + PathSeparator + $@"{baseDirectory}{GStreamerBinPathSuffix}";
      path = path + PathSeparator + $@"{baseDirectory}{libsrtpBin}";
      path = path + PathSeparator + $@"{baseDirectory}{libsrtpLib}";

      // Defaults used when appSettings lacks a key; additionalPath is appended to Path with no
      // separator, so a value such as ";C:\Tools" must bring its own leading semicolon.
      var  additionalPath = string.Empty;
      logFilePrefix          = null;
      logLevel               = 0;
      logRotationSize        = 0;
      logRotationSizeMultiplier = 0;
      logMaxFiles            = 0;

      if (ConfigurationManager.GetSection("appSettings") is NameValueCollection appSettingCollection)
      {
        if (appSettingCollection.Count == 0)
        {
          // Written to the console because native logging has not been started at this point.
          Console.WriteLine("Application Settings are not defined");
        }
        else
        {
          foreach (var key in appSettingCollection.AllKeys)
          {
            switch (key)
            {
              case "logFilePrefix":
                logFilePrefix = appSettingCollection[key];
                break;

              case "logLevel":
                // Matching ignores case, so "INFO" and "info" both map to Info; any other text
                // falls back to Warn, while an absent key leaves 0.
                switch (appSettingCollection[key].ToLower())
                {
                  case "trace":
                    logLevel = (int)LogLevel.Trace;
                    break;
                  case "debug":
                    logLevel = (int)LogLevel.Debug;
                    break;
                  case "info":
                    logLevel = (int)LogLevel.Info;
                    break;
                  case "warn":
                    logLevel = (int)LogLevel.Warn;
                    break;
                  case "error":
                    logLevel = (int)LogLevel.Error;
                    break;
                  case "fatal":
                    logLevel = (int)LogLevel.Fatal;
                    break;
                  default:
                    logLevel = (int)LogLevel.Warn;
                    break;
                }

                break;

              case "logRotationSize":
                // Convert.ToInt32 throws FormatException for non-numeric text, and nothing in this
                // method catches it.
                logRotationSize = Convert.ToInt32(appSettingCollection[key]);
                break;

              case "logRotationSizeMultiplier":
                logRotationSizeMultiplier = Convert.ToInt32(appSettingCollection[key]);
                break;

              case "logMaxFiles":
                logMaxFiles = Convert.ToInt32(appSettingCollection[key]);
                break;

              case "AdditionalPath":
                additionalPath = appSettingCollection[key];
                break;

              default:
                break;
            }

            // Every setting, known or not, is also exported as an environment variable, so a key
            // such as GST_PLUGIN_PATH overrides the bundled value set above.
            Environment.SetEnvironmentVariable(key, appSettingCollection[key]);
          }
        }
      }

      // Runs after the loop, so a "Path" key in appSettings is replaced by the computed Path.
      Environment.SetEnvironmentVariable("Path", path + additionalPath);
    }

    private static void RegisterUnhandledException()
    {
      var currentDomain = AppDomain.CurrentDomain;

      WCHostLogging.LogWarn(Channel, $"{currentDomain.FriendlyName}.{currentDomain.Id}.{nameof(RegisterUnhandledException)}");

      // Removing before adding keeps exactly one subscription even if this method is called more
      // than once.
      currentDomain.UnhandledException -= OnUnhandledException;
      currentDomain.UnhandledException += OnUnhandledException;
    }

    private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs args)
    {
      try
      {
        var currentDomain = AppDomain.CurrentDomain;
        // ExceptionObject need not be an Exception, in which case ex is null and the
        // null-conditional accesses print empty values.
        var ex = args.ExceptionObject as Exception;

        WCHostLogging.LogFatal(Channel,
                               $"{currentDomain.FriendlyName}.{currentDomain.Id}.{nameof(OnUnhandledException)}  is-terminating: {args?.IsTerminating} , message: {ex?.Message} , e: {ex}");
      }
      catch
      {
        // The handler must not throw itself, so a logging failure falls back to the console.
        Console.WriteLine($@"{nameof(OnUnhandledException)}  BAD  {args}");
      }
    }

    /// <summary>
    /// Null and any exception from subscribing are swallowed so that starting the host is never
    /// stopped by event wiring.
    /// </summary>
    private static void RegisterWcfHostEvents(ServiceHost host)
    {
      try
      {
        if (host == null)
        {
          return;
        }

        WCHostLogging.LogWarn(Channel, "crestron.streamer.wcf.host.register");
        host.Opening += OnWcfHostOpening;
        host.Opened  += OnWcfHostOpened;
        host.Closing += OnWcfHostClosing;
        host.Closed  += OnWcfHostClosed;
        host.Faulted += OnWcfHostFaulted;
        host.UnknownMessageReceived += OnWcfHostUnknownMessageReceived;
      }
      catch
      {
      }
    }

    /// <summary>
    /// Detaches exactly the handlers attached in RegisterWcfHostEvents; errors are swallowed
    /// because this runs inside a finally block.
    /// </summary>
    private static void UnregisterWcfHostEvents(ServiceHost host)
    {
      try
      {
        if (host == null)
        {
          return;
        }

        WCHostLogging.LogWarn(Channel, "crestron.streamer.wcf.host.unregister");

        host.Opening -= OnWcfHostOpening;
        host.Opened  -= OnWcfHostOpened;
        host.Closing -= OnWcfHostClosing;
        host.Closed  -= OnWcfHostClosed;
        host.Faulted -= OnWcfHostFaulted;
        host.UnknownMessageReceived -= OnWcfHostUnknownMessageReceived;
      }
      catch
      {
      }
    }

    /// <summary>
    /// Raised by WCF for a message that no operation on the service handles; the event arguments
    /// are logged as text.
    /// </summary>
    private static void OnWcfHostUnknownMessageReceived(object sender, UnknownMessageReceivedEventArgs e)
    {
      WCHostLogging.LogWarn(Channel, $"crestron.streamer.wcf.host.message.unknown  {{ {e} }}");
    }

    /// <summary>
    /// The lifecycle handlers below only log, giving a trace of the host moving through opening,
    /// opened, closing, closed or faulted.
    /// </summary>
    private static void OnWcfHostOpening(object sender, EventArgs e)
    {
      WCHostLogging.LogWarn(Channel, "crestron.streamer.wcf.host.opening");
    }

    private static void OnWcfHostOpened(object sender, EventArgs e)
    {
      WCHostLogging.LogWarn(Channel, "crestron.streamer.wcf.host.opened");
    }

    private static void OnWcfHostFaulted(object sender, EventArgs e)
    {
      WCHostLogging.LogWarn(Channel, "crestron.streamer.wcf.host.faulted");
    }

    private static void OnWcfHostClosing(object sender, EventArgs e)
    {
      WCHostLogging.LogWarn(Channel, "crestron.streamer.wcf.host.closing");
    }

    private static void OnWcfHostClosed(object sender, EventArgs e)
    {
      WCHostLogging.LogWarn(Channel, "crestron.streamer.wcf.host.closed");
    }
  }
}
