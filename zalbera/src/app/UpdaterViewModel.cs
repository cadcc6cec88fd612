/*
 * Holds the application's self-update logic, built on Squirrel's UpdateManager. The static half
 * runs at startup: CheckInstallation reads the command line, sends Squirrel lifecycle events to
 * handlers that create or remove shortcuts, file associations, URI schemes and settings, and the
 * elevated setup path registers file associations. The instance half is a Caliburn screen:
 * CheckForUpdate and Update put work on one background queue, and that work sets the IsChecking,
 * IsUpdateAvailable, IsUpdating and IsUpdated flags. Each flag change recomputes Status and raises
 * a matching event. Every update manager comes from CreateManager, which reads the update path
 * from Settings and picks an FTP downloader for ftp sources.
 */
using Crestron.Zalbera.Common.Impl.Logger;
using Crestron.Zalbera.Presentation.Core;
using Crestron.Zalbera.Presentation.Core.Utilities;
using zalbera.app.Settings;
using Caliburn.Micro;
using Caliburn.Micro.Toolkit.ComponentModel;
using CSharp.Toolkit.Tasks;
using CSharp.Toolkit;
using CSharp.Toolkit.Common;
using CSharp.Toolkit.Extensions;
using NuGet;
using Squirrel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using Avu = zalbera.utilities;

namespace zalbera.app
{
	public class UpdaterViewModel : ScreenEx
	{
		#region TASK

		/// <summary>
		/// Both CheckForUpdate and Update put their work on this one queue instead of running it on
		/// the caller's thread.
		/// </summary>
		private readonly BackgroundTaskQueue _work =
			new BackgroundTaskQueue("tasks.update");

		#region LOGIC

		public const string ProgramId = "Crestron.ZalbeRa.1";

		public static string ParamShow = "show";
		public static string ParamClose = "close";
		public static string ParamCode = "code";

		public static string ShowDefualt = "default";
		public static string ShowNormal = "normal";
		public static string ShowMinimized = "minimized";
		public static string ShowLowerRight = "lowerright";
		public static string ShowLowerLeft = "lowerleft";
		public static string ShowUpperRight = "upperright";
		public static string ShowUpperLeft = "upperleft";

		/// <summary>
		/// Tells the caller how the process was started. Install covers any Squirrel lifecycle
		/// argument, ElevatedSetup covers the self-relaunch made by IsElevatedSetupNeeded, and
		/// Normal covers everything else.
		/// </summary>
		public enum ExecutionContext
		{
			Normal,
			Install,
			ElevatedSetup
		}

		/// <summary>
		/// A new array is returned on each read. AssociateSchemes and DeassociateSchemes walk the
		/// same three schemes, so registering and removing stay symmetric.
		/// </summary>
		public static IEnumerable<string> UriSchemes => new[] {"present", "zalbera", "crestron-zalbera"};

		/// <summary>
		/// Set only by OnFirstRun, when Squirrel passes --squirrel-firstrun.
		/// </summary>
		public static bool IsFirstRun { get; private set; }

		/// <summary>
		/// Computed once by asking a freshly created UpdateManager, then cached in
		/// _isMachineWideInstall. Every association method uses this value to choose the machine
		/// hive or the user hive.
		/// </summary>
		public static bool IsMachineWideInstall
		{
			get
			{
				if (_isMachineWideInstall == null)
				{
					using (var mgr = CreateManager())
					{
						var isMachineWideInstall = mgr.IsMachineWideInstall;
						_isMachineWideInstall = isMachineWideInstall;
						Logging.WriteToLog(Log.MessageType.Warning, DateTime.Now, Tag, isMachineWideInstall ? " Machine-Wide Installed" : "User-Only Installed");
					}
				}

				return _isMachineWideInstall.Value;
			}
		}

		/// <summary>
		/// Cached after the first read. If the identity is null or the role check throws, the value
		/// is false and stays false for the life of the process.
		/// </summary>
		public static bool IsAdmin
		{
			get
			{
				if (_isAdmin == null)
				{
					try
					{
						var id = WindowsIdentity.GetCurrent();
						_isAdmin = id != null && new WindowsPrincipal(id).IsInRole(WindowsBuiltInRole.Administrator);
						Logging.WriteToLog(Log.MessageType.Notice, DateTime.Now, Tag, String.Format("Updater.IsAdmin= {0}",  (bool) _isAdmin)  );
					}
					catch(Exception ex)
					{
						_isAdmin = false;
						Logging.WriteToLog(Log.MessageType.Error, DateTime.Now, Tag, String.Format("Updater.IsAdmin  EXCEPTION  {0}",  ex)  );
					}
				}

				return _isAdmin.Value;
			}
		}

		public static string AppName
		{
			get
			{
				if (string.IsNullOrWhiteSpace(_appName))
				{
					_appName = Path.GetFileNameWithoutExtension(AppPath);
				}

				return _appName;
			}
		}

		public static string AppNameWithExtension
		{
			get
			{
				if (string.IsNullOrWhiteSpace(_appNameWithExtension))
				{
					_appNameWithExtension = Path.GetFileName(AppPath);
				}

				return _appNameWithExtension;
			}
		}

		public static string AppDirectory
		{
			get
			{
				if (string.IsNullOrWhiteSpace(_appDirectory))
				{
					_appDirectory = Path.GetDirectoryName(AppPath) ?? string.Empty;
				}

				return _appDirectory;
			}
		}

