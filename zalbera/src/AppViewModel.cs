/*
 * Holds the bindable state of the application's main screen for composition-based exporting:
 * connection and login status, remote view, video sources, screen positions, clock text, menu and
 * label strings, and error and update banners. Most setters go through UpdateProperty or
 * UpdateReference. Several of them pass a change callback that re-raises notifications for
 * computed properties such as IsReady, RemoteView, IsVideoSourcesEnabled and
 * IsScreenPositionsEnabled, which have no setter of their own. Login and support changes push a
 * screen position selection. That selection, and the refresh of its view, are moved onto the
 * Dispatcher thread when called from any other thread. The class also declares the NAudio device
 * notification interface.
 */
namespace zalbera
{
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using System.Windows.Threading;

    using Caliburn.Micro.Toolkit;
    using Caliburn.Micro.Toolkit.ComponentModel;

    using zalbera.app;
    using zalbera.app.Properties;
    using zalbera.app.Settings;
    using zalbera.dialogs;
    using zalbera.overrides;
    using zalbera.services;
    using zalbera.services.canvas;
    using zalbera.services.connections;
    using zalbera.services.definitions;
    using zalbera.services.properties;
    using zalbera.services.userinterface;
    using zalbera.utilities;
    using zalbera.utilities.controls;
    using zalbera.utilities.controls.buttons;

    using NAudio.CoreAudioApi;
    using NAudio.CoreAudioApi.Interfaces;

    using Wpf.Toolkit.Extensions;

    using D = System.Diagnostics.Debug;
    using Error = System.Tuple<zalbera.services.definitions.ErrorCode, string>;

    [Export]
    public partial class AppViewModel : ScreenEx, IMMNotificationClient
    {
        /// <summary>
        /// IsClosing reads this field: any value other than CleanupState.NotDone counts as closing.
        /// </summary>
        private CleanupState _cleanupState;
        private Timer _cleanupTimeout;
        private string _initializationMessage;
        private bool _isDeveloperMode;
        private bool _showDiagnostics;
        private bool _showStopwatch;
        private DispatcherTimer _refreshRequest;
        private DispatcherTimer _displaysettingsChangeRequest;
        private string _screenDeviceName;
        private ToastViewModel _toast;
        private bool _isMenuOpen;
        private bool _showTaskbarMenu;
        private ZalbeRaService _sender;
        /// <summary>
        /// Static, so every instance of the view model shares one value.
        /// </summary>
        private static DateTime? _mirrorOpSdkTimestamp;
        private bool _showResponseTime;
        private string _responseTime;
        /// <summary>
        /// Each bindable collection below is paired with a ListCollectionView, and the view is what
        /// gets refreshed when selection rules change.
        /// </summary>
        private BindableUiCollectionEx<VideoSourceViewModel> _videoSources;
        private ListCollectionView _videoSourcesView;
        private VideoSourceViewModel _selectedVideoSource;
        private bool _isVideoSourcesLocked;
        private bool _isVideoSourcesSupported;
        private BindableUiCollectionEx<ScreenPositionViewModel> _screenPositions;
        private ListCollectionView _screenPositionsView;
        private ScreenPositionViewModel _selectedScreenPosition;
        private bool _isScreenPositionsSupported;
        private SelectButtonViewModel _identifyButton;
        private BindableUiCollectionEx<CanvasService> _serviceControl;
        private ListCollectionView _serviceControlView;
        private CanvasService _serviceController;
        private ConnectionQualityBehavior.QualityType _quality;
        private VideoCodec _preferredCodec;
        private bool _ish264Supported;
        private bool _showCheckForUpdateMenu;
        private bool _showError;
        private string _errorMessage;
        private bool _showUpdate;
        private string _updateMessage;
        private PropertyPacing<double> _senderQualityPropertyPacer;
        private PropertyPacing<double> _senderFpsPropertyPacer;
        private DiscoverViewModel _discoverService;
        private string _hostname;
        private Geometry _connectionStatusIcon;
        private bool _isConnected;
        private bool _isLoggedIn;
        private bool _isPlaying;
        private bool _isPaused;
        private bool _isModeratorMode;
        private Geometry _remoteViewIcon;
        private Path _remoteViewImage;
        private PersistentBorderWindow _persistentBorderWindow;
        private bool _showExpandedControls;
        private SelectButtonViewModel _expandButton;
        private bool _isVolumeControlSupported;
        private bool _showVolumeControl;
        private bool _isVolumeControlShowing;
        private DispatcherTimer _volumeControlVisibilityTimer;
        private PropertyPacing<double> _senderVolumePropertyPacer;
        private SelectButtonViewModel _upVolumeButton;
        private SelectButtonViewModel _downVolumeButton;

