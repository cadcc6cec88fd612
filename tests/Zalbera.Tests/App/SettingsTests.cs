/*
 * Exercises Settings against a user folder. The constructor points SettingsHelper.UserSettingsPath
 * at that folder, and Dispose restores the path and deletes the folder. Each test constructs
 * Settings, which loads from the folder, and calls Shutdown. A save is checked by polling until a
 * fresh Settings reads back the saved user name. The other cases write config.xml or config.ini by
 * hand before loading.
 */
namespace Zalbera.Tests.App
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Threading;
	using Crestron.Zalbera.Presentation.Core;
	using zalbera.app.Settings;
	using Xunit;

	// The user settings folder is static: never at the same time as another test of the settings.
	[Collection("Settings")]
	public class SettingsTests : IDisposable
	{
		private readonly string _userFolder = Path.Combine(Path.GetTempPath(), "zalbera-settings-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Captured when the test is constructed, so that Dispose can put back the path that other
		/// tests expect.
		/// </summary>
		private readonly string _userSettingsPath = SettingsHelper.UserSettingsPath;

		public SettingsTests()
		{
			Directory.CreateDirectory(_userFolder);
			SettingsHelper.UserSettingsPath = _userFolder;
		}

		public void Dispose()
		{
			SettingsHelper.UserSettingsPath = _userSettingsPath;
			Directory.Delete(_userFolder, true);
		}

		[Fact]
		public void SavedSettingsLoadBackFromTheUserFolder()
		{
			var settings = new Settings();
			settings.IsRealtime = false;
			settings.ExtendedDisplayPos = ExtendedDisplayPosition.LeftMost;
			settings.DiscoverScanTime = TimeSpan.FromSeconds(3.5);
			settings.SaveUserName("alice");
			settings.Shutdown();

			// The write runs on the settings queue: wait for the file to hold it (bounded).
			Settings loaded = null;
			var clock = Stopwatch.StartNew();
			while (clock.Elapsed < TimeSpan.FromSeconds(10))
			{
				// A fresh Settings is built on each pass because the file can exist before it
				// holds the saved name.
				if (File.Exists(Settings.UserConfigPath))
				{
					loaded = new Settings();
					loaded.Shutdown();
					if (loaded.UserName == "alice")
						break;
				}
				Thread.Sleep(50);
			}

			// loaded stays null only if the file never appeared within the 10 s loop.
			Assert.NotNull(loaded);
			Assert.Equal("alice", loaded.UserName);
			Assert.False(loaded.IsRealtime);
			Assert.Equal(ExtendedDisplayPosition.LeftMost, loaded.ExtendedDisplayPos);
			Assert.Equal(TimeSpan.FromSeconds(3.5), loaded.DiscoverScanTime);
		}

		[Fact]
		public void AUserFileWithAnUpdateSectionAloneLoads()
		{
			// Only the update section is present, and loading must still read its virtual display
			// flag.
			File.WriteAllText(Path.Combine(_userFolder, "config.xml"),
				"<settings><update><Update.virtualDisplaySetting>false</Update.virtualDisplaySetting></update></settings>");
			var settings = new Settings();
			settings.Shutdown();

			Assert.False(settings.EnableVirtualDisplay);
		}

		/// <summary>
		/// The rows show the address read from the setup file name. Zero-padded parts read as
		/// octal, so 0010 is 8, and 0x parts read as hex. A name with no address gives an empty
		/// string.
		/// </summary>
		[Theory]
		[InlineData("Setup_10.0.0.5.exe", "10.0.0.5")]
		[InlineData("setup_0010.0000.0000.0005.exe", "8.0.0.5")]
		[InlineData("setup_0x0A.0x00.0x00.0x05.exe", "10.0.0.5")]
		[InlineData("setup.exe", "")]
		public void SetupFileNameGivesTheReceiverAddressOnce(string setupFileName, string address)
		{
			File.WriteAllLines(Path.Combine(_userFolder, "config.ini"), new[] { "[application]", "setup.file.name=" + setupFileName });
			var settings = new Settings();
			settings.Shutdown();

			Assert.Equal(address, settings.GetSetupAppIpAddress());
			// A second call returns empty, so the address is handed out only once.
			Assert.Equal("", settings.GetSetupAppIpAddress());
		}
	}
}
