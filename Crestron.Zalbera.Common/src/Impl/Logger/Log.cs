/*
 * Each log level has two overloads. The one taking parameters formats the message with
 * string.Format. The one without passes the message through unchanged. Both forward to the method
 * of the same level on Logger2.Zalbera, except Verbose, which goes to Trace. The MessageType enum
 * and the Enable, Disable and IsEnabled methods play no part in which calls are forwarded.
 */
namespace Crestron.Zalbera.Common.Impl.Logger
{
	using System;
	using Crestron.Zalbera.Common.Impl.Logger;

	/// <summary>
	/// Static front end that sends every call to the Zalbera logger; the Conferencing logger is
	/// never used here.
	/// </summary>
	public static class Log
	{
		/// <summary>
		/// Each non-zero value is a single distinct bit, with 8 unused, so values can be OR-ed into
		/// a mask; for example, Warning | Error gives 96.
		/// </summary>
		public enum MessageType
		{
			None = 0,
			Verbose = 1,
			Debug = 2,
			Information = 4,
			Highlight = 16,
			Warning = 32,
			Error = 64,
			Fatal = 128,
			Instruments = 256,

			// Names the callers use for the members above
			Off = None,
			/// <summary>
			/// The aliases share numeric values with the members above, so Info, INFO, Notice and
			/// User all compare equal as 4. Converting such a value to text may yield any one of
			/// its names.
			/// </summary>
			VERBOSE = Verbose,
			DEBUG = Debug,
			INFO = Information,
			Info = Information,
			Warn = Warning,
			Highlevel = Highlight,
			Notice = Information,
			Head = Highlight,
			User = Information,
			/// <summary>
			/// UserAndDeveloper is 2, the same as Debug, not Information.
			/// </summary>
			UserAndDeveloper = Debug
		}

		/// <summary>
		/// MessageEvent delegate.
		/// </summary>
		///
		public static event Action<MessageType, DateTime, int, string, string> MessageEvent;

		public static void Debug(
			[System.ComponentModel.Localizable(false)] string module,
			[System.ComponentModel.Localizable(false)] string message,
			params object[] parameters)
		{
			// string.Format throws when the message holds placeholders with no matching parameter,
			// or when braces are unbalanced.
			string logMessage = string.Format(message, parameters);
			Logger2.Zalbera.Debug(module, logMessage);
		}

		/// <summary>
		/// A call with just two strings binds to this overload rather than to the params one with
		/// an empty array. That means JSON text such as the serializer's "Inbound: Message: {...}"
		/// reaches the logger unformatted and cannot trip string.Format.
		/// </summary>
		public static void Debug(
			[System.ComponentModel.Localizable(false)] string module,
			[System.ComponentModel.Localizable(false)] string message)
		{
			Logger2.Zalbera.Debug(module, message);
		}

		public static void Error(
			[System.ComponentModel.Localizable(false)] string module,
			[System.ComponentModel.Localizable(false)] string message,
			params object[] parameters)
		{
			// For example, Error("m", "code {0}", 5) logs "code 5", while Error("m", "{1}", 5)
			// throws because index 1 has no argument.
			string logMessage = string.Format(message, parameters);
			Logger2.Zalbera.Error(module, logMessage);
		}

		public static void Error(
			[System.ComponentModel.Localizable(false)] string module,
			[System.ComponentModel.Localizable(false)] string message)
		{
			Logger2.Zalbera.Error(module, message);
		}

		public static void Highlight(
			[System.ComponentModel.Localizable(false)] string module,
			[System.ComponentModel.Localizable(false)] string message,
			params object[] parameters)
		{
			string logMessage = string.Format(message, parameters);
			Logger2.Zalbera.Highlight(module, logMessage);
		}

		public static void Highlight(
			[System.ComponentModel.Localizable(false)] string module,
			[System.ComponentModel.Localizable(false)] string message)
		{
			Logger2.Zalbera.Highlight(module, message);
		}

		public static void Info(
			[System.ComponentModel.Localizable(false)] string module,
			[System.ComponentModel.Localizable(false)] string message,
			params object[] parameters)
		{
			string logMessage = string.Format(message, parameters);
			Logger2.Zalbera.Info(module, logMessage);
		}

		public static void Info(
			[System.ComponentModel.Localizable(false)] string module,
			[System.ComponentModel.Localizable(false)] string message)
		{
			Logger2.Zalbera.Info(module, message);
		}

		public static void Warn(
			[System.ComponentModel.Localizable(false)] string module,
			[System.ComponentModel.Localizable(false)] string message,
			params object[] parameters)
		{
			string logMessage = string.Format(message, parameters);
			Logger2.Zalbera.Warn(module, logMessage);
		}

		public static void Warn(
			[System.ComponentModel.Localizable(false)] string module,
			[System.ComponentModel.Localizable(false)] string message)
		{
			Logger2.Zalbera.Warn(module, message);
		}

		public static void Verbose(
			[System.ComponentModel.Localizable(false)] string module,
			[System.ComponentModel.Localizable(false)] string message,
			params object[] parameters
		)
		{
			string logMessage = string.Format(message, parameters);
			// Verbose maps to the Trace level.
			Logger2.Zalbera.Trace(module, logMessage);
		}

		public static void Verbose(
			[System.ComponentModel.Localizable(false)] string module,
			[System.ComponentModel.Localizable(false)] string message
		)
		{
			Logger2.Zalbera.Trace(module, message);
		}

		/// <summary>
		/// Disable, Enable and Reset have no effect, and IsEnabled returns true for every type.
		/// </summary>
		public static void Disable(MessageType type)
		{
		}

		public static void Enable(MessageType type)
		{
		}

		public static void Reset()
		{
		}

		public static bool IsEnabled(MessageType type)
		{
			return true;
		}
	}
}