        /// <summary>
        /// NAudio Core Audio objects for the default audio endpoint. They back the volume and mute
        /// state.
        /// </summary>
        private MMDeviceEnumerator _audioDeviceEnumerator;
        private MMDevice _masterAudioDevice;
        private bool _muteStatusOnStartup;
        private double _volumePopupHorizontalOffset;

        private SelectButtonViewModel _loginToggle;
        private SelectButtonViewModel _logoutToggle;
        private SelectButtonViewModel _stopToggle;
        private SelectButtonViewModel _playPauseToggle;
        private SelectButtonViewModel _clearToggle;
        private SelectButtonViewModel _muteToggle;

        private bool _ignoreImmediateLocationUpdate;
        private DispatcherTimer _updateClock;
        private bool _showClock;
        private bool _showStatusClock;
        /// <summary>
        /// A plain public field, not a property, so assigning it raises no change notification for
        /// bindings.
        /// </summary>
        public string LastConnectedIPAddress;

        private DispatcherTimer _refreshNetworkInfo;

        private bool _videoSourceInProgress;
        private VideoSourceViewModel _videoSourceRequest;
        
        private bool _isConnectionInProgress;
        private long _disconnectHandle;

        public bool AllowFileDrop
        {
            get { return _allowFileDrop; }
            set { UpdateProperty(ref _allowFileDrop, value); }
        }

        public bool IsMenuOpen
        {
            get { return _isMenuOpen; }
            set { UpdateProperty(ref _isMenuOpen, value); }
        }

        /// <summary>
        /// Getter only. A binding sees a new icon only if some other code raises the notification
        /// for this property.
        /// </summary>
        public TaskbarIcon TaskbarIcon
        {
            get { return _taskbarIcon; }
        }

        public bool ShowTaskbarMenu
        {
            get { return _showTaskbarMenu; }
            set { UpdateProperty(ref _showTaskbarMenu, value); }
        }

        /// <summary>
        /// These tooltip properties are getter only, so they raise no notification of their own
        /// when their backing strings change.
        /// </summary>
        public string AudioProjectionTooltip
        {
            get { return _audioProjectionTooltip; }
        }

        public string VideoSourceTooltip
        {
            get { return _videoSourceTooltip; }
        }

        public string ScreenPositionTooltip
        {
            get { return _screenPositionTooltip; }
        }

        public string RemoteViewTooltip
        {
            get { return _remoteViewTooltip; }
        }

        public string IdentifyVideoSourcesTooltip
        {
            get { return _identifyVideoSourcesTooltip; }
        }

        /// <summary>
        /// Returns the same resource string as MenuConnections, so the two always show identical
        /// text.
        /// </summary>
        public string MenuHeaderConnections
        {
            get { return Properties.Resources.menu_connections; }
        }

        public string ClockHour
        {
            get { return _clockHour; }
            set { UpdateProperty(ref _clockHour, value); }
        }

        public string ClockMinute
        {
            get { return _clockMinute; }
            set { UpdateProperty(ref _clockMinute, value); }
        }

        public string ClockSecond
        {
            get { return _clockSecond; }
            set { UpdateProperty(ref _clockSecond, value); }
        }