		/// <summary>
		/// The other path properties derive from this one. For example, if the executing assembly
		/// is C:\Root\app-1.0\App.exe, then AppDirectory is C:\Root\app-1.0, ManagerDirectory is
		/// C:\Root, ManagerPath is C:\Root\Update.exe and AppIconPath is C:\Root\zalbera2.ico.
		/// </summary>
		public static string AppPath
		{
			get
			{
				if (string.IsNullOrWhiteSpace(_appPath))
				{
					_appPath = Assembly.GetExecutingAssembly().Location;
				}

				return _appPath;
			}
		}

		/// <summary>
		/// The icon lives in the manager directory, one level above the versioned app folder.
		/// UpdateIcon copies it there during setup.
		/// </summary>
		public static string AppIconPath
		{
			get
			{
				if (string.IsNullOrWhiteSpace(_appIconPath))
				{
					_appIconPath = Path.GetFullPath(Path.Combine(ManagerDirectory, app_icon));
				}

				return _appIconPath;
			}
		}

		public static string ManagerName
		{
			get { return "Update"; }
		}

		/// <summary>
		/// The parent of the app directory, normalized by GetFullPath so that the ".." is resolved.
		/// </summary>
		public static string ManagerDirectory
		{
			get
			{
				if (string.IsNullOrWhiteSpace(_managerDirectory))
				{
					_managerDirectory = Path.GetFullPath(Path.Combine(AppDirectory, ".."));
				}

				return _managerDirectory;
			}
		}

		public static string ManagerPath
		{
			get
			{
				if (string.IsNullOrWhiteSpace(_managerPath))
				{
					_managerPath = Path.GetFullPath(Path.Combine(ManagerDirectory, ManagerName + ".exe"));
				}

				return _managerPath;
			}
		}

		private static UpdateManager CreateManager()
		{
			IFileDownloader fileDownloader = null;

			var updatePath = Settings.Settings.GetUpdatePath();
			Uri uri;

			if (Uri.TryCreate(updatePath, UriKind.Absolute, out uri) && uri.Scheme.Equals(Uri.UriSchemeFtp))
			{
				fileDownloader = new FtpDownloader(updatePath);
				updatePath = updatePath.Replace(uri.Scheme, Uri.UriSchemeHttp);
            }

			return new UpdateManager(updatePath, AppName, null, fileDownloader);
		}
		/// <summary>
		/// Empty until InternalUpdateAsync blocks an update because the peripheral version is too
		/// low. After that it returns the warning text loaded from resources.
		/// </summary>
		public string UpdateWarning
		{
			get 
			{
				if (_updateWarningEnable)
				{
					return _updateWarning;
				}
				else
				{
					return string.Empty;
				}
			}
		}

		public DateTime? LastCheckForUpdate
		{
			get { return _lastCheckForUpdate; }
			set { UpdateProperty(ref _lastCheckForUpdate, value); }
		}

		public string LastCheckForUpdateView
		{
			get { return _lastCheckForUpdateView; }
			set { UpdateProperty(ref _lastCheckForUpdateView, value); }
		}

		public bool IsCheckingForUpdates
		{
			get { return _isCheckingForUpdates; }
			// The change callback runs the status refresh and event chain in
			// OnIsCheckingForUpdatesChanged. The other three state flags below follow the same
			// pattern.
			set { UpdateProperty(ref _isCheckingForUpdates, value, OnIsCheckingForUpdatesChanged); }
		}

		public bool IsUpdateAvailable
		{
			get { return _isUpdateAvailable; }
			set { UpdateProperty(ref _isUpdateAvailable, value, OnIsUpdateAvailableChanged); }
		}

		public bool IsUpdated
		{
			get { return _isUpdated; }
			set { UpdateProperty(ref _isUpdated, value, OnIsUpdatedChanged); }
		}

		public bool IsUpdating
		{
			get { return _isUpdating; }
			set { UpdateProperty(ref _isUpdating, value, OnIsUpdatingChanged); }
		}

		public bool IsWriteAccess
		{
			get { return _isWriteAccess; }
			set { UpdateProperty(ref _isWriteAccess, value); }
		}

		public string UpdateVersion
		{
			get { return _updateVersion; }
			set { UpdateProperty(ref _updateVersion, value); }
		}

		public string Status
		{
			get { return _status; }
			set { UpdateProperty(ref _status, value); }
		}

		/// <summary>
		/// Each of the four change handlers does the same three steps in the same order: it raises
		/// the property notification, recomputes Status from all flags, and then tells event
		/// subscribers the new value.
		/// </summary>
		private void OnIsUpdatedChanged(bool old, bool @new)
		{
			NotifyOfPropertyChange("IsUpdated");
			UpdateStatus();
			RaiseIsUpdatedChanged(@new);
		}

		private void OnIsUpdatingChanged(bool old, bool @new)
		{
			NotifyOfPropertyChange("IsUpdating");
			UpdateStatus();
			RaiseIsUpdatingChanged(@new);
		}

		private void OnIsUpdateAvailableChanged(bool old, bool @new)
		{
			NotifyOfPropertyChange("IsUpdateAvailable");
			UpdateStatus();
			RaiseIsUpdateAvailableChanged(@new);
		}

		private void OnIsCheckingForUpdatesChanged(bool old, bool @new)
		{
			NotifyOfPropertyChange("IsCheckingForUpdates");
			UpdateStatus();
			RaiseIsCheckingForUpdatesChanged(@new);
		}

		public event Action<UpdaterViewModel, bool> IsCheckingForUpdatesChanged;

		public event Action<UpdaterViewModel, bool> IsUpdateAvailableChanged;

		public event Action<UpdaterViewModel, bool> IsUpdatingChanged;

		public event Action<UpdaterViewModel, bool> IsUpdatedChanged;

