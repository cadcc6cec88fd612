/*
 * Coordinates the application's main window: it conducts its screens and receives navigation,
 * toast, audio, connection, sender, canvas and session events, plus operating-system
 * notifications. Bindable properties raise change notifications, and setters that take a callback
 * pass the change on to dependent properties, the connecter and the status bar. The splash flow
 * runs in order: SplashScreenTestAndInitialize, SplashScreenInitializeComplete,
 * SplashScreenStartAnimation with its timer, then SplashTransitionDelegationToConnect. Network,
 * preference, screensaver and session handlers log the event, then hand work to the Dispatcher or
 * to Queue, which drops work once cleanup has begun.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using SD = System.Drawing;
using Caliburn.Micro.Toolkit.ComponentModel;
using Crestron.Zalbera.Common.Impl.Logger;
using Crestron.Zalbera.Presentation.Core;
using Crestron.Zalbera.Presentation.Core.Utilities;
using Crestron.Zalbera.Service;
using Microsoft.Win32;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using Wpf.Toolkit.Extensions;
using zalbera.app.Settings;
using zalbera.dialogs;
using zalbera.Events;
using zalbera.Navigation;
using zalbera.services.properties;
using zalbera.utilities;

namespace zalbera.ViewModels
{
    [Export]
    public partial class ShellViewModel : ConductorEx<ScreenEx>,
        IMMNotificationClient, Caliburn.Micro.IHandle<INavigationEvent>
        ,Caliburn.Micro.IHandle<ToastEvent>
        ,Caliburn.Micro.IHandle<AudioDeviceEvent>
        ,Caliburn.Micro.IHandle<ConnectionStatusEvent>
        ,Caliburn.Micro.IHandle<SenderEvent>
        ,Caliburn.Micro.IHandle<CanvasStatusEvent>
        ,Caliburn.Micro.IHandle<SessionEvent>
    {
        /// <summary>
        /// Any value other than CleanupState.None counts as closing: IsClosing reads this field,
        /// and Queue, RequestNetworkInformation's timer tick and other code stop scheduling work
        /// once it changes.
        /// </summary>
        private CleanupState _cleanupState;
        private PersistentBorderWindow _persistentBorderWindow;
        private long _disconnectHandle;
        private Visibility _mainMenuVisibility;
        private Caliburn.Micro.IEventAggregator _eventAggregator;
        private PropertyPacing<double> _senderFpsPropertyPacer;
        private DispatcherTimer _updateVideoSourcesTimer;

        private MMDeviceEnumerator _audioDeviceEnumerator;
        private MMDevice _playbackAudioDevice;
        private MMDevice _originalAudioDevice;
        private bool _muteStatusOnStartup;
        private bool _isLocalSpeakerVirtual;

        private bool _isVirtualDisplaySupportedInVersion;
        private string _screenDeviceName;
        private readonly Stack<ScreenEx> _previouslyActiveViews;

        /// <summary>
        /// The setter logs under the "audio" category only when the value differs from the stored
        /// one, so repeated assignments of the same value leave no log entries; the store itself
        /// happens either way.
        /// </summary>
        private bool SyncLocalSpeaker
        {
            get => _syncLocalSpeaker;
            set
            {
                if (value != _syncLocalSpeaker)
                {
                    Log.Info("audio", $"audio.devices.local.speaker {{ sync: {value} }}");
                }
                _syncLocalSpeaker = value;
            }
        }

        /// <summary>
        /// Derived from IsLocalSpeakerVirtual and has no state of its own, so it always flips with
        /// that property.
        /// </summary>
        private bool IsLocalSpeakerPhysical => !IsLocalSpeakerVirtual;

        /// <summary>
        /// Uses the same change-only logging as SyncLocalSpeaker, so the log records each switch
        /// between a virtual and a physical local speaker once.
        /// </summary>
        private bool IsLocalSpeakerVirtual
        {
            get => _isLocalSpeakerVirtual;
            set
            {
                if (value != _isLocalSpeakerVirtual)
                {
                    Log.Info("audio", $"audio.devices.local.speaker {{ virtual: {value} }}");
                }
                _isLocalSpeakerVirtual = value;
            }
        }
        private bool _avDriversPlugged;
        private bool _disconnecting;
        private bool? _lastMuteDispatch;
        private bool _virtDisplayPlugged;
        private DispatcherTimer _refreshNetworkInfo;
        private ZalbeRaService _sender;
        private bool _userNameFilled;
        private bool _isModeratorMode;
        private bool _isConnected;
        private bool _isLoggedIn;
        private bool _isConnectionInProgress;
        private bool _isDiscoveryInProgress;
        private bool _speakerIsPlugged;
        private PropertyDebounce _startPlugAvDrivers;
        private bool _inRestartSequence;
        public string LastConnectedIpAddress;
        private string _code;
        private BindableUiCollectionEx<VideoSourceViewModel> _videoSources;
        private ListCollectionView _videoSourcesView;
        private VideoSourceViewModel _selectedVideoSource;
        private bool _virtualPluggedMonitoringInProgress;
        private DispatcherTimer _virtualDisplaySetupTimer;
        private Stopwatch _virtualDisplaySetupStopwatch;
        private DispatcherTimer _setSenderVideoSourceAndPlayDelayedTimer;
        private bool _videoSourceInProgress;
        private VideoSourceViewModel _videoSourceRequest;
        private bool _isVideoSourcesSupported;
        private bool _isVideoSourcesLocked;
        private BindableUiCollectionEx<ScreenPositionViewModel> _screenPositions;
        private ListCollectionView _screenPositionsView;
        private ScreenPositionViewModel _selectedScreenPosition;
        private bool _isScreenPositionsSupported;
        private Timer _cleanupTimeout;
        private Action _wcOnCleanupCompletedAction;
        private Geometry _remoteViewIcon;
        private System.Windows.Shapes.Path _remoteViewImage;
        private bool _ignoreImmediateLocationUpdate;
        private DispatcherTimer _refreshRequest;
        private bool _isBackButtonVisible;
        private PropertyDebounce<bool> _startAudioRequest;
        private bool _virtualSpeakerReady;
        private DispatcherTimer _conferencingAppSetupTimer;
        private bool? _updateVideoSourcesDeferredPerSettingOnOff;
        private bool _playVirtualDisplayDeferredUntilPlugged;
        private bool _playVirtualDisplayNowIfApplicable;
        private bool _startPresentationPending;

        /// <summary>
        /// Resolves the view attached under the null context and walks up to its root Window; the
        /// result is null when no view is attached yet or the view is not a Visual, so the splash
        /// code that dereferences it must run after the view has loaded.
        /// </summary>
        private Window AppWindow { get => GetView(null) as Visual is { } visual ? visual.GetVisualRoot<Window>() : null; }
        private Dispatcher Dispatcher { get; set; }
        /// <summary>
        /// Work passed here is dropped silently once closing has started, so callers cannot count
        /// on it running during cleanup. Arguments are evaluated by the caller at queue time; for
        /// example, the _transportsGuard.Execute() value given with StopSender is taken when the
        /// event arrives, not when StopSender runs.
        /// </summary>
        private void Queue(Delegate onExecute, params object[] parameters) { if (!IsClosing) _work.Queue(onExecute, parameters); }

        public bool IsClosing => _cleanupState != CleanupState.None;

        private const string PRODUCT_AM100 = "AM-100";
        private const string PRODUCT_AM101 = "AM-101";

        private ToastViewModel _toast;

        public ToastViewModel Toast
        {
            get => _toast;
            set => UpdateReference(ref _toast, value, nameof(Toast));
        }

        private bool _mainMenuEnabled;

        /// <summary>
        /// Only enabling the menu re-raises the conditional sub-menu flags; disabling it stores the
        /// value without refreshing OpenMenuEnabled or DiscoverMenuEnabled.
        /// </summary>
        public bool MainMenuEnabled
        {
            get => _mainMenuEnabled;
            set
            {
                UpdateProperty(ref _mainMenuEnabled, value, nameof(MainMenuEnabled));
                if (_mainMenuEnabled)
                    EvaluateConditionalSubMenus();
            }
        }

        internal Settings Settings { get; set; }

        /// <summary>
        /// OpenMenuEnabled and DiscoverMenuEnabled are computed and have no backing field, so
        /// bindings see new values only when this is called after one of their inputs changes.
        /// </summary>
        private void EvaluateConditionalSubMenus()
        {
            NotifyOfPropertyChange(nameof(OpenMenuEnabled));
            NotifyOfPropertyChange(nameof(DiscoverMenuEnabled));
        }

        /// <summary>
        /// Opening needs the shell to be ready, no connection attempt running, and neither the
        /// presenter nor sessions active; discovery needs only the first two.
        /// </summary>
        public bool OpenMenuEnabled => IsReady && !IsConnectionInProgress && !Presenter.IsActive && !Sessions.IsActive;
        public bool DiscoverMenuEnabled => IsReady && !IsConnectionInProgress;

        public Visibility MainMenuVisibility
        {
            get => _mainMenuVisibility;
            set => UpdateProperty(ref _mainMenuVisibility, value, nameof(MainMenuVisibility));
        }

        public Settings.ModeType Mode
        {
            get => _mode;
            set => UpdateProperty(ref _mode, value, OnModeChanged);
        }

        /// <summary>
        /// With the callback form of UpdateProperty, the handler raises the property's own change
        /// notification and then derives the display flags. For example, Developer sets
        /// IsDeveloperMode, ShowStopwatch and ShowDiagnostics all true; Alpha shows the stopwatch
        /// but hides diagnostics; Released turns all three off.
        /// </summary>
        private void OnModeChanged(Settings.ModeType old, Settings.ModeType @new)
        {
            NotifyOfPropertyChange(nameof(Mode));
            IsDeveloperMode = @new == Settings.ModeType.Developer;
            ShowStopwatch = @new != Settings.ModeType.Released;
            // Diagnostics are shown only in Debug and Developer modes; a value outside the listed
            // cases leaves ShowDiagnostics as it was.
            switch (@new)
            {
                case Settings.ModeType.Debug:
                    ShowDiagnostics = true;
                    break;
                case Settings.ModeType.Developer:
                    ShowDiagnostics = true;
                    break;
                case Settings.ModeType.Alpha:
                    ShowDiagnostics = false;
                    break;
                case Settings.ModeType.Beta:
                    ShowDiagnostics = false;
                    break;
                case Settings.ModeType.Released:
                    ShowDiagnostics = false;
                    break;
                case Settings.ModeType.QE:
                    ShowDiagnostics = false;
                    break;
            }
        }
        private bool _isDeveloperMode;

        public bool IsDeveloperMode
        {
            get => _isDeveloperMode;
            set => UpdateProperty(ref _isDeveloperMode, value, nameof(IsDeveloperMode));
        }

        internal bool IsVirtualDisplaySupportedByDevice
        {
            get => _isVirtDisplaySupportedByDevice;
        }
        internal bool IsVirtualDisplaySupportedInVersion
        {
            get => _isVirtualDisplaySupportedInVersion;
        }

        /// <summary>
        /// All three conditions must hold: device support, version support, and the
        /// EnableVirtualDisplay setting equal to true. Because the value is computed on each read,
        /// bindings refresh only when a change notification for this name is raised elsewhere.
        /// </summary>
        public bool IsVirtualDisplaySupported
        {
            get
            {
                if (_isVirtDisplaySupportedByDevice && _isVirtualDisplaySupportedInVersion)
                {
                    return (Settings.EnableVirtualDisplay == true);
                }
                else
                {
                    return false;
                }
            }
        }

        private bool _showDiagnostics;

        public bool ShowDiagnostics
        {
            get => _showDiagnostics;
            set => UpdateProperty(ref _showDiagnostics, value, nameof(ShowDiagnostics));
        }

        private bool _showStopwatch;

        public bool ShowStopwatch
        {
            get => _showStopwatch;
            set => UpdateProperty(ref _showStopwatch, value, nameof(ShowStopwatch));
        }

        private bool _isInitializing;

        public bool IsInitializing
        {
            get => _isInitializing;
            set => UpdateProperty(ref _isInitializing, value, IsInitializingChanged);
        }

        /// <summary>
        /// IsReady is raised alongside IsInitializing because it is read together with it, and the
        /// menu flags are re-evaluated because both include IsReady.
        /// </summary>
        private void IsInitializingChanged(bool old, bool @new)
        {
            NotifyOfPropertyChange(nameof(IsInitializing));
            NotifyOfPropertyChange(nameof(IsReady));
            EvaluateConditionalSubMenus();
            UpdateShowProgress();
        }

        private Crestron.Zalbera.Presentation.Core.Enums.VideoCodec _preferredCodec;

        public Crestron.Zalbera.Presentation.Core.Enums.VideoCodec PreferredCodec
        {
            get => _preferredCodec;
            set => UpdateProperty(ref _preferredCodec, value, nameof(PreferredCodec));
        }

        private bool _showCheckForUpdateMenu;

        public bool ShowCheckForUpdateMenu
        {
            get => _showCheckForUpdateMenu;
            set => UpdateProperty(ref _showCheckForUpdateMenu, value, nameof(ShowCheckForUpdateMenu));
        }

        /// <summary>
        /// The flag is inverted for the sender call: enable true means not muted. Both callbacks
        /// are empty, so the outcome and any error are ignored, and nothing happens when no sender
        /// exists.
        /// </summary>
        private void SetAudioProjection(bool enable)
        {
            _sender?.SetIsAudioMuted(!enable, (s, old, @new) => { }, (s, code, text, v) => { });
        }

        private bool _crestronVirtualUpdateInProgress;
        private zalbera.utilities.controls.buttons.SelectButtonViewModel _loginToggle;

        public zalbera.utilities.controls.buttons.SelectButtonViewModel LoginToggle
        {
            get => _loginToggle;
            set => UpdateReference(ref _loginToggle, value, nameof(LoginToggle));
        }
        private zalbera.utilities.controls.buttons.SelectButtonViewModel _logoutToggle;

        public zalbera.utilities.controls.buttons.SelectButtonViewModel LogoutToggle
        {
            get => _logoutToggle;
            set => UpdateReference(ref _logoutToggle, value, nameof(LogoutToggle));
        }
        /// <summary>
        /// Posted to the dispatcher so any thread can call it. The connecter is alerted first, then
        /// the modal warning box blocks this dispatcher operation until the user clicks OK.
        /// </summary>
        private void AlertViaDisconnect()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Connecter.AlertViaDisconnect();
                MessageBox.Show(
                    "The server and room for the current presentation no longer exist. The connection will be terminated."
                    , "Disconnecting",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }));
        }
        private System.Diagnostics.Process process;
        private const String VDISPLAY_PRCS = "Crestron.Zalbera.VDisplay.exe";

        private bool initVDisplay;
        bool HasSenderStarted { get; set; }
        SD.Rectangle Bounds { get; set; }

        private bool LaunchedCheckForUpdateDialog { get; set; }

        /// <summary>
        /// Both timeouts are in milliseconds: 10000 is ten seconds.
        /// </summary>
        private const int CLOSE_WAIT_TIMEOUT = 10000;
        private const int LOAD_WAIT_TIMEOUT = 10000;
        private const string VIRT_DISPLAY_UPLUG_COMPLT_EVT = "CresVDispUnPlug";
        private const string VIRT_DISPLAY_UNPLG_CMD = "UnplugVM";

        private bool _shuttingDown;

        public string Address
        {
            get => _address;
            set => UpdateProperty(ref _address, value, OnAddressChanged);
        }

        /// <summary>
        /// Pushes each new address to the connecter and the status bar so all three agree, and
        /// raises ShowAddress and HideAddress, which are derived from it.
        /// </summary>
        private void OnAddressChanged(string old, string @new)
        {
            NotifyOfPropertyChange(nameof(Address));
            NotifyOfPropertyChange(nameof(ShowAddress));
            NotifyOfPropertyChange(nameof(HideAddress));
            Connecter.Address = @new;
            StatusBar.Address = @new;
        }

        /// <summary>
        /// False for null, empty or whitespace-only text, so an address of "   " hides the address
        /// display.
        /// </summary>
        public bool ShowAddress => !string.IsNullOrWhiteSpace(Address);
        public bool HideAddress => !ShowAddress;


        /// <summary>
        /// The bar is shown while a connection or a discovery is in progress; for example, when a
        /// connection finishes during a discovery, the bar stays visible.
        /// </summary>
        private void UpdateShowProgress()
        {
            ShowProgress = IsConnectionInProgress || IsDiscoveryInProgress;
        }

        /// <summary>
        /// Reads false and ignores writes while ProgressBar is null, so a value set before the bar
        /// exists is lost until the next UpdateShowProgress call.
        /// </summary>
        private bool ShowProgress
        {
            get => ProgressBar?.Show == true;
            set
            {
                if (ProgressBar is not null) ProgressBar.Show = value;
            }
        }

        private bool _showTaskbarMenu;

        public bool ShowTaskbarMenu
        {
            get => _showTaskbarMenu;
            set => UpdateProperty(ref _showTaskbarMenu, value, nameof(ShowTaskbarMenu));
        }

        public bool AllowFileDrop
        {
            get => _allowFileDrop;
            set => UpdateProperty(ref _allowFileDrop, value, nameof(AllowFileDrop));
        }

        private bool _isMenuOpen;

        public bool IsMenuOpen
        {
            get => _isMenuOpen;
            set => UpdateProperty(ref _isMenuOpen, value, nameof(IsMenuOpen));
        }
        public WelcomeViewModel Welcomer { get; set; }
        public string SplashCopyright { get => BuildSystem.Copyright; }
        private Visibility _shellViewOverrideVisibility;

        public Visibility ShellViewOverrideVisibility
        {
            get => _shellViewOverrideVisibility;
            set => UpdateProperty(ref _shellViewOverrideVisibility, value, nameof(ShellViewOverrideVisibility));
        }

        public Visibility SplashScreenVisibility
        {
            get => _splashScreenVisibility;
            set => UpdateProperty(ref _splashScreenVisibility, value, nameof(SplashScreenVisibility));
        }

        /// <summary>
        /// Runs only while the splash is active and after SplashScreenStartAnimation has stored the
        /// connect values. Saving the placeholder flag keeps SplashScreenTestAndInitialize from
        /// activating the splash on the next start. The connect view then opens with the room-list
        /// path and option, post-processing runs, and the stored values are released last because
        /// both steps still read them.
        /// </summary>
        private void SplashTransitionDelegationToConnect()
        {
            if (!_splashIsActive)
            {
                Log.Error("sender", "Unable to run SplashTransitionDelegationToConnect");
                return;
            }
            Caliburn.Micro.IoC.Get<SessionRequestsViewModel>().SetupForSplash(false);

            Caliburn.Micro.IoC.Get<Settings>().SaveInitialInstallSetupVal(_splashInstallFlagPlaceholder);

            _splashIsActive = false;

            MainMenuVisibility = Visibility.Visible;
            ActivateConnectView(_splashConnectVals.GetVal(InitialConnectVals.StringValEnums.RoomlistPath), _splashConnectVals.Option);
            PostInitialConectViewProcess(_splashConnectVals);

            _splashConnectVals = null;
        }
        /// <summary>
        /// Compares the stored flag with the placeholder ordinally under the invariant culture; any
        /// other stored value, including null, activates the splash, hides the normal shell view
        /// and resolves the welcome view model for later.
        /// </summary>
        private void SplashScreenTestAndInitialize()
        {
            string splashInstallFlag = Caliburn.Micro.IoC.Get<Settings>().InitialInstallSetupVal;

            if (!_splashInstallFlagPlaceholder.Equals(splashInstallFlag, StringComparison.InvariantCulture))
            {
                _splashIsActive = true;
                Log.Info("sender", "setting ShelView as  SplashScreen");

                Welcomer = Caliburn.Micro.IoC.Get<WelcomeViewModel>();
                ShellViewOverrideVisibility = Visibility.Collapsed;
                SplashScreenVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Removes the border and resizing only while the splash is active; OnSplashAnimationTimer
        /// restores both when the welcome screen appears.
        /// </summary>
        private void SplashScreenInitializeComplete()
        {
            if (_splashIsActive)
            {
                AppWindow.WindowStyle = WindowStyle.None;
                AppWindow.ResizeMode = ResizeMode.NoResize;
            }

        }
        #region Splash Animation
        private Timer _splashAnimationTimer;
        private int _splashCurrentAnimationFrame;
        private bool _splashIsActive;
        private InitialConnectVals _splashConnectVals;

        private const int _splashScreenShowTimeMS = 3000;
        private const int _splashAnimationIntervalMS = 100;
        /// <summary>
        /// With a 100 ms interval, 30 frames give about three seconds of animation before the
        /// welcome screen.
        /// </summary>
        private const int _splashFramesTotal = 30;
        /// <summary>
        /// The value written to settings once the splash flow hands over to the connect view; a
        /// stored value equal to it means the splash has already been shown.
        /// </summary>
        private const string _splashInstallFlagPlaceholder = "FIRST.INSTALL.PLACEHOLDER";

        /// <summary>
        /// Returns false without starting anything when the splash is inactive or no values are
        /// given. The timer fires first at time zero and then every 100 ms on a thread-pool thread;
        /// the values are kept for SplashTransitionDelegationToConnect.
        /// </summary>
        private bool SplashScreenStartAnimation(InitialConnectVals connectVals)
        {
            if (!_splashIsActive || connectVals is null)
            {
                Log.Error("sender", "Unable to run SplashScreenStartAnimation");
                return false;
            }
            Log.Info("sender", "running SplashScreenStartAnimation");
            _splashConnectVals = connectVals;
            _splashCurrentAnimationFrame = 0;
            _splashAnimationTimer = new Timer((_) => OnSplashAnimationTimer(), null, TimeSpan.Zero, TimeSpan.FromMilliseconds(_splashAnimationIntervalMS));
            return true;
        }

        /// <summary>
        /// Runs on a thread-pool thread, so window and view changes are sent to the Dispatcher at
        /// Background priority. Tick n sets the frame to n: the first tick at time zero gives 1,
        /// and the 30th tick, about 2.9 seconds later, reaches the total, disposes the timer and
        /// shows the welcome screen.
        /// </summary>
        private void OnSplashAnimationTimer()
        {
            if (!_splashIsActive)
            {
                Log.Error("sender", "Unable to run OnSplashAnimationTimer");
                return;
            }
            ++_splashCurrentAnimationFrame;
            if (_splashCurrentAnimationFrame >= _splashFramesTotal)
            {
                Log.Info("sender", "Showing welcome screen");
                _splashAnimationTimer.Dispose();
                _splashAnimationTimer = null;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    ShellViewOverrideVisibility = Visibility.Visible;
                    SplashScreenVisibility = Visibility.Hidden;
                    AppWindow.WindowStyle = WindowStyle.SingleBorderWindow;
                    AppWindow.ResizeMode = ResizeMode.CanMinimize;
                    // The main menu stays hidden on the welcome screen;
                    // SplashTransitionDelegationToConnect makes it visible again.
                    MainMenuVisibility = Visibility.Hidden;

                    // The window style and resize mode just changed, so the layout is measured
                    // again before the welcome view is activated.
                    AppWindow.InvalidateMeasure();

                    ActivateItem(Welcomer);

                }), DispatcherPriority.Background);
            }
        }
        #endregion Splash Animation


        /// <summary>
        /// Logs the three settings, then passes them to the sender in the same order. This is
        /// skipped when there is no sender, and an exception is logged and swallowed so the caller
        /// carries on.
        /// </summary>
        private void SetEncryption(Settings settings)
        {
            Log.Info("sender", "SetEncryption: Encrypt Probe Request: {0}, Encrypt Message Channel: {1}, Validate Trusted Certificate: {2} ", settings.EncryptProbeRequest, settings.EncryptMessageChannel, settings.ValidateTrustedCertificate);
            try
            {
                _sender?.SetEncryptSetting(settings.EncryptProbeRequest, settings.EncryptMessageChannel,
                    settings.ValidateTrustedCertificate);
            }
            catch (Exception ex)
            {
                Log.Error("sender", "SetEncryption, EXCEPTION  {0}", ex);
            }
        }

        /// <summary>
        /// Each level enables itself, every more severe level and Instruments, and disables every
        /// less severe level. For example, Warning enables Error, Warning, Fatal and Instruments
        /// and disables Info and Debug. Instruments stays enabled at every level except Off. The
        /// sender's logging is updated afterwards.
        /// </summary>
        private void SetLoggingLevel(Log.MessageType level)
        {
            switch (level)
            {
                case Log.MessageType.Off:
                    Log.Reset();
                    break;
                case Log.MessageType.Debug:
                    // Debug enables every type and disables none.
                    Log.Enable(Log.MessageType.Error | Log.MessageType.Warning | Log.MessageType.Info | Log.MessageType.Debug | Log.MessageType.Fatal | Log.MessageType.Instruments);
                    break;
                case Log.MessageType.Info:
                    Log.Enable(Log.MessageType.Error | Log.MessageType.Warning | Log.MessageType.Info | Log.MessageType.Fatal | Log.MessageType.Instruments);
                    Log.Disable(Log.MessageType.Debug);
                    break;
                case Log.MessageType.Warning:
                    Log.Enable(Log.MessageType.Error | Log.MessageType.Warning | Log.MessageType.Fatal | Log.MessageType.Instruments);
                    Log.Disable(Log.MessageType.Info | Log.MessageType.Debug);
                    break;
                case Log.MessageType.Error:
                    Log.Enable(Log.MessageType.Error | Log.MessageType.Fatal | Log.MessageType.Instruments);
                    Log.Disable(Log.MessageType.Warning | Log.MessageType.Info | Log.MessageType.Debug);
                    break;
                case Log.MessageType.Fatal:
                    Log.Enable(Log.MessageType.Fatal | Log.MessageType.Instruments);
                    Log.Disable(Log.MessageType.Error | Log.MessageType.Warning | Log.MessageType.Info | Log.MessageType.Debug);
                    break;
                case Log.MessageType.Instruments:
                    Log.Enable(Log.MessageType.Instruments);
                    Log.Disable(Log.MessageType.Fatal | Log.MessageType.Error | Log.MessageType.Warning | Log.MessageType.Info | Log.MessageType.Debug);
                    break;
            }

            SetSenderLogging(level);
        }

        /// <summary>
        /// Sender logging is only on or off: Debug and Info turn it on under the user settings
        /// path, and every other level, including Warning and Off, turns it off. Nothing happens
        /// when the sender is missing or unloaded, and errors are logged, not thrown.
        /// </summary>
        private void SetSenderLogging(Log.MessageType level)
        {
            try
            {
                if (_sender is null || _sender.IsUnloaded) return;

                switch (level)
                {
                    case Log.MessageType.Debug:
                    case Log.MessageType.Info:
                        _sender.EnableLogging(Settings.UserSettingsPath);
                        break;
                    default:
                        _sender.DisableLogging();
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Error("sender", "Sender.Logging  EXCEPTION  {0}", ex);
            }
        }

        private void RequestNetworkInformation()
        {
            // is not on the dispatcher thread
            if (!Dispatcher.CheckAccess())
            {
                // Calls itself again on the UI thread, because the timer below belongs to this
                // dispatcher.
                Dispatcher.BeginInvoke(new Action(RequestNetworkInformation));
                return;
            }

            // is not scheduled
            if (_refreshNetworkInfo is null)
            {
                // Debounces bursts of network events: each call restarts a 2.85 s timer, so events
                // at 0 s and 1 s lead to one print at about 3.85 s. The tick clears the field so
                // the next call builds a new timer, and it queues the print only while not
                // closing.
                _refreshNetworkInfo = new DispatcherTimer(TimeSpan.FromSeconds(2.85), DispatcherPriority.ApplicationIdle, (s, a) =>
                    {
                        _refreshNetworkInfo.Stop();
                        _refreshNetworkInfo = null;
                        if (!IsClosing)
                        {
                            Queue(new Action(SystemInfo.PrintNetworkInformation));
                        }
                    }, Dispatcher);
            }

            // Stop before Start resets the interval, so each call pushes the tick back by a full
            // 2.85 s.
            _refreshNetworkInfo.Stop();
            _refreshNetworkInfo.Start();
        }

        private void OnNetworkAddressChanged(object sender, EventArgs args)
        {
            Log.Info("system", "network.event.address-changed");
            RequestNetworkInformation();
        }

        private void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs args)
        {
            // The null check on args keeps the log line from throwing; the value logged is false
            // when args is missing.
            Log.Info("system", "network.event.availability-changed  available= {0}", args != null && args.IsAvailable);
            RequestNetworkInformation();
        }

        private void OnSystemUserPreferenceChanging(object sender, UserPreferenceChangingEventArgs args)
        {
            // Changing notifications are only logged at debug level; handling happens once the
            // change has completed.
            Log.Debug("system", "system.event.user-preference.changing  category= {0}", args.Category);
        }

        private void OnSystemUserPreferenceChanged(object sender, UserPreferenceChangedEventArgs args)
        {
            Log.Info("system", "system.event.user-preference.changed  category= {0}", args.Category);

            // Preference changes are ignored while disconnecting.
            if (_disconnecting)
            {
                Log.Info("system", "system.event.user-preference.changed  -- disconnecting");
                return;
            }

            // Both requests use Background priority and are posted in this order, so the
            // display-settings change is handled before the view refresh.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(RequestHandleSystemDisplaySettingsChangeEvent));
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(RequestRefreshView));
        }

        /// <summary>
        /// Handle the screensaveractive timer event.
        /// </summary>
        /// <param name="source">source</param>
        /// <param name="e">Elapsed Event Args</param>
        private void OnScreenSaverActiveEvent(object source, System.Timers.ElapsedEventArgs e)
        {

            // Runs on a System.Timers thread and acts only while a presentation is playing; if the
            // screensaver is running, stopping the sender is queued with a guard value taken now.
            if (!Presenter.IsPlaying) return;

            var screensaverRunning = ScreenSaverManager.IsScreensaverRunning();

            if (screensaverRunning)
            {
                Queue(new Action<long>(StopSender), _transportsGuard.Execute());

                Log.Info("system", "system.event.screensaveractive was raised at {0}. IsScreenSaverActive = {1}", e.SignalTime, screensaverRunning);
            }
        }

        /// <summary>
        /// Set when locking the screen stops the presentation, and cleared on unlock.
        /// </summary>
        private bool _stopWCDueToLockScreen;

        private void OnSystemSessionSwitch(object sender, SessionSwitchEventArgs args)
        {
            Log.Info("system", "system.event.session-switch  reason= {0}", args.Reason);

            // Settings are resolved from the container on each event rather than through the
            // Settings property.
            var settings = Caliburn.Micro.IoC.Get<Settings>();
            switch (args.Reason)
            {
                case SessionSwitchReason.SessionLogoff:
                        // Logging off disconnects only when logged in; lock handling depends on
                        // the user's setting, and options other than Pause and Stop do nothing.
                        // Session switch reasons not listed are only logged.
                        if (IsLoggedIn)
                            Queue(new Action<long>(DisconnectFromSender), _transportsGuard.Execute());
                    break;
                case SessionSwitchReason.SessionLock:
                    if (Presenter.IsPlaying)
                    {
                        switch (settings.UserLockedOption)
                        {
                            case Settings.UserLockedOptions.Pause:
                                Queue(new Action<long>(PauseSender), _transportsGuard.Execute());
                                break;
                            case Settings.UserLockedOptions.Stop:
                                Log.Info("sender", "OnSystemSessionSwitch: User has stop presentation when screen is locked setting enabled. Calling StopSender...");
                                _stopWCDueToLockScreen = true;
                                Queue(new Action<long>(StopSender), _transportsGuard.Execute());
                                break;
                        }
                    }
                    break;
                case SessionSwitchReason.SessionUnlock:
                    _stopWCDueToLockScreen = false;
                    break;
            }
        }

        private void OnSystemSessionEnding(object sender, SessionEndingEventArgs args)
        {
            Log.Info("system", "system.event.session-ending  reason= {0}", args.Reason);

            // The disconnect is queued, so it is dropped if closing has already started.
            if (IsLoggedIn) Queue(new Action<long>(DisconnectFromSender), _transportsGuard.Execute());
        }

    }
}