        public string StatusClock
        {
            get { return _statusClock; }
            set { UpdateProperty(ref _statusClock, value); }
        }

        public bool ShowClock
        {
            get { return _showClock; }
            set { UpdateProperty(ref _showClock, value); }
        }

        public bool ShowStatusClock
        {
            get { return _showStatusClock; }
            set { UpdateProperty(ref _showStatusClock, value); }
        }

        /// <summary>
        /// Returns null when there is no view yet, or when the view is not a Visual. Otherwise it
        /// walks up the visual tree to the hosting Window. It is evaluated on every read and not
        /// cached.
        /// </summary>
        private Window AppWindow
        {
            get
            {
                var sourceVisual = GetView() as Visual;
                return sourceVisual == null ? null : sourceVisual.GetVisualRoot<Window>();
            }
        }

        #region Handle Closing

        /// <summary>
        /// True from the first move of _cleanupState away from NotDone, whatever cleanup stage it
        /// has reached. Callers can use it to skip work once shutdown has begun.
        /// </summary>
        public bool IsClosing
        {
            get { return _cleanupState != CleanupState.NotDone; }
        }

        public ToastViewModel Toast
        {
            get { return this._toast; }
            set { UpdateReference(ref _toast, value); }
        }
        #endregion
        /// <summary>
        /// The setter hands OnModeChanged to UpdateProperty, so the developer, stopwatch and
        /// diagnostics flags are derived from the new mode.
        /// </summary>
        public Settings.ModeType Mode
        {
            get { return _mode; }
            set { UpdateProperty(ref _mode, value, OnModeChanged); }
        }

        /// <summary>
        /// Maps one mode to three display flags. Example: Developer sets IsDeveloperMode,
        /// ShowStopwatch and ShowDiagnostics all true. Debug sets diagnostics and stopwatch true
        /// but IsDeveloperMode false. Alpha shows the stopwatch without diagnostics. Released turns
        /// all three off.
        /// </summary>
        private void OnModeChanged(Settings.ModeType old, Settings.ModeType @new)
        {
            NotifyOfPropertyChange(() => Mode);
            this.IsDeveloperMode = @new == Settings.ModeType.Developer;
            this.ShowStopwatch = @new != Settings.ModeType.Released;
            // Only Developer and Debug switch diagnostics on. Alpha, Beta, Released and QE all
            // switch it off.
            switch(@new)
            {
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
                case Settings.ModeType.Debug:
                    ShowDiagnostics = true;
                    break;
                case Settings.ModeType.QE:
                    ShowDiagnostics = false;
                    break;
                // A mode value not listed above leaves ShowDiagnostics at whatever it was before.
                // IsDeveloperMode and ShowStopwatch are still updated above.
                default:
                    break;
            }
        }

        public bool IsDeveloperMode
        {
            get { return _isDeveloperMode; }
            set { UpdateProperty(ref _isDeveloperMode, value); }
        }

        public bool ShowDiagnostics
        {
            get { return _showDiagnostics; }
            set { UpdateProperty(ref _showDiagnostics, value); }
        }

        public bool ShowStopwatch
        {
            get { return _showStopwatch; }
            set { UpdateProperty(ref _showStopwatch, value); }
        }

        #region IsErrorMessage
        public bool ShowError
        {
            get { return this._showError; }
            set { UpdateProperty(ref _showError, value); }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            // The change callback keeps ShowError in step with the message text.
            set { UpdateProperty(ref _errorMessage, value, OnErrorMessageChanged); }
        }

        /// <summary>
        /// The banner is shown only for text with at least one non-whitespace character. Setting
        /// null, an empty string or "   " hides it without clearing the stored text.
        /// </summary>
        private void OnErrorMessageChanged(string old, string @new)
        {
            NotifyOfPropertyChange(() => ErrorMessage);
            ShowError = !string.IsNullOrWhiteSpace(@new);
        }
        #endregion