		/// <summary>
		/// The delegate is copied to a local before the null check, so a subscriber removed between
		/// the check and the call cannot cause a null invocation.
		/// </summary>
		private void RaiseIsUpdatedChanged(bool value)
		{
			var roles = IsUpdatedChanged;

			if (roles != null)
			{
				roles(this, value);
			}
		}

		private void RaiseIsUpdatingChanged(bool value)
		{
			var roles = IsUpdatingChanged;

			if (roles != null)
			{
				roles(this, value);
			}
		}

		private void RaiseIsUpdateAvailableChanged(bool value)
		{
			var roles = IsUpdateAvailableChanged;

			if (roles != null)
			{
				roles(this, value);
			}
		}

		private void RaiseIsCheckingForUpdatesChanged(bool value)
		{
			var roles = IsCheckingForUpdatesChanged;

			if (roles != null)
			{
				roles(this, value);
			}
		}

		#endregion

		#region Squirrel Install and Deployment Handlers

		/// <summary>
		/// Matching uses substrings, so an argument such as --squirrel-install sets Install, and
		/// any argument that contains elevated-setup sets ElevatedSetup. HandleSquirrelEvents runs
		/// for every context. Its exceptions, including a malformed version argument, are logged
		/// here and do not propagate, so the caller always gets a context back.
		/// </summary>
		public static ExecutionContext CheckInstallation(StartupEventArgs e)
		{
			if (e == null)
			{
				return ExecutionContext.Normal;
			}

			var ctx = ExecutionContext.Normal;

			var setupWithArgs = new[]
			{
				"squirrel-install",
				"squirrel-updated",
				"squirrel-obsolete",
				"squirrel-uninstall",
			};

			if (e.Args.Any(x => setupWithArgs.Any(x.Contains)))
			{
				ctx = ExecutionContext.Install;
			}
			else if (e.Args.Any(x => x.Contains(ElevatedSetup)))
			{
				ctx = ExecutionContext.ElevatedSetup;
			}

			if (ctx != ExecutionContext.Normal || e.Args.Any(x => x.Contains("squirrel-firstrun")))
			{
				Logging.WriteToLog(Log.MessageType.Notice, DateTime.Now, Tag, String.Format("CheckInstallation, arguments {0} ",  e.Args.Concatenate()));
			}

			// This branch is reached when IsElevatedSetupNeeded relaunches the executable with the
			// runas verb and --elevated-setup.
			if (ctx == ExecutionContext.ElevatedSetup)
			{
				SetupElevated();
			}

			try
			{
				HandleSquirrelEvents(
					OnInitialInstall,
					OnAppUpdate,
					OnAppObsoleted,
					OnAppUninstall,
					OnFirstRun,
					e.Args);
			}
			catch (Exception ex)
			{
				if (ctx != ExecutionContext.Normal)
				{
					Logging.WriteToLog(Log.MessageType.Error, DateTime.Now, Tag, String.Format("CheckInstallation, ExecutionContext {0}, arguments {1},  EXCEPTION {2}",  ctx, e.Args.Concatenate(), ex)  );
				}
				else
				{
					Logging.WriteToLog(Log.MessageType.Error, DateTime.Now, Tag, String.Format("CheckInstallation, ExecutionContext {0}, EXCEPTION  {1}",  ctx, ex)  );
				}
			}
			finally
			{
				if (ctx != ExecutionContext.Normal)
				{
					Logging.WriteToLog(Log.MessageType.Notice, DateTime.Now, Tag, String.Format("CheckInstallation: Finally Exiting, arguments {0}",   e.Args.Concatenate())  );
				}
			}

			return ctx;
		}

		/// <summary>
		/// Only the first argument chooses the action, and it must match exactly. For example,
		/// ["--squirrel-firstrun"] calls onFirstRun, and ["--squirrel-updated", "1.2.3"] calls
		/// onAppUpdate with version 1.2.3. Any other count, an unknown key, or no arguments does
		/// nothing. A null handler becomes a no-op.
		/// </summary>
		public static void HandleSquirrelEvents(
			Action<Version> onInitialInstall = null,
			Action<Version> onAppUpdate = null,
			Action<Version> onAppObsoleted = null,
			Action<Version> onAppUninstall = null,
			Action onFirstRun = null,
			string[] arguments = null)
		{
			var emptyAction = new Action<Version>(v => { });
			// When no arguments are passed, the process command line is used, minus element 0,
			// which is the executable path.
			var args = arguments ?? Environment.GetCommandLineArgs().Skip(1).ToArray(); // strip executable
			if (args.Length == 0)
			{
				return;
			}

			var lookup = new[]
			{
					new { Key = "--squirrel-install", Value = onInitialInstall ?? emptyAction },
					new { Key = "--squirrel-updated", Value = onAppUpdate ?? emptyAction },
					new { Key = "--squirrel-obsolete", Value = onAppObsoleted ?? emptyAction },
					new { Key = "--squirrel-uninstall", Value = onAppUninstall ?? emptyAction }
			}.ToDictionary(k => k.Key, v => v.Value);

			if (args[0].Equals("--squirrel-firstrun"))
			{
				(onFirstRun ?? (() => { }))();
				return;
			}

			if (args.Length != 2) return;
			if (!lookup.ContainsKey(args[0])) return;

			// The version is parsed outside the try below, so a malformed version string throws to
			// the caller instead of being logged here.
			var version = new Version(args[1]);
			try
			{
				lookup[args[0]](version);
			}
			catch (Exception ex)
			{
				Logging.WriteToLog(Log.MessageType.Error, DateTime.Now, Tag, String.Format("HandleSquirrelEvents  EXCEPTION  {0}",   ex)  );
			}
		}

