/*
 * Writes structured JSON log records through NLog to monthly files in the user settings folder.
 * There are two lazily created instances, Conferencing and Zalbera, and each owns a private
 * LogFactory and its own file; both are created under one shared lock. Initialize wires a file
 * target, writes a start-up banner in a plain layout, then switches the target to the JSON layout.
 * Each public log method checks the initialized flag, then builds a LogEventInfo through
 * LogDataBuilder, with the method as Tag, the text as Msg and optional name/value pairs, and hands
 * it to the logger.
 */
namespace Crestron.Zalbera.Common.Impl.Logger
{
	using Crestron.Zalbera.Common.Interfaces.Logger;
	using NLog;
	using NLog.Config;
	using NLog.Layouts;
	using NLog.Targets;
	using System;
	using System.IO;

	public class Logger2 : ILogger2
	{
		/// <summary>
		/// The instance.
		/// </summary>
		private static Logger2 _conferenceInstance = null;

		private static Logger2 _zalberaInstance = null;
		/// <summary>
		/// Shared by both instance properties, so creating one logger blocks creation of the other.
		/// </summary>
		private static readonly object _lockObject = new object();

		// NLog components

		/// <summary>
		/// Determines if the logger is initialized.
		/// </summary>
		private bool _initialized = false;

		/// <summary>
		/// The main application log file that is stored in the user settings folder.
		/// </summary>
		private static string _zalberaLogFile = null;

		/// <summary>
		/// The peripherals log file that is stored in the user settings folder.
		/// </summary>
		private static string _peripheralsLogFile = null;

		/// <summary>
		/// Set only by Initialize; the log methods read it only after the initialized flag is true.
		/// </summary>
		private Logger _logger = null;
		private LogFactory _logFactory = new LogFactory();

		private Logger2()
		{
		}

		/// <summary>
		/// Logs to the peripherals file. Returns null if Initialize reports failure, and a later
		/// read then tries again.
		/// </summary>
		public static ILogger2 Conferencing
		{
			get
			{
				if (_conferenceInstance != null)
					return _conferenceInstance;

				lock(_lockObject)
				{
					_conferenceInstance = new Logger2();

					if(!_conferenceInstance.Initialize(LogFilePeripherals))
					{
						_conferenceInstance = null;
					}
				}

				return _conferenceInstance;
			}
		}

		/// <summary>
		/// Same pattern as Conferencing, but writes to the application log file.
		/// </summary>
		public static ILogger2 Zalbera
		{
			get
			{
				if (_zalberaInstance != null)
					return _zalberaInstance;

				lock(_lockObject)
				{
					_zalberaInstance = new Logger2();

					if(!_zalberaInstance.Initialize(LogFile_Zalbera))
					{
						_zalberaInstance = null;
					}
				}

				return _zalberaInstance;
			}
		}

		/// <summary>
		/// Gets the peripherals log file.
		/// </summary>
		private static string LogFilePeripherals
		{
			get
			{
				if (string.IsNullOrWhiteSpace(_peripheralsLogFile))
				{
					// The year and month come from the first read, so a process that runs past the
					// end of the month keeps writing to the old file. For example, March 2024
					// gives zalbera_peripherals-2024-03.log.
					string filename = $@"zalbera_peripherals-{DateTime.Now.Year:0000}-{DateTime.Now.Month:00}.log";
					// GetUserSettingsPath creates the folder if needed, so the file target can
					// write there straight away.
					_peripheralsLogFile = Path.Combine(Utilities.DirectoryHelper.GetUserSettingsPath(), filename);
				}

				return _peripheralsLogFile;
			}
		}

		/// <summary>
		/// Gets the log file full path name.
		/// </summary>
		private static string LogFile_Zalbera
		{
			get
			{
				if (string.IsNullOrWhiteSpace(_zalberaLogFile))
				{
					// Same monthly pattern as the peripherals file, for example
					// zalbera_app-2024-03.log.
					string filename = $@"zalbera_app-{DateTime.Now.Year:0000}-{DateTime.Now.Month:00}.log";
					_zalberaLogFile = Path.Combine(Utilities.DirectoryHelper.GetUserSettingsPath(), filename);
				}

				return _zalberaLogFile;
			}
		}

		/// <summary>
		/// Builds the log event data.
		/// </summary>
		/// <param name="method">The method name.</param>
		/// <param name="message">The message text.</param>
		/// <param name="level">The log level.</param>
		/// <param name="dataPairs">Params in the form of variable name/value pairs.</param>
		/// <returns>The log data builder.</returns>
		private LogDataBuilder FromParams(string method, string message, LogLevel level, params object[] dataPairs)
		{
			// LogDataBuilder takes the pairs only when the array has an even length of two or
			// more, so an odd count drops all of them. For example, args ("id", "a:b") add the
			// property id = a_b, because commas and colons in string values become underscores.
			LogDataBuilder builder = new LogDataBuilder(false, method, message, level, dataPairs);
			// Needs _logger, so this must run only after Initialize.
			builder.SetLogName(_logger.Name);
			return builder;
		}
		/// <summary>
		/// Same as FromParams, but adds the highlight marker as a data pair so these lines can be
		/// searched for.
		/// </summary>
		private LogDataBuilder FromParamsHL(string method, string message, LogLevel level, params object[] dataPairs)
		{
			LogDataBuilder builder = new LogDataBuilder(true, method, message, level, dataPairs);
			builder.SetLogName(_logger.Name);
			return builder;
		}