        #region IsUpdateMessage
        public bool ShowUpdate
        {
            get { return this._showUpdate; }
            set { UpdateProperty(ref _showUpdate, value); }
        }

        public string UpdateMessage
        {
            get { return _updateMessage; }
            // The change callback keeps ShowUpdate in step with the message text.
            set { UpdateProperty(ref _updateMessage, value, OnUpdateMessageChanged); }
        }

        /// <summary>
        /// Same rule as the error banner: only non-whitespace text makes ShowUpdate true.
        /// </summary>
        private void OnUpdateMessageChanged(string old, string @new)
        {
            NotifyOfPropertyChange(() => UpdateMessage);
            ShowUpdate = !string.IsNullOrWhiteSpace(@new);
        }
        #endregion

        public bool IsInitializing
        {
            get { return _isInitializing; }
            set { UpdateProperty(ref _isInitializing, value, IsInitializingChanged); }
        }

        /// <summary>
        /// IsReady and AllowConnection are computed from IsInitializing, so their notifications
        /// must be raised here or their bindings would go stale. UpdateShowProgress recomputes the
        /// progress display from the new state.
        /// </summary>
        private void IsInitializingChanged(bool old, bool @new)
        {
            NotifyOfPropertyChange(() => IsInitializing);
            NotifyOfPropertyChange(() => IsReady);
            NotifyOfPropertyChange(() => AllowConnection);
            UpdateShowProgress();
        }

        /// <summary>
        /// True only when initialization has finished and a sender exists. Assigning the _sender
        /// field raises nothing, so bindings pick up this value when IsInitializing next changes.
        /// </summary>
        public bool IsReady
        {
            get { return !IsInitializing && _sender != null; }
        }

        public string InitializationMessage
        {
            get { return _initializationMessage; }
            set { UpdateProperty(ref _initializationMessage, value); }
        }

        #region Connection Quality

        public ConnectionQualityBehavior.QualityType Quality
        {
            get { return _quality; }
            set { UpdateProperty(ref _quality, value); }
        }

        public VideoCodec PreferredCodec
        {
            get { return _preferredCodec; }
            set { UpdateProperty(ref _preferredCodec, value); }
        }

        public bool IsH264Supported
        {
            get { return _ish264Supported; }
            set { UpdateProperty(ref _ish264Supported, value); }
        }
        #endregion

        public bool IsModeratorMode
        {
            get { return this._isModeratorMode; }
            set { UpdateProperty(ref _isModeratorMode, value); }
        }

        #region Remote View
        public bool IsRemoteViewSettable
        {
            get { return _isRemoteViewSettable; }
            set { UpdateProperty(ref _isRemoteViewSettable, value, OnIsRemoteViewSettableChanged); }
        }

        public bool IsRemoteViewEnabled
        {
            get { return this._isRemoteViewEnabled; }
            set { UpdateProperty(ref _isRemoteViewEnabled, value, OnIsRemoteViewEnabledChanged); }
        }

        /// <summary>
        /// Built on each read from the label plus an on or off suffix. The two remote view
        /// callbacks raise its notification, because it has no setter.
        /// </summary>
        public string RemoteView
        {
            get { return Properties.Resources.remote_view + " " + (IsRemoteViewEnabled ? Properties.Resources.remote_view_on : Properties.Resources.remote_view_off); }
        }

        public Geometry RemoteViewIcon
        {
            get { return _remoteViewIcon; }
            set { UpdateReference(ref _remoteViewIcon, value); }
        }

        public Path RemoteViewImage
        {
            get { return _remoteViewImage; }
            set { UpdateReference(ref _remoteViewImage, value); }
        }
        #endregion

        #region Menu Lables

        public string MenuConnections
        {
            get { return Properties.Resources.menu_connections; }
        }

        public string MenuConnectionsOpen
        {
            get { return Properties.Resources.menu_open; }
        }

        public string MenuConnectionsConnect
        {
            get { return Properties.Resources.menu_connect; }
        }