		private static void OnFirstRun()
		{
			using (var mgr = CreateManager())
			{
				Logging.WriteToLog(Log.MessageType.Notice, DateTime.Now, Tag, String.Format("Updater.OnFirstRun, path = {0}",   mgr.RootAppDirectory)  );
				IsFirstRun = true;
			}
		}

		/// <summary>
		/// The order matters: the shortcut is removed and running instances are closed first. After
		/// that the user config file, the file associations and the URI schemes are removed from
		/// the hive chosen by IsMachineWideInstall.
		/// </summary>
		private static void OnAppUninstall(Version version)
		{
			using (var mgr = CreateManager())
			{
				Logging.WriteToLog(Log.MessageType.Notice, DateTime.Now, Tag, String.Format("Updater.OnAppUninstall  {0} path= {1}",  version.ToString(), mgr.RootAppDirectory)  );

				Avu.ShortcutSettings.RemoveShortcut(mgr);

				TerminateProcesses();
				RemoveUserSettings();
				DeassociateFiles();
				DeassociateSchemes();
			}
		}

		/// <summary>
		/// Any failure while deleting the user config is swallowed, so the uninstall continues.
		/// </summary>
		private static void RemoveUserSettings()
        {
			try
			{
				var userConfig = Settings.Settings.UserConfigPath;
				Logging.WriteToLog(Log.MessageType.Notice, DateTime.Now, Tag, "Updater.Settings.Remove " + userConfig);

				if (File.Exists(userConfig))
                {
					File.Delete(userConfig);
                }
            }
			catch (Exception)
			{
            }
        }

		/// <summary>
		/// Only processes with a main window are asked to close. Each one gets three seconds and is
		/// then killed. Processes without a window are logged but left running. An exception for
		/// one process is logged, and the loop moves on to the next.
		/// </summary>
		private static void TerminateProcesses()
        {
			Logging.WriteToLog(Log.MessageType.Notice, DateTime.Now, Tag, String.Format("Updater.TerminateProcesses App = {0}",  AppName)  );

			var processes = Process.GetProcessesByName(AppName);
			Logging.WriteToLog(Log.MessageType.Notice, DateTime.Now, Tag, String.Format("Updater.TerminateProcesses, process count = {0}",   processes.Length)  );

			if (processes.Length == 0)
			{
				return;
			}

			foreach (var process in processes)
			{
				if (process != null)
				{
					Logging.WriteToLog(Log.MessageType.Notice, DateTime.Now, Tag, String.Format("Updater.TerminateProcesses Process Name {0} - Window Handle = {1}", process.ProcessName, process.MainWindowHandle)  );
					try
					{
						if (process.MainWindowHandle != IntPtr.Zero)
						{
							process.CloseMainWindow();
							process.WaitForExit(3000);
							if (!process.HasExited)
							{
								process.Kill();

                                Logging.WriteToLog(Log.MessageType.Warning, DateTime.Now, Tag, String.Format("Updater.TerminateProcess, Name {0}, process failed to exit",  process.ProcessName)  );
                            }
							else
							{
                                Logging.WriteToLog(Log.MessageType.Warning, DateTime.Now, Tag, String.Format("Updater.TerminateProcess, Name {0}, process exited successfully",  process.ProcessName)  );
                            }
						}
					}
					catch(Exception ex)
					{
                        Logging.WriteToLog(Log.MessageType.Error, DateTime.Now, Tag, String.Format("Updater.TerminateProcesses, process name {0},  exception  {1}", 	process.ProcessName, ex)  );
                    }
				}
			}
		}
		private static void OnAppObsoleted(Version version)
		{
			using (var mgr = CreateManager())
			{
                Logging.WriteToLog(Log.MessageType.Notice, DateTime.Now, Tag, String.Format("Updater.OnAppObsoleted  {0},path= {1}",  version,  mgr.RootAppDirectory)  );
            }
		}

		/// <summary>
		/// Runs setup with updateOnly true, which is passed on to the shortcut helper. An initial
		/// install passes false.
		/// </summary>
		private static void OnAppUpdate(Version version)
		{
			using (var mgr = CreateManager())
			{
                Logging.WriteToLog(Log.MessageType.Notice, DateTime.Now, Tag, String.Format("Updater.OnAppUpdate {0}, path= {1}", version, mgr.RootAppDirectory)  );
                Setup(mgr, true);
			}
		}

		private static void OnInitialInstall(Version version)
		{
			using (var mgr = CreateManager())
			{
                Logging.WriteToLog(Log.MessageType.Notice, DateTime.Now, Tag, String.Format("Updater.OnInitialInstall  {0},  path= {1}",  version,  mgr.RootAppDirectory)  );
                Setup(mgr, false);
			}
		}

		/// <summary>
		/// Exceptions from the shortcut or association steps are not caught here. They reach the
		/// catch in HandleSquirrelEvents. UpdateIcon handles its own errors.
		/// </summary>
		private static void Setup(UpdateManager mgr, bool updateOnly)
		{
            Logging.WriteToLog(Log.MessageType.Notice, DateTime.Now, Tag, String.Format("Updater.Setup  update only= {0}",   updateOnly)  );

            try
			{
				UpdateIcon();
                Avu.ShortcutSettings.CreateShortcut(mgr, updateOnly);
				AssociateFiles();
				AssociateSchemes();
			}
			finally
			{
				Logging.WriteToLog(Log.MessageType.Notice, DateTime.Now, Tag, "Updater.Setup  EXIT"  );
			}
		}

