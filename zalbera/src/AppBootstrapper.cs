namespace zalbera
{
	using System.ComponentModel.Composition;
	using System.ComponentModel.Composition.Hosting;
	using System.Globalization;
	using System.Threading;
	using Caliburn.Micro.Toolkit;
	using Crestron.Zalbera.Presentation.Core.Utilities;
	using zalbera.app;
	using zalbera.app.index;
	using zalbera.utilities;
	using zalbera.ViewModels;
	using Settings = zalbera.app.Settings.Settings;

	/// <summary>
	/// Composes the app and shows ShellViewModel. Besides the window manager and the event
	/// aggregator it exports what the app fetches with IoC.Get and marks with no [Export]: the
	/// settings, the updater, the instance's IPC server and the receiver index.
	/// </summary>
	public class AppBootstrapper : ToolkitBootstrapper<ShellViewModel>
	{
		protected override void AddExportedValue(CompositionBatch batch)
		{
			base.AddExportedValue(batch);

			var settings = new Settings();
			batch.AddExportedValue(settings);
			// Hashes in the logs show their input in debug mode, read once as the app starts.
			DataProtectionExtensions.Instance.IsDebugMode = settings.IsDebugMode;
			// The configured language applies from the start (a change takes a restart): to the
			// interface, and to the user agent the senders send, which needs it set first.
			CultureInfo culture;
			try
			{
				culture = settings.GetConfigCultureInfo();
			}
			catch (CultureNotFoundException)
			{
				culture = CultureInfo.CurrentUICulture;
			}
			Thread.CurrentThread.CurrentUICulture = culture;
			SystemInfo.ThreeLetterWindowsLanguageName = culture.ThreeLetterWindowsLanguageName;
			batch.AddExportedValue(new UpdaterViewModel());
			batch.AddExportedValue(new InterProcessMessaging(App.Instance));

			var index = new ZalbeRaIndex(Settings.UserSettingsPath);
			index.Initialize();
			batch.AddExportedValue(index);
		}
	}
}