        public string MenuConnectionsLogout
        {
            get { return Properties.Resources.menu_log_out; }
        }

        public string MenuConnectionsRestart
        {
            get { return Properties.Resources.menu_restart; }
        }

        public string MenuConnectionsExit
        {
            get { return Properties.Resources.menu_exit; }
        }

        public string MenuOptions
        {
            get { return Properties.Resources.menu_options; }
        }

        public string MenuOptionsUser
        {
            get { return Properties.Resources.menu_user; }
        }

        public string MenuOptionsVideoSource
        {
            get { return Properties.Resources.menu_video_source; }
        }

        public string MenuOptionsScreenPostion
        {
            get { return Properties.Resources.menu_screen_position; }
        }

        public string MenuHelp
        {
            get { return Properties.Resources.menu_help; }
        }

        public string MenuSettings
        {
            get { return Properties.Resources.menu_settings; }
        }

        public string MenuDiagnostics
        {
            get { return Properties.Resources.menu_diagnostics; }
        }

        public string MenuStopwatch
        {
            get { return Properties.Resources.menu_stopwatch; }
        }

        public bool ShowCheckForUpdateMenu
        {
            get { return _showCheckForUpdateMenu; }
            set { UpdateProperty(ref _showCheckForUpdateMenu, value); }
        }

        public string MenuHelpUpdate
        {
            get { return Properties.Resources.menu_check_for_update; }
        }

        public string MenuHelpAbout
        {
            get { return Properties.Resources.about_crestron_zalbera; }
        }
        #endregion

        #region Labels

        public string VideoSourceLabel
        {
            get { return Properties.Resources.video_source; }
        }

        public string ScreenPositionLabel
        {
            get { return Properties.Resources.screen_position; }
        }

        public string UserLabel
        {
            get { return Properties.Resources.user; }
        }

        public string ReceiverLabel
        {
            get { return Properties.Resources.receiver; }
        }

        public string ReceiverNoneLabel
        {
            get { return Properties.Resources.none; }
        }

        public string AddressLabel
        {
            get { return Properties.Resources.address; }
        }

        public string AddressNoneLabel
        {
            get { return Properties.Resources.none; }
        }

        public string CodeLabel
        {
            get { return Properties.Resources.code; }
        }

        public string CodeNoneLabel
        {
            get { return Properties.Resources.none; }
        }

        public string RemoteViewLabel
        {
            get { return Properties.Resources.remote_view; }
        }

        public string ErrorMessageLabel
        {
            get { return Properties.Resources.error; }
        }

        public string UpdateLabel
        {
            get { return Properties.Resources.update; }
        }
        #endregion

        /// <summary>
        /// Re-raises RemoteView together with the flag. A toast is posted only when the active
        /// library is of the one type checked below. The null-conditional chain means no toast
        /// appears when there is no sender, no active connection or no library information.
        /// </summary>
        private void OnIsRemoteViewSettableChanged(bool old, bool @new)
        {
            NotifyOfPropertyChange(() => IsRemoteViewSettable);
            NotifyOfPropertyChange(() => RemoteView);
            if (_sender?.Active?.Library?.Type == LibraryInformation.TypeOfLibrary.AwindMirrorOp)
            {
                Toast.Add("toast.remote.view", @new ? Properties.Resources.remote_view_is_user_settable : Properties.Resources.remote_view_is_not_settable);
            }
        }

        /// <summary>
        /// Swaps the eye icon and menu image to match the new state, falling back to Geometry.Empty
        /// if the icon resource is missing. A toast is posted only when the user is allowed to
        /// change the setting. The new state is then sent to the sender.
        /// </summary>
        private void OnIsRemoteViewEnabledChanged(bool old, bool @new)
        {
            NotifyOfPropertyChange(() => IsRemoteViewEnabled);
            NotifyOfPropertyChange(() => RemoteView);
            RemoteViewIcon = AppResources.GetAppResource(@new ? "IconEye" : "IconEyeOff", Geometry.Empty);
            RemoteViewImage = AppResources.GetAppResource<Path>(@new ? "MenuIconRemoteView" : "MenuIconRemoteViewOff");
            if (IsRemoteViewSettable )
            {
                Toast.Add("toast.remote.view", @new ? Properties.Resources.remote_view_is_on : Properties.Resources.remote_view_is_off);
            }
            // The success and failure callbacks are empty. The result of the request is not
            // observed here, and the local flag keeps the new value either way.
            _sender?.SetIsRemoteViewEnabled(@new, (s, o, n) => { }, (s, c, m, v) => { });
        }