		/// <summary>
		/// Only file associations are redone here. Scheme registration and shortcuts belong to the
		/// install and update handlers.
		/// </summary>
		private static void SetupElevated()
		{
            Logging.WriteToLog(Log.MessageType.Notice, DateTime.Now, Tag, String.Format("Updater.SetupElevated  IsAdmin= {0}",   IsAdmin)  );
            AssociateFiles();
		}

		#endregion

		#region File/Scheme Association

		/// <summary>
		/// Both .present and .roomlist are mapped to ProgramId under the machine or the user hive.
		/// The icon path and executable path are quoted for the registry. RaiseAssociationChange
		/// runs after both writes.
		/// </summary>
		private static void AssociateFiles()
		{
			Logging.WriteToLog(Log.MessageType.Notice, DateTime.Now, Tag, "Updater.AssociateFiles"  );

			try
			{
				var progId = ProgramId;
				var description = BuildSystem.Description;
				var iconPath = Avu.RegistrySettings.WrapWithQuotes(AppIconPath);
				var appPath = Avu.RegistrySettings.WrapWithQuotes(AppPath);
				var args = new string[0];

				if (IsMachineWideInstall)
				{
					Avu.RegistrySettings.Machine.Associate(".present", progId, description, iconPath, appPath, args);
					Avu.RegistrySettings.Machine.Associate(".roomlist", progId, description, iconPath, appPath, args);
				}
				else
				{
					Avu.RegistrySettings.User.Associate(".present", progId, description, iconPath, appPath, args);
					Avu.RegistrySettings.User.Associate(".roomlist", progId, description, iconPath, appPath, args);
				}

				Avu.RegistrySettings.RaiseAssociationChange();
			}
			finally
			{
				Logging.WriteToLog(Log.MessageType.Notice, DateTime.Now, Tag, "Updater.AssociateFiles  EXIT"  );
			}
		}

		/// <summary>
		/// Removes the association by ProgramId alone, using the same hive rule as AssociateFiles.
		/// Errors propagate after the exit log.
		/// </summary>
		private static void DeassociateFiles()
		{
			Logging.WriteToLog(Log.MessageType.Notice, DateTime.Now, Tag, "Updater.DeassociateFiles"  );
			try
			{
				if (IsMachineWideInstall)
				{
					Avu.RegistrySettings.Machine.Deassociate(ProgramId);
				}
				else
				{
					Avu.RegistrySettings.User.Deassociate(ProgramId);
				}

				Avu.RegistrySettings.RaiseAssociationChange();
			}
			finally
			{
				Logging.WriteToLog(Log.MessageType.Notice, DateTime.Now, Tag, "Updater.DeassociateFiles  EXIT"  );
			}
		}

		/// <summary>
		/// Each scheme from UriSchemes is registered to the quoted executable path with no extra
		/// arguments. The hive is chosen separately for each scheme, but because
		/// IsMachineWideInstall is cached, all schemes go to the same hive.
		/// </summary>
		private static void AssociateSchemes()
		{
			Logging.WriteToLog(Log.MessageType.Notice, DateTime.Now, Tag, "Updater.AssociateSchemes"  );

			var schemes = UriSchemes;

			if (schemes == null)
			{
				return;
			}

			try
			{
				var appPath = Avu.RegistrySettings.WrapWithQuotes(AppPath);
				var args = new string[0];

				foreach (var scheme in schemes)
				{
					if (IsMachineWideInstall)
					{
						Avu.RegistrySettings.Machine.AssociateScheme(scheme, appPath, args);
					}
					else
					{
						Avu.RegistrySettings.User.AssociateScheme(scheme, appPath, args);
					}
				}
			}
			finally
			{
				Logging.WriteToLog(Log.MessageType.Notice, DateTime.Now, Tag, "Updater.AssociateSchemes  EXIT"  );
			}
		}

		private static void DeassociateSchemes()
		{
			Logging.WriteToLog(Log.MessageType.Notice, DateTime.Now, Tag, "Updater.DeassociateSchemes"  );
			var schemes = UriSchemes;

			if (schemes == null)
			{
				return;
			}

			try
			{
				foreach (var scheme in schemes)
				{
					if (IsMachineWideInstall)
					{
						Avu.RegistrySettings.Machine.DeassociateScheme(scheme);
					}
					else
					{
						Avu.RegistrySettings.User.DeassociateScheme(scheme);
					}
				}
			}
			finally
			{
				Logging.WriteToLog(Log.MessageType.Notice, DateTime.Now, Tag, "Updater.DeassociateSchemes  EXIT"  );
			}
		}

		#endregion

		#region Elevated Setup

		/// <summary>
		/// An administrator runs SetupElevated in this process. Anyone else starts a copy of this
		/// executable with the runas verb and --elevated-setup; CheckInstallation in that copy then
		/// detects the argument and performs the setup. A failed or declined launch is logged and
		/// not retried.
		/// </summary>
		public static void IsElevatedSetupNeeded()
		{
			try
			{
				if (IsAdmin)
				{
					SetupElevated();
				}
				else
				{
					var startInfo = new ProcessStartInfo
					{
						UseShellExecute = true,
						WorkingDirectory = Environment.CurrentDirectory,
						FileName = AppPath,
						Arguments = "--" + ElevatedSetup,
						Verb = "runas" // Provides Run as Administrator
					};

					Logging.WriteToLog(Log.MessageType.Notice, DateTime.Now, Tag, String.Format("Updater.IsElevatedSetupNeeded  ELEVATED SETUP  file= {0}  args= {1}  working dir= {2}", 	startInfo.FileName, startInfo.Arguments, startInfo.WorkingDirectory)  );

					try
					{
						Process.Start(startInfo);
					}
					catch (Exception ex)
					{
						Logging.WriteToLog(Log.MessageType.Error, DateTime.Now, Tag, String.Format("Updater.IsElevatedSetupNeeded  ELEVATED SETUP  EXCEPTION  {0}",   ex)  );
					}
				}
			}
			catch (Exception ex)
			{
				Logging.WriteToLog(Log.MessageType.Error, DateTime.Now, Tag, String.Format("Updater.IsElevatedSetupNeeded  EXCEPTION  {0}",   ex)  );
			}
		}

