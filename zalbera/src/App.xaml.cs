namespace zalbera
{
	using System;
	using System.Linq;
	using System.Threading;
	using System.Windows;
	using zalbera.app;
	using zalbera.utilities;

	/// <summary>
	/// The start of zalbera.exe: the installer's arguments first, then one instance a user (a
	/// second one hands its input to the first and exits), then the bootstrapper, which shows the
	/// shell.
	/// </summary>
	public partial class App : Application
	{
		private Mutex _instanceMutex;

		public static string AppName => UpdaterViewModel.AppName;

		/// <summary>
		/// The pipe (and mutex) name of the running instance: one a user.
		/// </summary>
		public static string Instance => AppName + "." + Environment.UserName;

		/// <summary>
		/// The launch argument: a file to open or a present:/zalbera:/crestron-zalbera: URI.
		/// </summary>
		public string Input { get; private set; }

		protected override void OnStartup(StartupEventArgs e)
		{
			if (UpdaterViewModel.CheckInstallation(e) != UpdaterViewModel.ExecutionContext.Normal)
			{
				Shutdown();
				return;
			}

			Input = e.Args.FirstOrDefault();

			_instanceMutex = new Mutex(true, Instance, out var isFirstInstance);
			if (!isFirstInstance)
			{
				var sent = new ManualResetEvent(false);
				InterProcessMessaging.Send(Instance,
					string.IsNullOrWhiteSpace(Input) ? InterProcessMessaging.Types.SetForeground : InterProcessMessaging.Types.InputFile,
					Input ?? string.Empty, (instance, transaction, type, message) => sent.Set());
				sent.WaitOne(TimeSpan.FromSeconds(10));
				Shutdown();
				return;
			}

			// The bootstrapper hooks Startup, which base.OnStartup raises.
			new AppBootstrapper();
			base.OnStartup(e);
		}
	}
}
