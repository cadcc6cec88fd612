namespace Crestron.Zalbera.Common.Impl.Logger
{
	using System;
	using NLog;

	/// <summary>
	/// Builds Log Information for Logger
	/// </summary>
	public class LogDataBuilder
	{
		/// <summary>
		/// The log LE event information.
		/// </summary>
		public LogEventInfo LogInfo { get; private set; }

		public static LogDataBuilder FromParams(
			bool highlight,
			string method,
			string message,
			LogLevel level,
			params object[] dataPairs)
		{
			LogDataBuilder builder = new LogDataBuilder(highlight, method, message, level, dataPairs);

			return builder;
		}

		public LogDataBuilder(
			bool highlight,
			string method,
			string message,
			LogLevel level,
			params object[] dataPairs)
		{
			this.LogInfo = new LogEventInfo();
			this.LogInfo.Level = level;

			// Reserves the "data" key with a null value before any pair is added, so a caller pair
			// named "data" is refused.
			LogInfo.Properties.Add("data",null);

			// Add a Tag if one was defined
			if (!string.IsNullOrEmpty(method))
			{
				LogInfo.Properties.Add("Tag", method);
			}

			// Add a Msg if one was defined
			if (!string.IsNullOrEmpty(message))
			{
				LogInfo.Properties.Add("Msg", message);
			}

			if (highlight)
			{
				// The marker is both key and value, and it is added before the caller's pairs, so
				// a caller pair with the same name is dropped.
				this.AddDataPair(AnalyticConsts.HighlightMarker, AnalyticConsts.HighlightMarker);
			}

			// Pairs are taken only when the count is even and at least two; an odd count discards
			// every pair, not just the last one.
			if (dataPairs != null && dataPairs.Length > 1 && dataPairs.Length % 2 == 0)
			{
				for (int i = 0; i < dataPairs.Length; i += 2)
				{
					this.AddDataPair(dataPairs[i], dataPairs[i + 1]);
				}
			}
		}

		/// <summary>
		/// Adds the data pair.
		/// </summary>
		/// <param name="varName">Variable name.</param>
		/// <param name="value">Value.</param>
		/// <returns>True if pair added, otherwise false.</returns>
		public bool AddDataPair(object varName, object value)
		{
			bool pairAdded = false;

			if (varName != null &&
				varName is string &&
				!string.IsNullOrEmpty((string)varName) &&
				!LogInfo.Properties.ContainsKey((string)varName))
			{
				// Commas and colons in string values become underscores so they cannot be confused
				// with the separators in the written line.
				if (value != null && value is string)
				{
					value = ((string)value).Replace(',', '_');
					value = ((string)value).Replace(':', '_');
				}

				// A null value is stored as the text "<null>"; a key that is empty, not a string
				// or already present is skipped.
				LogInfo.Properties.Add((string)varName, value ?? "<null>");

				pairAdded = true;
			}

			return pairAdded;
		}

		public void SetLogName(string name)
		{
			LogInfo.LoggerName = name;
		}
	}
}