		#endregion

		/// <summary>
		/// Copies the icon from the versioned app folder to the manager directory and points the
		/// uninstall entry at the copy. File.Copy does not overwrite, so if the destination already
		/// exists the exception is logged and the uninstall entry is not updated.
		/// </summary>
		private static void UpdateIcon()
		{
			Logging.WriteToLog(Log.MessageType.Notice, DateTime.Now, Tag, "Updater.UpdateIcon"  );
			try
			{
				var source = Path.Combine(AppDirectory, app_icon);
				var destination = AppIconPath;

				File.Copy(source, destination);
				if (IsMachineWideInstall)
				{
					Avu.RegistrySettings.Machine.UpdateUninstall(AppName, destination);
				}
				else
				{
					Avu.RegistrySettings.User.UpdateUninstall(AppName, destination);
				}

				Avu.RegistrySettings.RaiseAssociationChange();
			}
			catch (Exception ex)
			{
				Logging.WriteToLog(Log.MessageType.Error, DateTime.Now, Tag, String.Format("Updater.UpdateIcon  EXCEPTION  {0}",   ex)  );
			}
			finally
			{
				Logging.WriteToLog(Log.MessageType.Notice, DateTime.Now, Tag, "Updater.UpdateIcon  EXIT"  );
			}
		}

		public void Initialize()
		{
			Logging.WriteToLog(Log.MessageType.Notice, DateTime.Now, Tag, "Updater.Initialize"  );
		}

		public void Shutdown()
		{
			Logging.WriteToLog(Log.MessageType.Notice, DateTime.Now, Tag, "Updater.Shutdown"  );
		}

		/// <summary>
		/// Returns right away. The check runs later on the background queue and reports its results
		/// through the state properties.
		/// </summary>
		public void CheckForUpdate(string origin)
		{
			Logging.WriteToLog(Log.MessageType.Warning, DateTime.Now, Tag, $"Updater.CheckForUpdate {origin}");
        
            _work.Queue(new Action(InternalCheckAsync));
		}

        public void Update()
        {
            _work.Queue(new Action(InternalUpdateAsync)); 
        }

        private static bool ValidateVersionUpdate(string current, string update)
        {
            VersionInfo currentVersion = new VersionInfo(current);
            VersionInfo updateVersion = new VersionInfo(update);

            return updateVersion > currentVersion;
        }

        /// <summary>
        /// Does nothing while an update has finished, is running or is being checked, or after a
        /// failed write-access test. Because IsWriteAccess starts as true, the first check always
        /// runs. If the package directory turns out not to be writable, later checks on this
        /// instance return at this guard.
        /// </summary>
        private async void InternalCheckAsync()
		{
			Log.Info(Tag,
				"Updater.InternalCheck  enter: IsUpdating={0}  IsUpdated={1} IsCheckingForUpdates={2} IsWriteAccess={3} LastCheckForUpdates={4}",
				IsUpdating, IsUpdated, IsCheckingForUpdates, IsWriteAccess, LastCheckForUpdate.ToString());

			if (IsUpdated || IsUpdating || IsCheckingForUpdates || !IsWriteAccess)
			{
				return;
			}

			IsCheckingForUpdates = true;

			using (var mgr = CreateManager())
			{
				try
				{
					var settings = IoC.Get<Settings.Settings>();
					var info = await mgr.CheckForUpdate(settings.ForceFullUpdate);
					// Squirrel listing releases to apply is not enough on its own. The result is
					// compared again below against the running version.
					var update = info.ReleasesToApply.Any();

					// Write access is tested on the package directory that Squirrel reports,
					// because updates are downloaded into it.
					IsWriteAccess = Avu.SecurityPolicies.IsDirectoryWriteable(info.PackageDirectory);

					if (IsWriteAccess && update)
					{
						foreach (var releaseEntry in info.ReleasesToApply.OrderBy(x => x.Version))
						{
							Log.Info(Tag, "Updater.InternalCheck  filename= {0}  is delta= {1}",
								releaseEntry.Filename, releaseEntry.IsDelta);
						}

						// The highest version among the pending releases becomes the candidate. If
						// the installed version cannot be read, the build version string is used
						// instead.
						var currentVersion = info.ReleasesToApply.OrderBy(x => x.Version).Last().Version.Version;

						var runningVersion = mgr.CurrentlyInstalledVersion();

                        update = ValidateVersionUpdate(runningVersion != null ? runningVersion.Version.ToString() : BuildSystem.Version,
                            currentVersion.ToString());

						if (update)
						{
							UpdateVersion = BuildSystem.ToString
							(
								currentVersion.Major,
								currentVersion.Minor,
								currentVersion.Build,
								currentVersion.Revision
							);
						}
						// This is reached only when there are pending releases and the directory
						// is writable. Otherwise IsUpdateAvailable keeps its earlier value.
						IsUpdateAvailable = update;
					}
				}
				catch (Exception ex)
				{
					Log.Error(Tag, "Updater.InternalCheck EXCEPTION= {0}", ex);
				}
				finally
				{
					// The check time is recorded in UTC, and the displayed copy is converted to
					// local time, whether the check succeeded or threw.
					var timestamp = DateTime.UtcNow;
					LastCheckForUpdate = timestamp;
					LastCheckForUpdateView = BuildSystem.ToCultureFormat(timestamp.ToLocalTime());
				}

				// Reached after the caught exception as well, so the checking flag is always
				// cleared once the manager was created.
				IsCheckingForUpdates = false;
			}
		}
		
