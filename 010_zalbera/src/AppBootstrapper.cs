namespace zalbera
{
	using System.ComponentModel.Composition;
	using System.ComponentModel.Composition.Hosting;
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
			batch.AddExportedValue(new UpdaterViewModel());
			batch.AddExportedValue(new InterProcessMessaging(App.Instance));

			var index = new ZalbeRaIndex(Settings.UserSettingsPath);
			index.Initialize();
			batch.AddExportedValue(index);
		}
	}
}