        #region Connection Status

        public bool IsConnected
        {
            get { return _isConnected; }
            set { UpdateProperty(ref _isConnected, value); }
        }

        public bool IsLoggedIn
        {
            get { return this._isLoggedIn; }
            set { UpdateProperty(ref _isLoggedIn, value, OnIsLoggedInChanged); }
        }

        /// <summary>
        /// Endpoint, ShowEndpoint, HideEndpoint and ShowResponseTime depend on login state, so they
        /// are re-raised here. ShowStatusClock is set true on both login and logout.
        /// </summary>
        private void OnIsLoggedInChanged(bool old, bool @new)
        {
            NotifyOfPropertyChange(() => IsLoggedIn);
            NotifyOfPropertyChange(() => Endpoint);
            NotifyOfPropertyChange(() => ShowEndpoint);
            NotifyOfPropertyChange(() => HideEndpoint);
            NotifyOfPropertyChange(() => ShowResponseTime);
            ShowStatusClock = true;

            // On logout the screen position selection is reset to None.
            if (!@new)
            {
                SelectScreenPosition(ScreenPosition.None);
            }
        }

        #endregion

        #region Identity
        public SelectButtonViewModel IdentifyButton
        {
            get { return _identifyButton; }
            set { UpdateReference(ref _identifyButton, value); }
        }
        #endregion

        #region Video Sources

        public BindableUiCollectionEx<VideoSourceViewModel> VideoSources
        {
            get { return _videoSources; }
            set { UpdateReference(ref _videoSources, value); }
        }

        public ListCollectionView VideoSourcesView
        {
            get { return _videoSourcesView; }
            set { UpdateReference(ref _videoSourcesView, value); }
        }

        public VideoSourceViewModel SelectedVideoSource
        {
            get { return _selectedVideoSource; }
            set { UpdateReference(ref _selectedVideoSource, value, OnSelectedVideoSource); }
        }

        /// <summary>
        /// Enabled only when sources are supported and not locked. Example: supported true and
        /// locked true gives false, and unlocking makes it true. Both private setters name this
        /// property so its binding updates.
        /// </summary>
        public bool IsVideoSourcesEnabled
        {
            get { return IsVideoSourcesSupported && !IsVideoSourcesLocked; }
        }

        private bool IsVideoSourcesSupported
        {
            get { return _isVideoSourcesSupported; }
            // The third argument names the dependent property, so changing support also refreshes
            // IsVideoSourcesEnabled.
            set { UpdateProperty(ref _isVideoSourcesSupported, value, nameof(IsVideoSourcesEnabled)); }
        }

        private bool IsVideoSourcesLocked
        {
            get { return _isVideoSourcesLocked; }
            set { UpdateProperty(ref _isVideoSourcesLocked, value, nameof(IsVideoSourcesEnabled)); }
        }
        #endregion

        #region Service Controls

        public BindableUiCollectionEx<CanvasService> ServiceControl
        {
            get { return _serviceControl; }
            set { UpdateReference(ref _serviceControl, value); }
        }
        public ListCollectionView ServiceControlView
        {
            get { return _serviceControlView; }
            set { UpdateReference(ref _serviceControlView, value); }
        }
        #endregion

        #region Screen Positions

        public BindableUiCollectionEx<ScreenPositionViewModel> ScreenPositions
        {
            get { return _screenPositions; }
            set { UpdateReference(ref _screenPositions, value); }
        }