		static bool WarnedOnce = false;
		/// <summary>
		/// Uses the same guard flags as the check, except write access. While a debugger is
		/// attached the update is only marked as done and no files are touched. Otherwise the
		/// releases are downloaded, every package must pass signature verification, and the
		/// peripheral version gate below may stop the update once per process.
		/// </summary>
		private async void InternalUpdateAsync()
		{
			if (IsUpdated || IsUpdating || IsCheckingForUpdates)
			{
				return;
			}

			IsUpdating = true;

			if (Debugger.IsAttached)
			{
				IsUpdated = true;
			}
			else
			{
				using (var mgr = CreateManager())
				{
					try
					{
						var settings = IoC.Get<Settings.Settings>();
						var updateInfo = await mgr.CheckForUpdate(settings.ForceFullUpdate);
						var updatePath = updateInfo.PackageDirectory;

						if (updateInfo.ReleasesToApply.Any())
						{
							var releases = updateInfo.ReleasesToApply.OrderBy(x => x.Version);
							await mgr.DownloadReleases(releases.ToList());

							// Every release's signature is verified; the first release in version
							// order is the one whose embedded executable is inspected.
							var nugetPacakageFile = Path.Combine(updatePath, releases.FirstOrDefault().Filename);

							Log.Info(Tag, "Updater.InternalUpdate, verify signature for package file: {0}", nugetPacakageFile);

							var packageVerified = await Avu.NuGetPkgVerifier.PackageVerifyAsync(nugetPacakageFile);
							// The && short-circuits, so once one package fails, the remaining
							// packages are not checked and the result stays false.
							foreach (var release in releases.Skip(1))
							{
								packageVerified = packageVerified && await Avu.NuGetPkgVerifier.PackageVerifyAsync(Path.Combine(updatePath, release.Filename));
							}

							// WarnedOnce is static. After one blocked attempt, the next Update
							// call skips this gate and applies the update.
							if (packageVerified && nugetPacakageFile != null && !String.IsNullOrEmpty(nugetPacakageFile) && !WarnedOnce)
							{
								string minPeripherals = null;
								try
								{

									// The embedded executable is read from a copy, so the
									// downloaded package itself is not opened. The copy overwrites
									// any leftover file with the same name.
									var tempCopyPackageFile = nugetPacakageFile + ".delete";
									File.Copy(nugetPacakageFile, tempCopyPackageFile, true);
									var ff = new NuGet.ZipPackage(tempCopyPackageFile);

									var qqx = 
										from x in ff.GetFiles()
										where (x.Path == "lib\\net45\\Zalbera.exe")
										select x;

									// Single requires exactly one matching entry. Zero or several
									// entries throw, and the catch below then leaves
									// minPeripherals null, which lets the update go ahead.
									var appFile = qqx.Single();

									var oreo = AppDomain.CreateDomain("Temp");
									var xc = oreo.Load(appFile.GetStream().ReadAllBytes());

									var abc =
										from x in xc.CustomAttributes
										where (x.AttributeType.Name.Contains("MinPeripherals"))
										select x.ConstructorArguments;

									// Takes the first constructor argument of the only attribute
									// whose type name contains MinPeripherals and treats it as the
									// minimum required version string.
									minPeripherals = (string)(abc).Single()[0].Value;
									Log.Info(Tag, "Min Peripherals version found: " + minPeripherals + " ");

									AppDomain.Unload(oreo);

									File.Delete(tempCopyPackageFile);
								}
								catch (Exception ex)
								{
									Log.Error(Tag, "Min Peripherals version not found: {0}", ex.ToString());
								}

								// The update is blocked only when both versions are known and the
								// installed peripheral version is lower. For example, an installed
								// 1.5.0 against a required 2.0.0 blocks the update, while 2.0.0
								// against 2.0.0 lets it continue. A malformed version string
								// throws to the outer catch.
								if (!string.IsNullOrEmpty(minPeripherals) && !string.IsNullOrEmpty(Avu.PeripheralWrapper.Version) 
									&& Version.Parse(Avu.PeripheralWrapper.Version) < Version.Parse(minPeripherals))
								{
									Log.Info(Tag, "Min Peripherals version found: " + minPeripherals + " > " + Avu.PeripheralWrapper.Version);

									// After this, the UpdateWarning getter returns the warning
									// text. The flags are reset before the early return, because
									// that return skips the final IsUpdating = false.
									_updateWarningEnable = true;
									
									IsUpdated = false;
									IsUpdating = false;
									WarnedOnce = true;
									return;
								}
							}
							if (packageVerified)
							{
								Log.Info(Tag, "Updater.InternalUpdate, signature verified for package: {0}", nugetPacakageFile);

								// The releases are applied and the app is updated only after
								// verification. The gate is then cleared, and IsUpdated stops any
								// further check or update in this instance.
								await mgr.ApplyReleases(updateInfo);
								await mgr.UpdateApp();
								WarnedOnce = false;
								IsUpdated = true;
							}
							else
							{
								Log.Info(Tag, "Updater.InternalUpdate, signature verification failed for package file: {0}", nugetPacakageFile);
							}
						}
					}
					catch (Exception ex)
					{
						Log.Error(Tag, "Updater.InternalUpdate EXCEPTION= {0}", ex);
					}
				}
			}

			// Clearing IsUpdating refreshes Status. If IsUpdated was set, the complete-restart
			// message wins.
			IsUpdating = false;
		}