		/// <summary>
		/// Initializes the logger.
		/// </summary>
		/// <param name="logFileName">Full path to the log file.</param>
		public bool Initialize(string logFileName)
		{
			_initialized = false;

			// Starts from the global NLog configuration when one is loaded, so the rules added
			// here join any that are already there.
			LoggingConfiguration config = LogManager.Configuration;

			if (config == null)
			{
				config = new LoggingConfiguration();
			}
			// Format the information to be written
			JsonLayout formattedData = new JsonLayout()
			{
				Attributes =
				{
					new JsonAttribute("T", "${time}"),
					new JsonAttribute("Lvl", "${level:uppercase=true}"),
					new JsonAttribute("TID", "${threadid}"),
					new JsonAttribute("D", "${all-event-properties:format=[key]= [value]:separator= , :jsonEncode=true}")
				}
			};

			// Writes only the message; it is used for the start-up lines before the JSON layout is
			// applied.
			JsonLayout banner = new JsonLayout()
			{
				Attributes =
				{
						new JsonAttribute("Banner", "${message}")
				}
			};

			FileTarget fileTarget = new FileTarget() { FileName = logFileName, Layout = banner };
			config.AddTarget("logfile", fileTarget);

			// One rule per level from Fatal down to Trace; no rule is added here for Debug.
			config.LoggingRules.Add(new LoggingRule("*", LogLevel.Fatal, LogLevel.Fatal, fileTarget));
			config.LoggingRules.Add(new LoggingRule("*", LogLevel.Error, LogLevel.Error, fileTarget));
			config.LoggingRules.Add(new LoggingRule("*", LogLevel.Warn, LogLevel.Warn, fileTarget));
			config.LoggingRules.Add(new LoggingRule("*", LogLevel.Info, LogLevel.Info, fileTarget));
			config.LoggingRules.Add(new LoggingRule("*", LogLevel.Trace, LogLevel.Trace, fileTarget));

			_logFactory.Configuration = config;

			// These lines go through the banner layout because the target still has it, which is
			// why the layout is swapped only afterwards.
			_logFactory.GetCurrentClassLogger().Info("=========================================================================================");
			_logFactory.GetCurrentClassLogger().Info("== START-UP =============================================================================");
			_logFactory.GetCurrentClassLogger().Info("=========================================================================================");
			// The time is month-day-year on a 24-hour clock with four digits of fractional
			// seconds.
			_logFactory.GetCurrentClassLogger().Info($"PID={System.Diagnostics.Process.GetCurrentProcess().Id} Time={DateTime.Now.ToString("MM'-'dd'-'yyyy HH:mm:ss.ffff")}");

			// From here every event is written with the JSON layout. Its D attribute holds all
			// event properties, such as Tag, Msg and the data pairs, because the builder never
			// sets the event message.
			fileTarget.Layout = formattedData;
			_logFactory.Configuration = config;
			config.AddTarget("logfile", fileTarget);
			// Applies the changed layout to loggers the factory has already handed out.
			_logFactory.ReconfigExistingLoggers();
			
			_logger = _logFactory.GetCurrentClassLogger();

			// Returns true whenever it runs to the end; failures surface as exceptions rather than
			// as false.
			_initialized = true;

			return _initialized;
		}

		#region TRACE

		public void Trace(string method, string msg)
		{
			// Until Initialize succeeds, every call is silently dropped.
			if(_initialized)
				_logger.Trace(FromParams(method, msg, LogLevel.Trace).LogInfo);
		}

		public void Trace(string method, string msg, params object[] args)
		{
			if (_initialized)
				_logger.Trace(FromParams(method, msg, LogLevel.Trace, args).LogInfo);
		}

		#endregion

		#region DEBUG

		public void Debug(string method, string msg)
		{
			if (_initialized)
				_logger.Debug(FromParams(method, msg, LogLevel.Debug).LogInfo);
		}

		public void Debug(string method, string msg, params object[] args)
		{
			if (_initialized)
				_logger.Debug(FromParams(method, msg, LogLevel.Debug, args).LogInfo);
		}

		#endregion

		#region INFO

		public void Info(string method, string msg)
		{
			if (_initialized)
				_logger.Info(FromParams(method, msg, LogLevel.Info).LogInfo);
		}

		public void Info(string method, string msg, params object[] args)
		{
			if (_initialized)
				_logger.Info(FromParams(method, msg, LogLevel.Info, args).LogInfo);
		}

		/// <summary>
		/// Written at Info level with the highlight marker added.
		/// </summary>
		public void Highlight(string method, string msg)
		{
			if (_initialized)
				_logger.Info(FromParamsHL(method, msg, LogLevel.Info).LogInfo);
		}

		public void Highlight(string method, string msg, params object[] args)
		{
			if (_initialized)
				_logger.Info(FromParamsHL(method, msg, LogLevel.Info, args).LogInfo);
		}

		#endregion

		#region WARN

		public void Warn(string method, string msg)
		{
			if (_initialized)
				_logger.Warn(FromParams(method, msg, LogLevel.Warn).LogInfo);
		}

		public void Warn(string method, string msg, params object[] args)
		{
			if (_initialized)
				_logger.Warn(FromParams(method, msg, LogLevel.Warn, args).LogInfo);
		}

		#endregion

		#region ERROR

		public void Error(string method, string msg)
		{
			if (_initialized)
				_logger.Error(FromParams(method, msg, LogLevel.Error).LogInfo);
		}

		public void Error(string method, string msg, params object[] args)
		{
			if (_initialized)
				_logger.Error(FromParams(method, msg, LogLevel.Error, args).LogInfo);
		}

		#endregion

		#region FATAL

		public void Fatal(string method, string msg)
		{
			if (_initialized)
				_logger.Fatal(FromParams(method, msg, LogLevel.Fatal).LogInfo);
		}

		public void Fatal(string method, string msg, params object[] args)
		{
			if (_initialized)
				_logger.Fatal(FromParams(method, msg, LogLevel.Fatal, args).LogInfo);
		}
		#endregion
	}
}
