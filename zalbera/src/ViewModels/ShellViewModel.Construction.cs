/*
 * Sets up the shell view model and handles its peripheral, video-source and screen-position work.
 * The constructor resolves the child view models from the IoC container, subscribes to the event
 * aggregator, starts the peripheral driver manager and tests the splash screen. OnInitialize later
 * wires settings, the user name, logging and the toolbar toggles. Peripheral manager callbacks
 * update the shared plugged flags for the AV drivers and the speaker, each under its own lock.
 * Video source changes are serialized: one request runs at a time, and the newest request that
 * arrives meanwhile is replayed when the sender reports completion or failure on the dispatcher
 * thread, while a screen position change disables the picker until the sender answers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Caliburn.Micro;
using Caliburn.Micro.Toolkit.ComponentModel;
using CSharp.Toolkit.Tasks;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using zalbera.app;
using zalbera.app.Settings;
using zalbera.Events;
using zalbera.Navigation;
using Crestron.Zalbera.Common.Impl;
using Crestron.Zalbera.Common.Impl.Canvas;
using Crestron.Zalbera.Common.Impl.Canvas.messaging.data;
using Crestron.Zalbera.Common.Interfaces.Canvas;
using Crestron.Zalbera.Common.Interfaces.Peripheral;
using Crestron.Zalbera.Presentation.Core;
using Crestron.Zalbera.Presentation.Core.Enums;
using Crestron.Zalbera.Presentation.Core.Utilities.Threading;
using Crestron.Zalbera.Service;
using static zalbera.app.Settings.Settings;
using zalbera.services.properties;
using zalbera.utilities;
using zalbera.utilities.controls.buttons;
using zalbera.utilities.controls.progress;
using Path = System.Windows.Shapes.Path;
using Logger = Crestron.Zalbera.Common.Impl.Logger;

namespace zalbera.ViewModels
{
    public partial class ShellViewModel : ConductorEx<ScreenEx>,
        IMMNotificationClient,
        IHandle<INavigationEvent>,
        IHandle<ToastEvent>,
        IHandle<AudioDeviceEvent>,
        IHandle<ConnectionStatusEvent>,
        IHandle<SenderEvent>,
        IHandle<CanvasStatusEvent>,
        IHandle<SessionEvent>
    {
        #region Private fields

        private readonly BackgroundTaskQueue _work = new BackgroundTaskQueue("task.main.work");
        private Boolean _syncLocalSpeaker = true;

        /// <summary>
        /// Guards _avDriversPlugged, which WCManager_Event_Peripherals writes when plug and unplug
        /// operations report back.
        /// </summary>
        private readonly object _avDriversPluggedLockObject = new object();
        private Boolean _isVirtDisplaySupportedByDevice = true;
        private System.Timers.Timer CheckScreenSaverTimer = new System.Timers.Timer();

        /// <summary>
        /// Internal flag for application mode.
        /// </summary>
        private ModeType _mode = ModeType.Released;

        /// <summary>
        /// Internal flag for selected address.
        /// </summary>
        private string _previousAddress = string.Empty;

        /// <summary>
        /// Internal flag for selected address.
        /// </summary>
        private string _address = string.Empty;

        #endregion

        #region Public properties

        /// <summary>
        /// Child view models for the progress bar, status bar and tray icon; they are get-only, so
        /// each is created once with the shell and never replaced.
        /// </summary>
        public ProgressBarViewModel ProgressBar { get; } = new ProgressBarViewModel();
        public StatusBarViewModel StatusBar { get; } = new StatusBarViewModel();
        public TaskbarIcon TaskbarIcon { get; } = new TaskbarIcon();

        #endregion

        #region Protected properties

        private Boolean _allowFileDrop = true;
        private Visibility _splashScreenVisibility = Visibility.Hidden;
        private String _refreshing = zalbera.Properties.Resources.AM22_WC_ConferencingSettingUp;
        /// <summary>
        /// Starts unsignalled and is set once UserName has been filled, either from settings or
        /// from the background lookup in OnInitialize; as an AutoResetEvent it releases one waiter
        /// per Set.
        /// </summary>
        private AutoResetEvent _eventUserNameReady = new AutoResetEvent(false);
        private readonly CommandGuard _transportsGuard = new CommandGuard();
        /// <summary>
        /// Guards _speakerIsPlugged, which the PlugSpeaker and UnplugSpeaker callbacks write.
        /// </summary>
        private readonly object _plugSpeakerLock = new object();
        private Object _virtualPluggedMonitoringLockObject = new object();
        /// <summary>
        /// Held by SetSenderVideoSource so the in-progress flag and the pending request are checked
        /// and updated together.
        /// </summary>
        private readonly object _videoSourceSync = new object();

        private bool _isScreenPositionsEnabled = true;
        private String _userName = string.Empty;
        private readonly Object _cleanupSync = new Object();
        private Int32 _cleanupRetriesAllowed = 10;
        private Boolean _isRemoteViewSettable = true;
        private Boolean _isRemoteViewEnabled = true;

        /// <summary>
        /// connections -> discover menu item label
        /// </summary>
        private string _menuConnectionsDiscover = zalbera.Properties.Resources.AM22_menu_discover;

        private object tempLockObject = new object();
        private TimeSpan _speakerPluginTimestamp = TimeSpan.Zero;
        private TimeSpan _speakerActivatedTimestamp = TimeSpan.Zero;
        private TimeSpan _speakerDefaultTimestamp = TimeSpan.Zero;
        private readonly object _appStateSync = new object();
        private AppState _appState = new AppState(
            AppConnectionState.Disconnected,
            AppPresentationState.Stopped,
            AppConferencingState.Released,
            AppConferencingSetupState.Idle);

        #endregion

        #region Constructors

        public ShellViewModel()
        {
            // Adds a name-transform rule so Caliburn's view locator maps the
            // SessionUserViewModelYou type name onto the SessionUserView type name.
            ViewLocator.NameTransformer.AddRule(typeof(SessionUserViewModelYou).FullName,
                typeof(zalbera.Views.SessionUserView).FullName);

            _mainMenuEnabled = true;

            // Subscribing lets this instance receive the navigation, toast, audio device,
            // connection, sender, canvas and session events it implements IHandle for.
            var eventAggregator = IoC.Get<IEventAggregator>();
            eventAggregator.Subscribe(this);

            Connecter = IoC.Get<ConnectViewModel>();
            Presenter = IoC.Get<PresentingViewModel>();
            Presenter.InitializeButtons();
            Sessions = IoC.Get<SessionsViewModel>();
            WCInfo = IoC.Get<WCInfoViewModel>();
            WCError = IoC.Get<WCErrorViewModel>();
            Spinner = IoC.Get<SpinnerViewModel>();

            // Runs after the child view models are resolved; it reads SettingsViewModel from the
            // container and sets its IsWcSupported flag.
            InitializeWCManager();

            // Allow starting with various screens in use

            _previouslyActiveViews = new Stack<ScreenEx>();

            SplashScreenTestAndInitialize();
        }

        #endregion

        #region Initialization

        /// <summary>
        /// IsWcSupported is cleared first so it stays false if the PeripheralWrapper fails to
        /// initialize, and becomes true only once the manager instance is taken. Nothing is created
        /// when WCManager is already set. The result of starting the drivers comes back through
        /// WCManager_Event_Peripherals as PeripheralOp_Start, whose error branch drops the manager
        /// again.
        /// </summary>
        private void InitializeWCManager()
        {
            Logger.Log.Info("system", "InitializeWCManager.enter");

            // Set false before we try to initialize
            var settingsViewModel = IoC.Get<SettingsViewModel>();
            settingsViewModel.IsWcSupported = false;

            // Resets the close-wait state on every initialization attempt, whether or not a
            // manager is created.
            WaitForWCClosingState = WaitForClosingState.Idle;

            if (WCManager == null)
            {
                PeripheralWrapper driverManager = new PeripheralWrapper();

                if(!driverManager.Initialize())
                {
                    Logger.Log.Error("system", "InitializeWCManager  new PeripheralWrapper failed");
                }
                else
                {
                    Logger.Log.Info("system", "InitializeWCManager  WCManager created");

                    WCManager = driverManager.Instance;
                    settingsViewModel.IsWcSupported = true;

                    // The handler is attached before PeripheralOp_Start is requested, so the start
                    // result reaches it even if it is raised during the call.
                    WCManager.Event_Peripherals += WCManager_Event_Peripherals;

                    // Initialize the peripheral drivers
                    WCManager.PeripheralOperation(PeripheralOp.PeripheralOp_Start);
                }
            }

            Logger.Log.Info("system", "InitializeWCManager.exit");
        }

        /// <summary>
        /// Reacts to reports from the peripheral manager. Across every case, a null or empty
        /// optionalErrors list counts as success. A failed Start, and any Stop whether it succeeded
        /// or not, unsubscribes and sets WCManager to null, so a later InitializeWCManager call
        /// builds a new wrapper.
        /// </summary>
        private void WCManager_Event_Peripherals(PeripheralOp POp, 
            int msgID, 
            List<PeripheralConferenceDevice> peripherals, 
            List<string> optionalErrors)
        {
            switch (POp)
            {
                case PeripheralOp.PeripheralOp_Start:

                    if (optionalErrors == null || optionalErrors.Count == 0)
                    {
                        Logger.Log.Info("system", "peripheral driver manager started");
                    }
                    else
                    {
                        Logger.Log.Error("system", "peripheral driver manager failed to start");
                        WCManager.Event_Peripherals -= WCManager_Event_Peripherals;
                        WCManager = null;
                    }
                    break;

                case PeripheralOp.PeripheralOp_Stop:
                    if (optionalErrors == null || optionalErrors.Count == 0)
                    {
                        Logger.Log.Info("system", "peripheral driver manager stopped");
                    }
                    else
                    {
                        Logger.Log.Error("system", "peripheral driver manager failed to stop");
                    }

                    WCManager.Event_Peripherals -= WCManager_Event_Peripherals;
                    WCManager = null;
                    break;

                case PeripheralOp.PeripheralOp_ConnectToService:
                    {
                        // When the presenter is stopping conferencing before closing, the
                        // ConnectToService report is where the AV drivers get unplugged.
                        if (Presenter.StoppingWCBeforeClose)
                        {
                            Logger.Log.Info("system", "User is disconnecting or exiting. Unplugging audio video drivers.");
                            UnplugAvDrivers();
                        }
                    }
                    break;

                case PeripheralOp.PeripheralOp_PlugAvDrivers:
                    {
                        lock(_avDriversPluggedLockObject)
                        {
                            // A plug request marks the drivers unplugged until
                            // PlugAvDriversFinished reports success; a finish with errors leaves
                            // the flag false.
                            _avDriversPlugged = false;
                        }
                    }
                    break;

                case PeripheralOp.PeripheralOp_PlugAvDriversFinished:
                    {
                        Logger.Log.Info("system", $"{nameof(WCManager_Event_Peripherals)}: PlugAvDrivers complete. HasErrors: {optionalErrors?.Count > 0}");

                        // Only an error-free finish marks the AV drivers as plugged.
                        if (optionalErrors == null || optionalErrors.Count == 0)
                        {
                            lock(_avDriversPluggedLockObject)
                            {
                                _avDriversPlugged = true;
                            }
                        }
                    }
                    break;

                case PeripheralOp.PeripheralOp_UnplugAVDrivers:
                    {
                        Logger.Log.Info("system", $"{nameof(WCManager_Event_Peripherals)}: UnplugAvDrivers complete. HasErrors: {optionalErrors?.Count > 0}");

                        // An unplug that reports errors leaves _avDriversPlugged unchanged.
                        if (optionalErrors == null || optionalErrors.Count == 0)
                        {
                            lock(_avDriversPluggedLockObject)
                            {
                                _avDriversPlugged = false;
                            }
                        }
                    }
                    break;

                case PeripheralOp.PeripheralOp_PlugSpeaker:
                    {
                        Logger.Log.Info("system", $"{nameof(WCManager_Event_Peripherals)}: PlugSpeaker complete. HasErrors: {optionalErrors?.Count > 0}");

                        // Speaker flags follow the same rule: they change only when the report
                        // carries no errors, otherwise the previous value stays.
                        if (optionalErrors == null || optionalErrors.Count == 0)
                        {
                            lock (_plugSpeakerLock)
                            {
                                _speakerIsPlugged = true;
                            }
                        }
                    }
                    break;

                case PeripheralOp.PeripheralOp_UnplugSpeaker:
                    {
                        Logger.Log.Info("system", $"{nameof(WCManager_Event_Peripherals)}: UnplugSpeaker complete. HasErrors: {optionalErrors?.Count > 0}");

                        if (optionalErrors == null || optionalErrors.Count == 0)
                        {
                            lock (_plugSpeakerLock)
                            {
                                _speakerIsPlugged = false;
                            }
                        }
                    }
                    break;

                // Call start and stop, CEC reports and any other operation need no action here.
                case PeripheralOp.PeripheralOp_CallStart:
                    break;

                case PeripheralOp.PeripheralOp_CallStop:
                    break;

                case PeripheralOp.PeripheralOp_RunCEC:
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Caliburn calls this on the shell's first activation; it finishes the splash screen, then
        /// hooks window loading and system events before reading settings.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();

            SplashScreenInitializeComplete();
            AppWindow.Loaded += OnAppWindowLoaded;
            UpdateShowProgress();
            RegisterSystemEvents();

            DisplayName = App.AppName;

            var settings = IoC.Get<Settings>();
            // Every later settings change is routed to OnSettingsChanged with the name of the
            // changed property.
            settings.PropertyChanged += (s, a) => OnSettingsChanged((Settings)s, a.PropertyName);
            Mode = settings.Mode;

            // With no stored user name, the Windows name is looked up on a thread-pool thread so
            // initialization does not wait; the result is saved into settings before the event is
            // set. Both branches end with _eventUserNameReady set and _userNameFilled true.
            if (string.IsNullOrEmpty(settings.UserName))
            {
                ThreadPool.QueueUserWorkItem((s) =>
                {
                    // Once we get the username from Windows, push it out to our thread which may be waiting
                    UserName = UserHelper.RetrieveStartupUserName();
                    settings.UserName = UserName;
                    _eventUserNameReady.Set();
                    _userNameFilled = true;
                });
            }
            else
            {
                UserName = settings.UserName;
                _eventUserNameReady.Set();
                _userNameFilled = true;
            }

            StatusBar.ShowResponseTime = settings.ShowResponseTime;
            StatusBar.RemoteView = RemoteView;

            // Configure the logging.

            SetLoggingLevel(settings.Logging);

            // Parse crash monitor argument string to read enable/disable and path to executable.
            CrashMonitor.Enable(settings.EnableCrashMonitor, settings.CrashMonitorArgs);

            // Set allowed security protocol used during TLS/SSL negotiation.
            SecurityPolicies.SecurityProtocols = settings.SecurityProtocols;

            // Starts with the disconnected icon; Geometry.Empty is passed as the default value for
            // the lookup.
            StatusBar.ConnectionStatusIcon =
                AppResources.GetAppResource("IconStatusDisconnected", Geometry.Empty);

            // The login and logout toggles show the same text and icon whether selected or not.
            LoginToggle = new SelectButtonViewModel
            {
                UnselectedText = zalbera.Properties.Resources.login,
                UnselectedIcon = AppResources.GetAppResource("IconLogin", Geometry.Empty),
                SelectedText = zalbera.Properties.Resources.login,
                SelectedIcon = AppResources.GetAppResource("IconLogin", Geometry.Empty)
            };

            LogoutToggle = new SelectButtonViewModel
            {
                UnselectedText = zalbera.Properties.Resources.logout,
                UnselectedIcon = AppResources.GetAppResource("IconLogout", Geometry.Empty),
                SelectedText = zalbera.Properties.Resources.logout,
                SelectedIcon = AppResources.GetAppResource("IconLogout", Geometry.Empty)
            };

            // The remote-view icon and menu image follow IsRemoteViewEnabled at start: eye icons
            // when enabled, eye-off icons when not.
            RemoteViewIcon = AppResources.GetAppResource(
                IsRemoteViewEnabled ? "IconEye" : "IconEyeOff",
                Geometry.Empty);
            RemoteViewImage = AppResources.GetAppResource<Path>(
                IsRemoteViewEnabled ? "MenuIconRemoteView" : "MenuIconRemoteViewOff");

            _eventAggregator = IoC.Get<IEventAggregator>();
            _eventAggregator.Subscribe(this);
        }

        /// <summary>
        /// Setting a new value raises change notification and calls OnUsernameChanged; since
        /// OnInitialize may set it from a thread-pool thread, that callback can run off the UI
        /// thread.
        /// </summary>
        public string UserName
        {
            get { return _userName; }
            set { UpdateProperty(ref _userName, value, OnUsernameChanged); }
        }

        #endregion

        #region Video sources

        /// <summary>
        /// Asks the sender to switch its video source while allowing only one switch in flight;
        /// later requests wait in _videoSourceRequest and are replayed by the completion or failure
        /// callback.
        /// </summary>
        private void SetSenderVideoSource(ZalbeRaService sender, VideoSourceViewModel source)
        {
            Logger.Log.Info("video", "SetSenderVideoSource. Name: " + source?.ConfiguredSourceNameView);

            lock (_videoSourceSync)
            {
                // An unplugged Crestron virtual display, with no deferral pending, no disconnect
                // under way, virtual display support and a logged-in user, is not played now;
                // SetUpVirtualDisplay(false) starts instead and this request ends here.
                if (source.IsVirtual && !_disconnecting && !_playVirtualDisplayDeferredUntilPlugged && !_virtDisplayPlugged
                    && source.IsCrestronVirtualDisplay && IsVirtualDisplaySupported && IsLoggedIn)
                {
                    SetUpVirtualDisplay(false);
                    return;
                }

                // While a switch is running, each new source overwrites the pending one, so
                // selecting A, B and C during a single switch leaves only C to be replayed.
                if (_videoSourceInProgress)
                {
                    // Remember the latest request until the current one finishes
                    _videoSourceRequest = source;
                    return;
                }

                // These virtual display checks run only when no switch is in progress; a stubbed
                // source that is not ready, or a display that is unplugged or disconnecting, is
                // ignored without being queued.
                if (source.IsCrestronVirtualDisplay)
                {
                    if (!source.CrestronVirtualReady)
                    {
                        Logger.Log.Warn("video", "SetSenderVideoSource. Crestron Virtual stubbed source. Ignoring.");
                        return;
                    }

                    if (_disconnecting || !_virtDisplayPlugged)
                    {
                        Logger.Log.Warn("video", "SetSenderVideoSource. " +
                            $"Virtual Screen is not available at this time. Returning. Disconnecting: {_disconnecting}; IsLoggedIn{IsLoggedIn}; Is Plugged: {_virtDisplayPlugged}.");
                        return;
                    }
                }

                // The UI lock, the cleared pending slot and the in-progress flag are all set
                // before the asynchronous call, so any request arriving before the callback is
                // queued rather than sent.
                IsVideoSourcesLocked = true;
                _videoSourceRequest = null;
                _videoSourceInProgress = true;

                Logger.Log.Info("video", "SetSenderVideoSource  device= {0}  view= {1}  display= {2}",
                    source.DeviceName, source.SourceNameView, source.Display);

                // The sender answers through one of the two callbacks; both unlock the sources and
                // replay any pending request.
                sender.SetVideoSource(source.Display,
                    new TaskPropertyUpdated<ZalbeRaService, VideoSource>(OnSetSenderVideoSourceCompleted),
                    new TaskErrored<ZalbeRaService, VideoSource>(OnSetSenderVideoSourceFailed));
            }
        }

        /// <summary>
        /// The callback may arrive on another thread, so it re-posts itself to the dispatcher with
        /// the same arguments and returns; the flag changes then happen on the UI thread.
        /// </summary>
        private void OnSetSenderVideoSourceCompleted(ZalbeRaService sender, VideoSource old, VideoSource @new)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action<ZalbeRaService, VideoSource, VideoSource>(OnSetSenderVideoSourceCompleted), sender, old, @new);
                return;
            }

            Logger.Log.Info("video", "OnSetSenderVideoSourceCompleted  COMPLETE  display= {0}", @new);

            IsVideoSourcesLocked = false;
            _videoSourceInProgress = false;

            // Replays the request that arrived during the switch; SetSenderVideoSource clears
            // _videoSourceRequest once it starts that request.
            if (_videoSourceRequest != null)
            {
                SetSenderVideoSource(sender, _videoSourceRequest);
            }

            // The border window is shown only after a successful switch, not after a failure.
            ShowPersistentBorderWindow();
        }

        /// <summary>
        /// Mirrors the completion path: marshal to the dispatcher, unlock the sources and replay
        /// any pending request, but leave the border window alone.
        /// </summary>
        private void OnSetSenderVideoSourceFailed(ZalbeRaService sender, ErrorCode code, string message, VideoSource value)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action<ZalbeRaService, ErrorCode, string, VideoSource>(OnSetSenderVideoSourceFailed), sender, code, message, value);
                return;
            }

            Logger.Log.Info("video", "OnSetSenderVideoSourceFailed  FAILED  display= {0}  code= {1}  message= {2}", value, code, message);

            IsVideoSourcesLocked = false;
            _videoSourceInProgress = false;

            if (_videoSourceRequest != null)
            {
                SetSenderVideoSource(sender, _videoSourceRequest);
            }
        }

        /// <summary>
        /// Sources can be chosen only when supported and no switch is running; both backing setters
        /// raise change notification for this property.
        /// </summary>
        public bool IsVideoSourcesEnabled
        {
            get { return IsVideoSourcesSupported && !IsVideoSourcesLocked; }
        }

        private bool IsVideoSourcesSupported
        {
            get { return _isVideoSourcesSupported; }
            set { UpdateProperty(ref _isVideoSourcesSupported, value, nameof(IsVideoSourcesEnabled)); }
        }

        private bool IsVideoSourcesLocked
        {
            get { return _isVideoSourcesLocked; }
            set { UpdateProperty(ref _isVideoSourcesLocked, value, nameof(IsVideoSourcesEnabled)); }
        }

        /// <summary>
        /// Posts the selected-source update at Background priority, so it runs after pending
        /// higher-priority dispatcher work, passing false to UpdateSelectedVideoSources.
        /// </summary>
        private void OnMaxMonitorsChanged()
        {
            var settings = IoC.Get<Settings>();
            Logger.Log.Info("video", $"{nameof(OnMaxMonitorsChanged)} max monitors set= {settings.MaxMonitorsSupported}");

            Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(() => UpdateSelectedVideoSources(false)));
        }

        private void OnExtendedDisplayPositionChanged()
        {
            var settings = IoC.Get<Settings>();
            Logger.Log.Info("video", $"{nameof(OnExtendedDisplayPositionChanged)} display position= {settings.ExtendedDisplayPos}");

            Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(UpdateExtendedDisplayPosition));
        }

        /// <summary>
        /// Does nothing unless an extended display is attached; DisplayManager then moves it to the
        /// configured position.
        /// </summary>
        private void UpdateExtendedDisplayPosition()
        {
            var settings = IoC.Get<Settings>();
            Logger.Log.Info("video", $"{nameof(UpdateExtendedDisplayPosition)} extended display position= {settings.ExtendedDisplayPos}");

            if (!DisplayManager.IsExtendDisplayAttached)
            {
                return;
            }

            DisplayManager.ChangeExtendedDisplayPosition();
        }

        #endregion

        #region Screen positions

        public BindableUiCollectionEx<ScreenPositionViewModel> ScreenPositions
        {
            get { return _screenPositions; }
            set { UpdateReference(ref _screenPositions, value, nameof(ScreenPositions)); }
        }

        public ListCollectionView ScreenPositionsView
        {
            get { return _screenPositionsView; }
            set { UpdateReference(ref _screenPositionsView, value, nameof(ScreenPositionsView)); }
        }

        public ScreenPositionViewModel SelectedScreenPosition
        {
            get { return _selectedScreenPosition; }
            set { UpdateReference(ref _selectedScreenPosition, value, OnSelectedScreenPosition); }
        }

        /// <summary>
        /// Reports enabled only when both the local flag and support allow it, so withdrawing
        /// support disables the picker without touching _isScreenPositionsEnabled.
        /// </summary>
        public bool IsScreenPositionsEnabled
        {
            get { return _isScreenPositionsEnabled && IsScreenPositionsSupported; }
            set { UpdateProperty(ref _isScreenPositionsEnabled, value, OnIsScreenPositionsEnabledChanged); }
        }

        /// <summary>
        /// Both properties are notified because the IsScreenPositionsEnabled getter depends on both
        /// backing fields.
        /// </summary>
        private void OnIsScreenPositionsEnabledChanged(bool old, bool @new)
        {
            NotifyOfPropertyChange(nameof(IsScreenPositionsEnabled));
            NotifyOfPropertyChange(nameof(IsScreenPositionsSupported));
        }

        public bool IsScreenPositionsSupported
        {
            get { return _isScreenPositionsSupported; }
            set { UpdateProperty(ref _isScreenPositionsSupported, value, OnIsScreenPositionsSupportedChanged); }
        }

        private void OnIsScreenPositionsSupportedChanged(bool old, bool @new)
        {
            NotifyOfPropertyChange(nameof(IsScreenPositionsEnabled));
            NotifyOfPropertyChange(nameof(IsScreenPositionsSupported));

            // When support is withdrawn, the selection falls back to Fullscreen if logged in,
            // otherwise None.
            if (!@new)
            {
                SelectScreenPosition(IsLoggedIn ? ScreenPosition.Fullscreen : ScreenPosition.None);
            }
        }

        /// <summary>
        /// Uses Dispatcher.Invoke, not BeginInvoke, so the selection is made before this method
        /// returns even when called off the UI thread.
        /// </summary>
        private void SelectScreenPosition(ScreenPosition position)
        {
            if (ScreenPositions == null)
            {
                return;
            }

            Action<ScreenPosition> select = p =>
            {
                var previous = SelectedScreenPosition;

                // ListCollectionView.Refresh re-applies the view's filter and sort; it runs before
                // moving to None and again after moving away from None.
                if (p == ScreenPosition.None)
                {
                    RefreshScreenPositionsView();
                }

                // SingleOrDefault throws if two entries share a position; when none matches, the
                // current selection is kept.
                var match = ScreenPositions.SingleOrDefault(x => x.Position == p);
                if (match != null)
                {
                    SelectedScreenPosition = match;
                }

                if (previous != null && previous.Position == ScreenPosition.None)
                {
                    RefreshScreenPositionsView();
                }
            };

            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(select, position);
                return;
            }

            select(position);
        }

        /// <summary>
        /// Picks a position from the occupied positions combined as flags. Without support it
        /// returns Fullscreen only when nothing is occupied, otherwise None. With support it
        /// returns the first layout entry whose bits are not all set in occupied: if occupied is A
        /// and the layout lists A then B with no shared bits, A &amp; A equals A so A is skipped
        /// and B is returned; when every entry is taken, FirstOrDefault yields
        /// default(ScreenPosition).
        /// </summary>
        private ScreenPosition SelectScreenPosition(bool isScreenPositionSupported, ScreenPosition occupied)
        {
            if (!isScreenPositionSupported)
            {
                return occupied != ScreenPosition.None ? ScreenPosition.None : ScreenPosition.Fullscreen;
            }

            return DeriveScreenLayout(occupied).FirstOrDefault(entry => (occupied & entry) != entry);
        }

        private void RefreshScreenPositionsView()
        {
            if (ScreenPositionsView == null)
            {
                return;
            }

            // Refresh runs on the UI thread; from another thread Dispatcher.Invoke blocks the
            // caller until it is done.
            System.Action refresh = () => ScreenPositionsView.Refresh();

            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(refresh);
                return;
            }

            refresh();
        }

        /// <summary>
        /// Moves the IsSelected mark from the old entry to the new one and mirrors the new one into
        /// the status bar.
        /// </summary>
        private void OnSelectedScreenPosition(ScreenPositionViewModel old, ScreenPositionViewModel @new)
        {
            if (old != null)
            {
                old.IsSelected = false;
            }

            if (@new != null)
            {
                @new.IsSelected = true;
                StatusBar.SelectedScreenPosition = @new;
            }

            // A toast appears only when switching between two real positions, not on the first
            // selection or when coming from or going to None.
            if (old != null && old.Position != ScreenPosition.None && @new != null && @new.Position != ScreenPosition.None)
            {
                Toast.Add("toast.screen.position",
                    string.Format(zalbera.Properties.Resources.msg_switched_to, @new.Label.ToLower()));
            }

            NotifyOfPropertyChange(nameof(SelectedScreenPosition));

            // Keep the selection locked until the sender confirms the change
            IsScreenPositionsEnabled = false;

            // Either sender callback, success or error, re-enables the picker; with no sender or
            // no new entry nothing is sent and the picker is re-enabled at once.
            if (_sender != null && @new != null)
            {
                _sender.SetScreenPosition(@new.Position,
                    new TaskPropertyUpdated<ZalbeRaService, ScreenPosition>((s, o, n) => IsScreenPositionsEnabled = true),
                    new TaskErrored<ZalbeRaService, ScreenPosition>((s, c, m, v) => IsScreenPositionsEnabled = true));
                return;
            }

            IsScreenPositionsEnabled = true;
        }

        #endregion
    }

}