        public ListCollectionView ScreenPositionsView
        {
            get { return _screenPositionsView; }
            set { UpdateReference(ref _screenPositionsView, value); }
        }

        public ScreenPositionViewModel SelectedScreenPosition
        {
            get { return _selectedScreenPosition; }
            set { UpdateReference(ref _selectedScreenPosition, value, OnSelectedScreenPosition); }
        }

        /// <summary>
        /// The getter ANDs the stored flag with support. Example: setting this true while
        /// IsScreenPositionsSupported is false still reads false, and it becomes true once support
        /// turns on.
        /// </summary>
        public bool IsScreenPositionsEnabled
        {
            get { return _isScreenPositionsEnabled && IsScreenPositionsSupported; }
            set { UpdateProperty(ref _isScreenPositionsEnabled, value, OnIsScreenPositionsEnabledChanged); }
        }

        public bool IsScreenPositionsSupported
        {
            get { return _isScreenPositionsSupported; }
            set { UpdateProperty(ref _isScreenPositionsSupported, value, OnIsScreenPositionsSupportedChanged); }
        }

        /// <summary>
        /// Both properties are re-raised because the enabled value is computed from both fields.
        /// </summary>
        private void OnIsScreenPositionsEnabledChanged(bool old, bool @new)
        {
            NotifyOfPropertyChange(() => IsScreenPositionsEnabled);
            NotifyOfPropertyChange(() => IsScreenPositionsSupported);
        }

        /// <summary>
        /// When support is lost, the selection falls back to Collaboration if logged in, otherwise
        /// to None. Gaining support leaves the current selection alone.
        /// </summary>
        private void OnIsScreenPositionsSupportedChanged(bool old, bool @new)
        {
            NotifyOfPropertyChange(() => IsScreenPositionsEnabled);
            NotifyOfPropertyChange(() => IsScreenPositionsSupported);
            if (!@new)
            {
                SelectScreenPosition(IsLoggedIn ? ScreenPosition.Collaboration : ScreenPosition.None);
            }
        }

        /// <summary>
        /// Selects the item whose Position equals the given value. It returns early when the
        /// collection has not been created yet. If no item matches, the current selection is kept.
        /// </summary>
        private void SelectScreenPosition(ScreenPosition position)
        {
            if (ScreenPositions == null)
            {
                return;
            }
            Action<ScreenPosition> task = p =>
            {
                var wasSelected = SelectedScreenPosition;
                // For None, the view is refreshed before the lookup, so the view reflects current
                // state before the selection moves to None.
                if (p == ScreenPosition.None)
                {
                    RefreshScreenPositionsView();
                }
                // SingleOrDefault throws if two items share a position, so each position must
                // appear at most once in the collection.
                var selected = ScreenPositions.SingleOrDefault(x => x.Position == p);
                if (selected != null)
                {
                    SelectedScreenPosition = selected;
                }
                // When the previous selection was None, the view is refreshed again after the
                // change, so leaving None also updates the view.
                if (wasSelected != null && wasSelected.Position == ScreenPosition.None)
                {
                    RefreshScreenPositionsView();
                }
            };
            // Dispatcher.Invoke is synchronous, so a background caller blocks until the UI thread
            // has finished the selection.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(task, position);
                return;
            }
            task(position);
        }

        /// <summary>
        /// Refreshes the screen position view on the UI thread, so its filter or sort is
        /// re-applied. It does nothing before the view exists.
        /// </summary>
        private void RefreshScreenPositionsView()
        {
            if (ScreenPositionsView == null)
            {
                return;
            }
            Action task = () =>
            {
                ScreenPositionsView.Refresh();
            };
            // Uses the same marshalling pattern as SelectScreenPosition: a call from a background
            // thread is run synchronously through the Dispatcher. When already on the UI thread,
            // the refresh runs directly.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(task);
                return;
            }
            task();
        }
        #endregion
    }
}
