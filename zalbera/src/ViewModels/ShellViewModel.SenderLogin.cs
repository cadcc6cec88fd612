/*
 * Creates the sender service, wires its events into the shell, and drives login to a receiver.
 * InitializeSender queues CreateSender, which initializes the ZalbeRaService singleton. On
 * success, OnSenderInitializeComplete stores the service in _sender, configures the child view
 * models, subscribes handlers and applies the initial audio, video and logging settings. A login
 * goes from LoginToSender through a queued task to sender.Login, and the completion is queued
 * again before settings are applied. Each login carries a handle from _transportsGuard that is
 * completed when the attempt ends, and power and display events feed disconnects and view
 * refreshes into the same queue and dispatcher.
 */
using zalbera.app.Settings;
using zalbera.Events;
using zalbera.Navigation;
using zalbera.services.properties;
using zalbera.ViewModels.tools;
using Caliburn.Micro;
using Caliburn.Micro.Toolkit.ComponentModel;
using Crestron.Zalbera.Common.Impl;
using Crestron.Zalbera.Presentation.Core.Enums;
using Crestron.Zalbera.Presentation.Core.Utilities;
using Crestron.Zalbera.Service;
using Microsoft.Win32;
using System;
using System.Windows.Threading;
using Logger = Crestron.Zalbera.Common.Impl.Logger;

namespace zalbera.ViewModels
{
	public partial class ShellViewModel : ConductorEx<ScreenEx>, NAudio.CoreAudioApi.Interfaces.IMMNotificationClient, IHandle<INavigationEvent>, IHandle<ToastEvent>, IHandle<AudioDeviceEvent>, IHandle<ConnectionStatusEvent>, IHandle<SenderEvent>, IHandle<CanvasStatusEvent>, IHandle<SessionEvent>
	{
		/// <summary>
		/// Disconnects from the receiver when the computer suspends or resumes while logged in.
		/// </summary>
		private void OnSystemPowerModeChanged(object sender, PowerModeChangedEventArgs args)
		{
			Logger.Log.Info("system", "system.event.power-mode.changed  mode= {0}", args.Mode);

			// Suspend or resume while logged out is ignored, as is any other power mode while
			// logged in.
			if (IsLoggedIn)
			{
				// Disconnect when the computer suspends or resumes
				if (args.Mode == PowerModes.Suspend || args.Mode == PowerModes.Resume)
				{
					// _transportsGuard.Execute() is called here, when the event fires, and the
					// long it returns goes to DisconnectFromSender when the queued action runs.
					Queue(new Action<long>(DisconnectFromSender), _transportsGuard.Execute());
				}
			}
		}

