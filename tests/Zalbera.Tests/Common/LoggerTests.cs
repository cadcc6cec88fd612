namespace Zalbera.Tests.Common
{
	using System;
	using System.IO;
	using System.Linq;
	using Crestron.Zalbera.Common.Impl.Logger;
	using Crestron.Zalbera.Common.Utilities;
	using Newtonsoft.Json.Linq;
	using NLog;
	using Xunit;

	public class LoggerTests
	{
		[Fact]
		public void AppLogWritesEveryTypeButDebugToTheMonthlyFile()
		{
			var file = Path.Combine(DirectoryHelper.GetUserSettingsPath(), $"zalbera_app-{DateTime.Now:yyyy-MM}.log");
			Assert.StartsWith(TestFolders.UserData, file);
			string[] lines = null;
			// Logger2 hands out its instance before Initialize has finished and drops what it gets
			// meanwhile (its comments say so), and each first log call of a test waiting at its lock
			// starts it anew; while that goes on, this set comes out short, and is written again a
			// moment later under a new tag.
			for (int write = 0; write < 20 && (lines == null || lines.Length != 5); write++)
			{
				if (write > 0)
					System.Threading.Thread.Sleep(500);
				var tag = "test-" + Guid.NewGuid().ToString("N");

				Log.Info(tag, "info {0}", 1);
				Log.Warn(tag, "warn");
				Log.Error(tag, "error");
				Log.Verbose(tag, "verbose");
				Log.Highlight(tag, "highlight");
				Log.Debug(tag, "debug");

				lines = null;
				// Other tests log at the same time; while the logger holds the file for a write, Mono refuses a reader.
				for (int attempt = 0; lines == null; attempt++)
				{
					try
					{
						using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
							lines = reader.ReadToEnd().Split('\n').Where(line => line.Contains(tag)).ToArray();
					}
					catch (IOException) when (attempt < 100)
					{
						System.Threading.Thread.Sleep(20);
					}
				}
			}
			Func<string, JObject> entry = msg => lines.Select(JObject.Parse).SingleOrDefault(x => ((string)x["D"]).Contains("Msg= " + msg));

			Assert.Equal("INFO", (string)entry("info 1")["Lvl"]);
			Assert.Equal("WARN", (string)entry("warn")["Lvl"]);
			Assert.Equal("ERROR", (string)entry("error")["Lvl"]);
			Assert.Equal("TRACE", (string)entry("verbose")["Lvl"]);
			Assert.Contains(AnalyticConsts.HighlightMarker, (string)entry("highlight")["D"]);
			Assert.Null(entry("debug"));
			Assert.Equal(5, lines.Length);
		}

		[Fact]
		public void DataPairsAreTakenOnlyInEvenCountsAndCleanedOfSeparators()
		{
			var even = new LogDataBuilder(false, "tag", "msg", LogLevel.Info, "user", "a,b:c", "count", 3, "data", "x").LogInfo.Properties;
			var odd = new LogDataBuilder(false, "tag", "msg", LogLevel.Info, "user", "a", "count").LogInfo.Properties;

			Assert.Equal("a_b_c", even["user"]);
			Assert.Equal(3, even["count"]);
			// "data" is reserved, so a caller pair of that name is refused.
			Assert.Null(even["data"]);
			Assert.False(odd.ContainsKey("user"));
			Assert.Equal("msg", odd["Msg"]);
		}
	}
}