		/// <summary>
		/// Flags are checked in priority order: updated, then updating, then checking, then
		/// available, then none. For example, while a check is running with an older available
		/// result, Status shows checking. Once the check finishes, it shows the available version
		/// if one is known.
		/// </summary>
		private void UpdateStatus()
		{
			if (IsUpdated)
			{
				Status = string.Format(zalbera.Properties.Resources.update_complete_restart_to_apply, UpdateVersion);
			}
			else if (IsUpdating)
			{
				Status = zalbera.Properties.Resources.updating;
			}
			else if (IsCheckingForUpdates)
			{
				Status = zalbera.Properties.Resources.checking_for_update;
			}
			else if (IsUpdateAvailable)
			{
				Status = string.IsNullOrWhiteSpace(UpdateVersion)
					? zalbera.Properties.Resources.update_available
					: string.Format(zalbera.Properties.Resources.update_version_available, UpdateVersion);
			}
			else
			{
				Status = zalbera.Properties.Resources.update_not_available;
			}
		}



		/// <summary>
		/// Serves Squirrel's download requests from an FTP server. The server root is fixed by the
		/// constructor. Only the file name of each requested URL is used, and it is looked up in
		/// the server's listing.
		/// </summary>
		private class FtpDownloader : IFileDownloader
		{
			private readonly FtpApi _ftp;

			public FtpDownloader(string path)
			{
				_ftp = new FtpApi
				{
					ServerUri = path
				};
			}

			/// <summary>
			/// The synchronous FTP transfer runs on a thread-pool task, so the awaiting caller is
			/// not blocked.
			/// </summary>
			public async Task DownloadFile(string url, string file, Action<int> progress)
			{
				Log.Info(Tag, "Updater.FtpDownloader.DownloadFile  url= {0}", url);
				Log.Info(Tag, "Updater.FtpDownloader.DownloadFile  file= {0}", file);
				await Task.Run(() =>
				{
					InternalDownload(url, file, progress);
				});
			}

			public async Task<byte[]> DownloadUrl(string url)
			{
				return await Task.Run(() => InternalDownload(url));
			}

			private byte[] InternalDownload(string url)
			{
				try
				{
					Uri uri;
					if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
					{
						return new byte[0];
					}

					var path = uri.LocalPath;
					var name = Path.GetFileName(path);

					// SingleOrDefault throws if the listing holds more than one name that matches
					// without regard to case.
					var fileInfo = _ftp.GetFiles().SingleOrDefault(x => x.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));

					if (fileInfo == null || fileInfo.Size == 0)
					{
						return new byte[0];
					}

					var bytes = new byte[fileInfo.Size];
					using (var ms = new MemoryStream(bytes))
					{
						_ftp.DownloadFile(name, ms, null);

						return bytes;
					}
				}
				catch (Exception ex)
				{
					Log.Error(Tag, "FtpDownloader.InternalDownload  url= {0}  EXCEPTION  {1}", url, ex);
					throw;
				}
			}

			/// <summary>
			/// Uses the same lookup rules as the byte variant, but writes to the target file and
			/// reports progress as a percentage. A null callback becomes a no-op.
			/// </summary>
			private void InternalDownload(string url, string file, Action<int> progress)
			{
				progress = progress ?? (i => { });

				try
				{
					Uri uri;
					if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
					{
						return;
					}

					var path = uri.LocalPath;
					var name = Path.GetFileName(path);

					var fileInfo = _ftp.GetFiles().SingleOrDefault(x => x.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));

					if (fileInfo == null || fileInfo.Size == 0)
					{
						return;
					}

					_ftp.DownloadFile(name, file, (rcv, total) => progress((int)Math.Round(rcv / total * 100)));
				}
				catch (Exception ex)
				{
					Log.Error(Tag, "FtpDownloader.InternalDownload  url= {0}  file= {1}  EXCEPTION  {2}", url, file, ex);
					throw;
				}
				finally
				{
					// A value of 100 is reported even after an early return or an exception, so a
					// progress display always completes.
					progress(100);
				}
			}
		}


		/// <summary>
		/// Starts as true so that the first check can run. InternalCheckAsync then replaces it with
		/// the real result for the package directory.
		/// </summary>
		private bool _isWriteAccess = true;

		/// <summary>
		/// Static, so it is shared by every instance. Only the peripheral version gate in
		/// InternalUpdateAsync turns it on.
		/// </summary>
		private static bool _updateWarningEnable = false;
		private static string _updateWarning = zalbera.Properties.Resources.AM22_WC_AutoUpdateWarning;

		#region PROPERTIES

		private bool _isCheckingForUpdates;
		private bool _isUpdateAvailable;
		private bool _isUpdating;
		private DateTime? _lastCheckForUpdate;
		private string _lastCheckForUpdateView = zalbera.Properties.Resources.last_check_for_update_view;
		private string _updateVersion;
		private string _status;
		private bool _isUpdated;
		private const string app_icon = "zalbera2.ico";
		private static bool? _isAdmin;
		private static string _appName;
		private static string _appNameWithExtension;
		private static string _appDirectory;
		private static string _appPath;
		private static string _appIconPath;
		private static string _managerPath;
		private static string _managerDirectory;
		/// <summary>
		/// The same text is passed as --elevated-setup by IsElevatedSetupNeeded and matched as a
		/// substring by CheckInstallation.
		/// </summary>
		private const string ElevatedSetup = "elevated-setup";
		private static bool? _isMachineWideInstall;
		private const string Tag = "updater";

		#endregion
		#endregion
	}
}