		private void OnSystemDisplaySettingsChanged(object sender, EventArgs args)
		{
			Logger.Log.Info("system", "system.event.display-settings.changed");

			// While _disconnecting is set, the display change is only logged and no refresh is
			// scheduled.
			if (_disconnecting)
			{
				Logger.Log.Info("system", "OnSystemDisplaySettingsChanged  -- Disconnecting");
				return;
			}

			// Both actions are posted at the same Background priority, so the display change is
			// handled before the view refresh runs.
			Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(RequestHandleSystemDisplaySettingsChangeEvent));
			Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(RequestRefreshView));
		}
		/// <summary>
		/// Only logs; all work for a display change happens in OnSystemDisplaySettingsChanged.
		/// </summary>
		private void OnSystemDisplaySettingsChanging(object sender, EventArgs args)
		{
			Logger.Log.Debug("system", "system.event.display-settings.changing");
		}

		#region Public properties

		public bool IsModeratorMode
		{
			get => _isModeratorMode;
			set => UpdateProperty(ref _isModeratorMode, value, nameof(IsModeratorMode));
		}

		#endregion Public properties
		#region Private members

		/// <summary>
		/// If Initialize throws before either callback runs, the catch does the same cleanup as
		/// OnSenderInitializeFailed so the shell does not stay in the initializing state.
		/// </summary>
		private void CreateSender()
		{
			StatusBar.ErrorMessage = string.Empty;

			Logger.Log.Info("sender", "Create.Sender");
			try
			{
				Logger.Log.Info("sender", "Initialize.Sender.STARTED");
				ZalbeRaService.Instance.Initialize(LibraryInformation.LibraryPath, OnSenderInitializeComplete, OnSenderInitializeFailed);
			}
			catch (Exception e)
			{
				Logger.Log.Error("sender", "Create.Sender.EXCEPTION  {0}", e);

				// When EnableUpdate is on, this path leaves Toast.Initialized unchanged.
				if (!IoC.Get<Settings>().EnableUpdate)
					Toast.Initialized = true;

				IsInitializing = false;
			}
		}
		/// <summary>
		/// The catch only logs, so a synchronous failure here does not reach the Restart that
		/// OnSenderReInitializeFailed performs. ReInitializeSender, spelled with a capital I, is
		/// the wrapper that queues this method.
		/// </summary>
		private void ReinitializeSender()
		{
			StatusBar.ErrorMessage = string.Empty;

			Logger.Log.Info("sender", "Recreate.Sender");
			try
			{
				Logger.Log.Info("sender", "ReInitialize.Sender.STARTED");
				ZalbeRaService.Instance.ReInitialize(LibraryInformation.LibraryPath, OnSenderReInitializeComplete, OnSenderReInitializeFailed);
			}
			catch (Exception e)
			{
				Logger.Log.Error("sender", "Recreate.Sender.EXCEPTION  {0}", e);
			}
		}

		/// <summary>
		/// Defers CreateSender through Queue instead of calling it directly.
		/// </summary>
		private void InitializeSender()
		{
			Logger.Log.Info("view", "Initialize.Sender");

			Queue(new Action(CreateSender));
		}
		private void ReInitializeSender()
		{
			Logger.Log.Info("view", "ReInitialize.Sender");

			Queue(new Action(ReinitializeSender));
		}

		/// <summary>
		/// Runs as the success callback of Initialize and wires the service into the shell.
		/// </summary>
		private void OnSenderInitializeComplete(ZalbeRaService sender)
		{
			try
			{
				Logger.Log.Info("sender", "Initialize.Sender.COMPLETE");

				foreach (var s in sender.Senders)
					Logger.Log.Highlight("sender", "LIBRARIES  {0}", s.Library);

				// _sender must be assigned before ConfigureViewModels, which hands it to
				// Connecter, Presenter and StatusBar, and IsReady also depends on it.
				_sender = sender;
				ConfigureViewModels();
				LoginToggle.IsEnabled = true;

				// Username and passcode values are only logged as hashes, never in plain text.
				sender.UsernameChanged += (s, o, n) => Logger.Log.Info("sender", "UsernameChanged  {0}  ==>  {1}", DataProtectionExtensions.Instance.Hash(o), DataProtectionExtensions.Instance.Hash(n));
				sender.PasscodeChanged += (s, o, n) => Logger.Log.Info("sender", "PasscodeChanged  {0}  ==>  {1}", DataProtectionExtensions.Instance.Hash(o), DataProtectionExtensions.Instance.Hash(n));
				sender.EndpointChanged += (s, o, n) => Logger.Log.Info("sender", "EndpointChanged  {0}  ==>  {1}", o, n);
				sender.ServiceStatusChanged += (s, o, n) => Logger.Log.Info("sender", "ServiceStatusChanged  {0}  ==>  {1}", o, n);
				sender.ConnectionStatusChanged += (s, o, n) => Logger.Log.Info("sender", "ConnectionStatusChanged  {0}  ==>  {1}", o, n);
				sender.LoginStatusChanged += (s, o, n) => Logger.Log.Info("sender", "LoginStatusChanged  {0}  ==>  {1}", o, n);
				sender.StreamingStatusChanged += (s, o, n) => Logger.Log.Info("sender", "StreamingStatusChanged  {0}  ==>  {1}", o, n);

				sender.Loaded += (s) => Logger.Log.Info("sender", "Loaded");
				sender.Unloaded += (s) => Logger.Log.Info("sender", "Unloaded");

				// Lifecycle events go through Queue with the service as argument, while most
				// property-change events below are only logged inline.
				sender.Connected += (s) => Queue(new Action<ZalbeRaService>(OnSenderConnected), s);
				sender.Disconnected += (s) => Queue(new Action<ZalbeRaService>(OnSenderDisconnected), s);
				sender.LoggedIn += (s) => Queue(new Action<ZalbeRaService>(OnSenderLoggedIn), s);
				sender.LoggedOut += (s) => Queue(new Action<ZalbeRaService>(OnSenderLoggedOut), s);
				sender.Paused += (s) => Queue(new Action<ZalbeRaService>(OnSenderPaused), s);
				sender.Stopped += (s) => Queue(new Action<ZalbeRaService>(OnSenderStopped), s);

				// ScreenPositionChanged has two subscribers: this one applies the new position,
				// and a later one logs it.
				sender.ScreenPositionChanged += (s, o, n) => SelectScreenPosition(n);
				sender.LatencyChanged += (s, o, n) => Logger.Log.Info("sender", "LatencyChanged  {0}  ==>  {1}", o, n);
				sender.ScreenLayoutChanged += (s, o, n) => Logger.Log.Info("sender", "ScreenLayoutChanged  {0}  ==>  {1}", o, n);
				// These boolean events carry only the new value, so the logged old value is
				// written as its negation.
				sender.IsScreenPositionSupportedChanged += (s, v) => Logger.Log.Info("sender", "IsScreenPositionSupportedChanged  {0}  ==>  {1}", !v, v);
				sender.ScreenPositionChanged += (s, o, n) => Logger.Log.Info("sender", "ScreenPositionChanged  {0}  ==>  {1}", o, n);
				sender.OccupiedScreenPositionChanged += (s, o, n) => Logger.Log.Info("sender", "OccupiedScreenPositionChanged  {0}  ==>  {1}", o, n);
				sender.VideoCodecChanged += (s, o, n) => Logger.Log.Info("sender", "VideoCodecChanged  {0}  ==>  {1}", o, n);
				sender.VideoMaxFpsChanged += (s, o, n) => Logger.Log.Info("sender", "VideoMaxFpsChanged  {0}  ==>  {1}", o, n);
				sender.VideoMaxResolutionChanged += (s, o, n) => Logger.Log.Info("sender", "VideoMaxResolutionChanged  {0}  ==>  {1}", o, n);
				sender.VideoMaxBitrateChanged += (s, o, n) => Logger.Log.Info("sender", "VideoMaxBitrateChanged  {0}  ==>  {1}", o, n);
				sender.VideoQualityChanged += (s, o, n) => Logger.Log.Info("sender", "VideoQualityChanged  {0}  ==>  {1}", o, n);
				sender.VideoSourceChanged += (s, o, n) => Logger.Log.Info("sender", "VideoSourceChanged  {0}  ==>  {1}", o, n);
				sender.IsAudioMutedChanged += (s, v) => Logger.Log.Info("sender", "IsAudioMutedChanged  {0}  ==>  {1}", !v, v);
				sender.IsRemoteAudioMuteSupportedChanged += (s, v) => Logger.Log.Info("sender", "IsRemoteAudioMuteSupportedChanged  {0}  ==>  {1}", !v, v);
				sender.IsAudioVolumeSupportedChanged += (s, v) => Logger.Log.Info("sender", "IsAudioVolumeSupportedChanged  {0}  ==>  {1}", !v, v);
				sender.AudioVolumeChanged += (s, o, n) => Logger.Log.Info("sender", "AudioVolumeChanged  {0}  ==>  {1}", o, n);
				sender.IsRemoteViewSupportedChanged += (s, v) => Logger.Log.Info("sender", "IsRemoteViewSupportedChanged  {0}  ==>  {1}", !v, v);
				sender.IsRemoteViewEnabledChanged += (s, v) => Logger.Log.Info("sender", "IsRemoteViewEnabledChanged  {0}  ==>  {1}", !v, v);
				// Projection lock changes are queued, unlike the other property events, and reach
				// OnSenderProjectionLockChanged with the new value.
				sender.IsProjectLockedChanged += (s, v) => Queue(new Action<ZalbeRaService, bool>(OnSenderProjectionLockChanged), s, v);

				sender.ResponseTime += OnSenderResponseTime;

				// Apply the initial properties from the sender to the viewmodels
				SetAudioProjection(!Presenter.MuteToggle.IsSelected);
				// SelectedVideoSource is read now, when BeginInvoke is called, and applied later
				// at Background priority.
				Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action<VideoSourceViewModel>(SetVideoSource), SelectedVideoSource);
				SetSenderLogging(IoC.Get<Settings>().Logging);

				// Startup options run last, after every handler and initial setting is in place.
				RunStartupOptions(sender);
			}
			catch (Exception e)
			{
				Logger.Log.Error("sender", "Initialize.Sender.COMPLETE.EXCEPTION  {0}", e);
			}
			finally
			{
				// The finally block clears IsInitializing even when the wiring above throws, so
				// IsReady then depends only on whether _sender was assigned.
				if (!IoC.Get<Settings>().EnableUpdate)
					Toast.Initialized = true;
				IsInitializing = false;
			}
		}

		/// <summary>
		/// Only logs; the handlers subscribed in OnSenderInitializeComplete are not added again.
		/// </summary>
		private void OnSenderReInitializeComplete(ZalbeRaService sender)
		{
			Logger.Log.Info("sender", "ReInitialize.Sender.COMPLETE");
		}
		/// <summary>
		/// Connecter, Presenter and StatusBar receive the service itself, while Sessions, WCInfo
		/// and WCError are configured with Presenter.
		/// </summary>
		private void ConfigureViewModels()
		{
			Connecter.Configure(Dispatcher, _sender);
			Sessions.Configure(Dispatcher, Presenter);
			WCInfo.Configure(Dispatcher, Presenter);
			WCError.Configure(Dispatcher, Presenter);
			Presenter.Sender = _sender;
			StatusBar.Sender = _sender;
		}

		private void OnSenderInitializeFailed(ZalbeRaService sender, Crestron.Zalbera.Common.Interfaces.Canvas.ErrorCode code, string message)
		{
			Logger.Log.Error("sender", "Initialize.Sender.FAILED");

			// Same cleanup as the catch in CreateSender.
			if (!IoC.Get<Settings>().EnableUpdate)
				Toast.Initialized = true;

			IsInitializing = false;
		}

		private void OnSenderReInitializeFailed(ZalbeRaService sender, Crestron.Zalbera.Common.Interfaces.Canvas.ErrorCode code, string message)
		{
			Logger.Log.Info("sender", "ReInitialize.Sender.FAILED");
			// A failed reinitialization leads to Restart().
			Restart();
		}

		#endregion Private members
		#region Public properties

		public ConnectViewModel Connecter { get; }
		public PresentingViewModel Presenter { get; }

		internal Crestron.Zalbera.Common.Interfaces.Peripheral.IWCManager WCManager { get; set; }

		public SessionsViewModel Sessions { get; }
		public WCInfoViewModel WCInfo { get; }
		public WCErrorViewModel WCError { get; }
		public SpinnerViewModel Spinner { get; set; }
		public PresentersToolViewModel PresentersTool { get; private set; }

		/// <summary>
		/// Example: if initialization failed, IsInitializing is false but _sender is null, so
		/// IsReady is false.
		/// </summary>
		public bool IsReady => !IsInitializing && _sender != null;

		public bool IsConnected
		{
			get => _isConnected;
			// Every set raises the notifications, even when the value is unchanged. It also
			// updates TestSessionMenuIsEnabled and copies the value to IsConnected on the
			// PresentingViewModel type.
			set
			{
				_isConnected = value;
				NotifyOfPropertyChange(() => IsConnected);
				NotifyOfPropertyChange(() => TestSessionMenuIsEnabled);

				PresentingViewModel.IsConnected = _isConnected;
			}
		}

		public bool IsLoggedIn
		{
			get => _isLoggedIn;
			set => UpdateProperty(ref _isLoggedIn, value, OnIsLoggedInChanged);
		}
		/// <summary>
		/// Runs when IsLoggedIn changes through UpdateProperty. The endpoint properties are
		/// refreshed and StatusBar.ShowClock is set to true in both directions.
		/// </summary>
		private void OnIsLoggedInChanged(bool old, bool @new)
		{
			NotifyOfPropertyChange(() => IsLoggedIn);
			NotifyOfPropertyChange(() => Endpoint);
			NotifyOfPropertyChange(() => ShowEndpoint);
			NotifyOfPropertyChange(() => HideEndpoint);

			StatusBar.ShowClock = true;
			StatusBar.IsLoggedIn = @new;
			StatusBar.NotifyOfPropertyChange(nameof(StatusBar.ShowResponseTime));

			// On logout the screen position goes back to AutoSwitch.
			if (!@new) SelectScreenPosition(ScreenPosition.AutoSwitch);
		}

		public bool IsConnectionInProgress
		{
			get => _isConnectionInProgress;
			set => UpdateProperty(ref _isConnectionInProgress, value, OnIsConnectingChanged);
		}

		public bool IsDiscoveryInProgress
		{
			get => _isDiscoveryInProgress;
			set => UpdateProperty(ref _isDiscoveryInProgress, value, OnIsDiscoveryInProgressChanged);
		}

		/// <summary>
		/// A change in connection progress re-evaluates the conditional submenus and the progress
		/// indicator, and logs the transition as old ==&gt; new.
		/// </summary>
		private void OnIsConnectingChanged(bool old, bool @new)
		{
			NotifyOfPropertyChange(() => IsConnectionInProgress);
			EvaluateConditionalSubMenus();
			UpdateShowProgress();

			Logger.Log.Info("sender", "endpoint.connection.in-progress  {0}  ==>  {1}", old, @new);
		}

		/// <summary>
		/// Discovery progress affects only the progress indicator, not the submenus.
		/// </summary>
		private void OnIsDiscoveryInProgressChanged(bool old, bool @new)
		{
			NotifyOfPropertyChange(() => IsDiscoveryInProgress);
			UpdateShowProgress();
		}

		/// <summary>
		/// The handle from _transportsGuard goes along with the login. It is completed in
		/// LoginToSenderTask if Login throws and in OnSenderLoginCompletedTask on success, and it
		/// is passed to OnSenderLoginFailed on failure.
		/// </summary>
		private void LoginToSender(long handle, Crestron.Zalbera.Presentation.Core.Interfaces.IZalbeRaReceiverEndpoint endpoint, string name, string address, string username, string code)
		{
			Queue(new Action<long, Crestron.Zalbera.Presentation.Core.Interfaces.IZalbeRaReceiverEndpoint, string, string, string, string>(LoginToSenderTask), handle, endpoint, name, address, username, code);
		}
		private void LoginToSenderTask(long handle, Crestron.Zalbera.Presentation.Core.Interfaces.IZalbeRaReceiverEndpoint endpoint, string name, string address, string username, string code)
		{
			try
			{
				// The address is logged as given, while username and code are logged only as
				// hashes.
				Logger.Log.Info("sender", "Log-In.STARTED  address= {0}  username= {1}  code= {2}", address, DataProtectionExtensions.Instance.Hash(username), DataProtectionExtensions.Instance.Hash(code));

				ZalbeRaService sender = _sender;
				StatusBar.ErrorMessage = string.Empty;
				// Volume control is marked unsupported at the start of each login attempt.
				Presenter.IsVolumeControlSupported = false;

				// Both callbacks capture the handle and address. The completion callback receives
				// its endpoint from the service, while the failure callback keeps the endpoint and
				// name passed in here.
				sender.Login(endpoint, username, code,
					(s, e) => OnSenderLoginCompleted(handle, s, e, address, code),
					(s, c, m) => OnSenderLoginFailed(handle, endpoint, name, address, s, c, m));
			}
			catch (Exception e)
			{
				// A synchronous failure clears the progress flag and completes the handle, so the
				// guard is not left waiting on this attempt.
				IsConnectionInProgress = false;
				Logger.Log.Info("sender", "Log-In.STARTED.EXCEPTION  {0}", e);
				_transportsGuard.Complete(handle);
			}
		}

		private void OnSenderLoginCompleted(long handle, ZalbeRaService sender, Crestron.Zalbera.Presentation.Core.Interfaces.IZalbeRaReceiverEndpoint endpoint, string address, string code)
		{
			// The service's completion callback is passed through Queue again before any view
			// model state changes.
			Queue(new Action<long, ZalbeRaService, Crestron.Zalbera.Presentation.Core.Interfaces.IZalbeRaReceiverEndpoint, string, string>(OnSenderLoginCompletedTask), handle, sender, endpoint, address, code);
		}
		private void OnSenderLoginCompletedTask(long handle, ZalbeRaService sender, Crestron.Zalbera.Presentation.Core.Interfaces.IZalbeRaReceiverEndpoint endpoint, string address, string code)
		{
			try
			{
				Logger.Log.Info("sender", "Log-In.COMPLETE");

				// The audio projection follows the mute toggle: a selected mute turns projection
				// off.
				SetAudioProjection(!Presenter.MuteToggle.IsSelected);

				var settings = IoC.Get<Settings>();
				SetSenderProperties(sender, settings);

				// These values are recorded only after SetSenderProperties returns, so an
				// exception there leaves the previous address and code in place.
				LastConnectedIpAddress = address;

				Address = address;
				Code = code;
			}
			finally
			{
				// The finally block ends the in-progress state and completes the handle whether
				// applying the settings succeeded or not.
				IsConnectionInProgress = false;
				_transportsGuard.Complete(handle);
			}
		}

		#endregion Private members
	}
}
