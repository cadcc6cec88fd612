/*
 * Runs UpdaterViewModel.CheckForUpdate against a RELEASES file written to a temp folder. The
 * constructor makes IoC return a Settings with security policies off, switches SettingsHelper to
 * Alpha mode and sets the update path to the folder. Dispose puts back Released mode, an empty
 * path and the original IoC resolver, so other tests in the Settings collection do not see these
 * changes. Check polls until LastCheckForUpdate is set, for at most 20 s.
 */
namespace Zalbera.Tests.App
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Threading;
	using Caliburn.Micro;
	using Crestron.Zalbera.Presentation.Core.Utilities;
	using zalbera.app;
	using zalbera.app.Settings;
	using Xunit;

	/// <summary>
	/// The update check, with the feed (RELEASES) in a folder that the settings name as the update path.
	/// </summary>
	[Collection("Settings")]
	public class UpdaterTests : IDisposable
	{
		private readonly string _feed = Path.Combine(Path.GetTempPath(), "zalbera-feed-" + Guid.NewGuid().ToString("N"));
		private readonly Func<Type, string, object> _getInstance = IoC.GetInstance;
		/// <summary>
		/// Feed versions are built relative to the running build, so the tests hold whatever
		/// version is running.
		/// </summary>
		private readonly Version _running = new Version(BuildSystem.Version);

		public UpdaterTests()
		{
			Directory.CreateDirectory(_feed);
			var settings = new Settings { EnableSecurityPolicies = false };
			// A request for Settings gets this instance; every other type falls through to the
			// resolver captured earlier.
			IoC.GetInstance = (type, key) => type == typeof(Settings) ? settings : _getInstance(type, key);
			// Outside the released channel the configured update path is used.
			SettingsHelper.Mode = Settings.ModeType.Alpha;
			SettingsHelper.UpdatePath = _feed;
		}

		public void Dispose()
		{
			SettingsHelper.Mode = Settings.ModeType.Released;
			SettingsHelper.UpdatePath = string.Empty;
			IoC.GetInstance = _getInstance;
			Directory.Delete(_feed, true);
		}

		private void Feed(params string[] packages)
		{
			// Each RELEASES line has a 40-character hash field, the package file name and a size.
			var lines = Array.ConvertAll(packages, x => new string('a', 40) + " " + x + " 1024");
			File.WriteAllLines(Path.Combine(_feed, "RELEASES"), lines);
		}

		private static UpdaterViewModel Check()
		{
			var updater = new UpdaterViewModel();
			updater.CheckForUpdate("test");
			var clock = Stopwatch.StartNew();
			while (updater.LastCheckForUpdate == null && clock.Elapsed < TimeSpan.FromSeconds(20))
				Thread.Sleep(50);
			Assert.NotNull(updater.LastCheckForUpdate);
			return updater;
		}

		[Fact]
		public void ACheckOffersTheNewestFullReleaseAboveTheRunningVersion()
		{
			var next = new Version(_running.Major + 1, 2, 3, 4);
			Feed("zalbera-0.0.1.0-full.nupkg", "zalbera-" + new Version(_running.Major + 1, 0, 0, 0) + "-full.nupkg",
				"zalbera-" + next + "-full.nupkg", "zalbera-" + new Version(_running.Major + 2, 0, 0, 0) + "-delta.nupkg");

			var updater = Check();

			Assert.True(updater.IsUpdateAvailable);
			Assert.Equal(next.ToString(), updater.UpdateVersion);
		}

		[Fact]
		public void AFeedNoNewerThanTheRunningVersionOffersNothing()
		{
			Feed("zalbera-" + _running + "-full.nupkg");

			var updater = Check();

			Assert.False(updater.IsUpdateAvailable);
			// An equal version is not newer, so UpdateVersion stays null.
			Assert.Null(updater.UpdateVersion);
		}
	}
}
