/*
 * Part of the main view model. It exposes bindable state for transport flags, connection status,
 * volume, screen position, login fields and progress, and it reacts to operating-system and
 * network events. Setters go through UpdateProperty or UpdateReference, and several pass a change
 * callback. Those callbacks raise notifications for dependent computed properties and push the new
 * value to `_sender` with success and error callbacks. Work against the sender goes through Queue,
 * which stops accepting work once IsClosing is true. RegisterSystemEvents and
 * UnregisterSystemEvents must be called as a pair; the handlers debounce network changes, queue
 * disconnect, pause or stop on session and power events, and post display refreshes to the
 * dispatcher.
 */
using zalbera.app;
using zalbera.app.index;
using zalbera.dialogs;
using zalbera.services;
using zalbera.services.definitions;
using zalbera.services.properties;
using zalbera.services.rtsp;
using zalbera.utilities;
using zalbera.utilities.controls.buttons;
using zalbera.utilities.controls.progress;
using CSharp.Toolkit.Logging;
using CSharp.Toolkit.Tasks;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Drawing;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Caliburn.Micro;
using Caliburn.Micro.Toolkit.ComponentModel;
using Microsoft.Win32;
using NAudio.CoreAudioApi;
using CoreAudio = NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;

namespace zalbera
{
    public partial class AppViewModel : ScreenEx, IMMNotificationClient
    {
        #region Properties

        /// <summary>
        /// Moves the IsSelected flag from the old item to the new one, then disables the position
        /// buttons while the sender applies the change. Both the success and the error callback
        /// re-enable them. When there is no sender, or no new item, they are re-enabled at once so
        /// the buttons never stay disabled.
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
            }
            // The toast appears only for a real switch between two known positions. For example,
            // on the first selection old is null, so no toast is shown; a move from or to Unknown
            // is also silent.
            if (old != null && old.Position != ScreenPosition.Unknown && @new != null && @new.Position != ScreenPosition.Unknown)
            {
                Toast.Add("toast.screen.position",
                    string.Format(Properties.Resources.msg_switched_to, @new.Label.ToLower()));
            }
            NotifyOfPropertyChange("SelectedScreenPosition");
            // Disabling before the request stops the user from starting a second switch while one
            // is still outstanding.
            IsScreenPositionsEnabled = false;
            if (_sender != null && @new != null)
            {
                _sender.SetScreenPosition(@new.Position,
                    (sender, o, n) =>
                    {
                        IsScreenPositionsEnabled = true;
                    },
                    (sender, code, error, value) =>
                    {
                        IsScreenPositionsEnabled = true;
                    });
            }
            else
            {
                IsScreenPositionsEnabled = true;
            }
        }

        public bool IsStopped
        {
            get { return _isStopped; }
            set { UpdateProperty(ref _isStopped, value); }
        }

        public bool IsPlaying
        {
            get { return _isPlaying; }
            set { UpdateProperty(ref _isPlaying, value); }
        }

        public bool IsPaused
        {
            get { return _isPaused; }
            set { UpdateProperty(ref _isPaused, value); }
        }

        public string ConnectionStatus
        {
            get { return _connectionStatus; }
            set { UpdateProperty(ref _connectionStatus, value); }
        }

        public Geometry ConnectionStatusIcon
        {
            get { return _connectionStatusIcon; }
            set { UpdateReference(ref _connectionStatusIcon, value); }
        }

        /// <summary>
        /// This returns false whenever the user is not logged in, whatever the stored flag says.
        /// </summary>
        public bool ShowResponseTime
        {
            get { return _showResponseTime && IsLoggedIn; }
            set { UpdateProperty(ref _showResponseTime, value); }
        }

        public string ResponseTime
        {
            get { return _responseTime; }
            set { UpdateProperty(ref _responseTime, value); }
        }

        /// <summary>
        /// Returns the hostname of the sender's endpoint. It is an empty string when there is no
        /// sender or no endpoint, which makes ShowEndpoint false and HideEndpoint true.
        /// </summary>
        public string Endpoint
        {
            get
            {
                return _sender != null && _sender.Endpoint != null
                    ? _sender.Endpoint.Hostname
                    : string.Empty;
            }
        }

        public bool ShowEndpoint
        {
            get { return !string.IsNullOrWhiteSpace(Endpoint); }
        }

        public bool HideEndpoint
        {
            get { return !ShowEndpoint; }
        }

        public SelectButtonViewModel UpVolumeButton
        {
            get { return _upVolumeButton; }
            set { UpdateReference(ref _upVolumeButton, value); }
        }

        public SelectButtonViewModel DownVolumeButton
        {
            get { return _downVolumeButton; }
            set { UpdateReference(ref _downVolumeButton, value); }
        }

        public double VolumeControlMaxLevel
        {
            get { return _volumeControlMaxLevel; }
            set { UpdateProperty(ref _volumeControlMaxLevel, value, OnVolumeControlMaxLevelChanged); }
        }

        /// <summary>
        /// The "0" format rounds to a whole number, so a max level of 99.6 shows as "100".
        /// </summary>
        public string VolumeControlMaxLevelText
        {
            get { return _volumeControlMaxLevel.ToString("0"); }
        }

        public double VolumeControlStep
        {
            get { return _volumeControlStep; }
            set { UpdateProperty(ref _volumeControlStep, value); }
        }

        public double VolumeControlLevel
        {
            get { return _volumeControlLevel; }
            set { UpdateProperty(ref _volumeControlLevel, value, OnVolumeControlLevelChanged); }
        }

        /// <summary>
        /// Formats the same field as VolumeControlLevel, so OnVolumeControlLevelChanged must notify
        /// both names.
        /// </summary>
        public string VolumeControlLevelText
        {
            get { return _volumeControlLevel.ToString("0"); }
        }

        public bool IsVolumeControlSupported
        {
            get { return _isVolumeControlSupported; }
            set { UpdateProperty(ref _isVolumeControlSupported, value, OnIsVolumeControlSupportedChanged); }
        }

        public bool ShowVolumeControl
        {
            get { return _showVolumeControl; }
            set { UpdateProperty(ref _showVolumeControl, value, OnShowVolumeControlChanged); }
        }

        public bool IsVolumeControlShowing
        {
            get { return _isVolumeControlShowing; }
            set { UpdateProperty(ref _isVolumeControlShowing, value); }
        }

        public double VolumePopupHorizontalOffset
        {
            get { return _volumePopupHorizontalOffset; }
            set { UpdateProperty(ref _volumePopupHorizontalOffset, value); }
        }

        /// <summary>
        /// VolumeControlMaxLevelText has no field of its own, so its change has to be raised here
        /// together with the numeric property.
        /// </summary>
        private void OnVolumeControlMaxLevelChanged(double old, double @new)
        {
            NotifyOfPropertyChange("VolumeControlMaxLevel");
            NotifyOfPropertyChange("VolumeControlMaxLevelText");
        }

        /// <summary>
        /// Updates the two bindings and the mute button's label. The label shows the level text
        /// when volume control is supported and "Mute" otherwise. The level is then sent to the
        /// sender through the work queue instead of inline.
        /// </summary>
        private void OnVolumeControlLevelChanged(double old, double @new)
        {
            NotifyOfPropertyChange("VolumeControlLevel");
            NotifyOfPropertyChange("VolumeControlLevelText");
            MuteToggle.UnselectedText = IsVolumeControlSupported ? VolumeControlLevelText : "Mute";
            if (_sender != null)
            {
                // The lambda reads `_volumeControlLevel` when the queued work runs, not when it is
                // queued. A burst of slider changes therefore sends whichever level is current at
                // run time.
                Queue(new System.Action(() => SetSenderVolume(_volumeControlLevel)));
            }
        }

        /// <summary>
        /// Enabling projection means unmuting, so the flag is inverted for SetIsAudioMuted. Both
        /// callbacks are empty, so the outcome is not reflected anywhere in this view model.
        /// Nothing happens when there is no sender.
        /// </summary>
        private void SetAudioProjection(bool enable)
        {
            if (_sender == null)
            {
                return;
            }
            _sender.SetIsAudioMuted(!enable,
                (sender, o, n) =>
                {
                    
                },
                (sender, code, error, value) =>
                {
                    
                });
        }

        /// <summary>
        /// Clamps the level into the range from 0 to VolumeControlMaxLevel before handing it to
        /// `_senderVolumePropertyPacer`. With a max of 100, a level of 120 becomes 100 and a level
        /// of -5 becomes 0.
        /// </summary>
        private void SetSenderVolume(double level)
        {
            if (_sender == null)
            {
                return;
            }
            if (level > VolumeControlMaxLevel)
            {
                level = VolumeControlMaxLevel;
            }
            if (level < 0)
            {
                level = 0;
            }
            _senderVolumePropertyPacer.Update(level);
        }

        /// <summary>
        /// While the control is shown, the window's PreviewKeyDown goes to
        /// OnVolumeControlPreviewKeyDown; the handler is removed when the control is hidden.
        /// Attaching and detaching happen on the UI thread because the window is a UI object.
        /// IsVolumeControlShowing then follows the new value after a 0.65 s delay.
        /// </summary>
        private void OnShowVolumeControlChanged(bool old, bool @new)
        {
            if (@new)
            {
                Execute.OnUIThread(() =>
                {
                    Window window = AppWindow;
                    if (window != null)
                    {
                        window.PreviewKeyDown += OnVolumeControlPreviewKeyDown;
                    }
                });
            }
            else
            {
                Execute.OnUIThread(() =>
                {
                    Window window = AppWindow;
                    if (window != null)
                    {
                        window.PreviewKeyDown -= OnVolumeControlPreviewKeyDown;
                    }
                });
            }

            // Any pending timer is stopped and dropped, so only the latest show or hide request
            // takes effect. Toggling on and off within 0.65 s applies only the final state.
            if (_volumeControlVisibilityTimer != null)
            {
                _volumeControlVisibilityTimer.Stop();
                _volumeControlVisibilityTimer = null;
            }
            if (!@new)
            {
                // Hiding is delayed by 0.65 s at ApplicationIdle priority rather than applied
                // immediately.
                _volumeControlVisibilityTimer = new DispatcherTimer(DispatcherPriority.ApplicationIdle)
                {
                    Interval = TimeSpan.FromSeconds(0.65)
                };
                _volumeControlVisibilityTimer.Tick += (s, a) =>
                {
                    IsVolumeControlShowing = false;
                    // The tick stops the timer and clears the field, so each timer fires only once
                    // and the next change creates a fresh one.
                    _volumeControlVisibilityTimer.Stop();
                    _volumeControlVisibilityTimer = null;
                };
                _volumeControlVisibilityTimer.Start();
            }
            else
            {
                // Showing uses the same 0.65 s one-shot delay as hiding; only the value assigned
                // in the tick differs.
                _volumeControlVisibilityTimer = new DispatcherTimer(DispatcherPriority.ApplicationIdle)
                {
                    Interval = TimeSpan.FromSeconds(0.65)
                };
                _volumeControlVisibilityTimer.Tick += (s, a) =>
                {
                    IsVolumeControlShowing = true;
                    _volumeControlVisibilityTimer.Stop();
                    _volumeControlVisibilityTimer = null;
                };
                _volumeControlVisibilityTimer.Start();
            }
        }

        /// <summary>
        /// When support is lost, ShowVolumeControl is forced to false, which in turn detaches the
        /// key handler and schedules hiding. The mute button then shows "Mute"; when support
        /// returns it shows the current level text instead.
        /// </summary>
        private void OnIsVolumeControlSupportedChanged(bool old, bool @new)
        {
            NotifyOfPropertyChange("IsVolumeControlSupported");
            if (!@new)
            {
                ShowVolumeControl = false;
                MuteToggle.UnselectedText = "Mute";
            }
            else
            {
                MuteToggle.UnselectedText = VolumeControlLevelText;
            }
        }

        public SelectButtonViewModel LoginToggle
        {
            get { return _loginToggle; }
            set { UpdateReference(ref _loginToggle, value); }
        }

        public SelectButtonViewModel LogoutToggle
        {
            get { return _logoutToggle; }
            set { UpdateReference(ref _logoutToggle, value); }
        }

        public SelectButtonViewModel StopToggle
        {
            get { return _stopToggle; }
            set { UpdateReference(ref _stopToggle, value); }
        }

        public SelectButtonViewModel PlayPauseToggle
        {
            get { return _playPauseToggle; }
            set { UpdateReference(ref _playPauseToggle, value); }
        }

        public SelectButtonViewModel ClearToggle
        {
            get { return _clearToggle; }
            set { UpdateReference(ref _clearToggle, value); }
        }

        public SelectButtonViewModel MuteToggle
        {
            get { return _muteToggle; }
            set { UpdateReference(ref _muteToggle, value); }
        }

        public SelectButtonViewModel ExpandButton
        {
            get { return _expandButton; }
            set { UpdateReference(ref _expandButton, value); }
        }

        public string ExpandText
        {
            get { return _expandText; }
            set { UpdateProperty(ref _expandText, value); }
        }

        public bool ShowExpandedControls
        {
            get { return _showExpandedControls; }
            set { UpdateProperty(ref _showExpandedControls, value); }
        }

        public string Username
        {
            get { return _username; }
            set { UpdateProperty(ref _username, value, OnUsernameChanged); }
        }

        /// <summary>
        /// The log records hashes of the old and new usernames rather than the names themselves.
        /// The new name is pushed to the sender only when one exists, and both callbacks ignore the
        /// result.
        /// </summary>
        private void OnUsernameChanged(string old, string @new)
        {
            Log.Info("view", "username.changed  {0}  ==>  {1}", old.Hash(), @new.Hash());
            NotifyOfPropertyChange("Username");
            if (_sender != null)
            {
                _sender.SetUsername(@new,
                    (sender, o, n) =>
                    {
                        
                    },
                    (sender, code, error, value) =>
                    {
                        
                    });
            }
        }

        public string Hostname
        {
            get { return _hostname; }
            set { UpdateProperty(ref _hostname, value); }
        } 
        
        public string Address
        {
            get { return _address; }
            set { UpdateProperty(ref _address, value, OnAddressChanged); }
        }

        /// <summary>
        /// Whitespace-only text counts as no address, so ShowAddress is false and HideAddress is
        /// true.
        /// </summary>
        public bool ShowAddress
        {
            get { return !string.IsNullOrWhiteSpace(Address); }
        }

        public bool HideAddress
        {
            get { return !ShowAddress; }
        }

        /// <summary>
        /// ShowAddress and HideAddress are computed from Address, so they have to be notified
        /// alongside it.
        /// </summary>
        private void OnAddressChanged(string old, string @new)
        {
            NotifyOfPropertyChange("Address");
            NotifyOfPropertyChange("ShowAddress");
            NotifyOfPropertyChange("HideAddress");
        }

        /// <summary>
        /// Returns Address when it is non-empty. Otherwise it falls back to the first stored
        /// endpoint, preferring that endpoint's Address and then its Hostname. For example, an
        /// empty Address plus a stored endpoint with a blank address and hostname "box" yields
        /// "box". With no stored endpoints the original null or empty value is returned. A
        /// whitespace-only Address passes the IsNullOrEmpty check and is returned as it is.
        /// </summary>
        private string ConnectInput
        {
            get
            {
                string address = Address;
                if (string.IsNullOrEmpty(address)) // this code just helps guess what the user wants when they don't actually have an address
                {
                    var endpoint = IoC.Get<ZalbeRaIndex>().Storage.Endpoints().FirstOrDefault();
                    if (endpoint != null)
                    {
                        if (!string.IsNullOrWhiteSpace(endpoint.Address))
                        {
                            address = endpoint.Address;
                        }
                        else if (!string.IsNullOrWhiteSpace(endpoint.Hostname))
                        {
                            address = endpoint.Hostname;
                        }
                    }
                }
                return address;
            }
        } 

        public string Code
        {
            get { return _code; }
            set { UpdateProperty(ref _code, value, OnCodeChanged); }
        } 
        
        public bool ShowCode
        {
            get { return !string.IsNullOrWhiteSpace(Code); }
        }

        public bool HideCode
        {
            get { return !ShowCode; }
        }

        /// <summary>
        /// This depends on IsLoggedIn as well as on Code, so a change in login state also affects
        /// it.
        /// </summary>
        public bool ShowCodeTooltip
        {
            get { return IsLoggedIn && ShowCode; }
        }

        private bool HasSenderStarted { get; set; }

        /// <summary>
        /// ShowCode, HideCode and ShowCodeTooltip are all derived from Code and have no setters, so
        /// each one is raised here.
        /// </summary>
        private void OnCodeChanged(string old, string @new)
        {
            NotifyOfPropertyChange("Code");
            NotifyOfPropertyChange("ShowCode");
            NotifyOfPropertyChange("HideCode");
            NotifyOfPropertyChange("ShowCodeTooltip");
        } 

        private Dispatcher Dispatcher { get; set; }

        private Rectangle Bounds { get; set; }

        private bool LaunchedCheckForUpdateDialog { get; set; }

        /// <summary>
        /// Makes the progress bar's visibility mirror IsConnectionInProgress.
        /// </summary>
        private void UpdateShowProgress()
        {
            ShowProgress = IsConnectionInProgress;
        }

        /// <summary>
        /// Reads as false, and ignores writes, while there is no progress bar.
        /// </summary>
        private bool ShowProgress
        {            
            get { return ProgressBar != null && ProgressBar.Show; }
            set { if (ProgressBar != null) ProgressBar.Show = value; }
        }

        public ProgressBarViewModel ProgressBar
        {
            get { return _progressBar; }
        }

        #endregion

        #region Queue/Delay

        /// <summary>
        /// Once IsClosing is true, work is silently dropped. The delegate and its parameters are
        /// handed to `_work` together, and the parameters are matched to the delegate's signature,
        /// such as the single long used for Action&lt;long&gt;.
        /// </summary>
        private void Queue(Delegate onExecute, params object[] parameters)
        {
            if (!IsClosing)
            {
                _work.Queue(onExecute, parameters);
            }
        }

        #endregion

        #region System Events

        /// <summary>
        /// SystemEvents and NetworkChange raise static events, so these subscriptions keep this
        /// instance reachable. The handlers also keep firing until UnregisterSystemEvents removes
        /// them.
        /// </summary>
        private void RegisterSystemEvents()
        {
            SystemEvents.DisplaySettingsChanged += OnSystemDisplaySettingsChanged;
            SystemEvents.DisplaySettingsChanging += OnSystemDisplaySettingsChanging;
            SystemEvents.PowerModeChanged += OnSystemPowerModeChanged;
            SystemEvents.SessionEnding += OnSystemSessionEnding;
            SystemEvents.SessionSwitch += OnSystemSessionSwitch;
            SystemEvents.UserPreferenceChanged += OnSystemUserPreferenceChanged;
            SystemEvents.UserPreferenceChanging += OnSystemUserPreferenceChanging;
            NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
            NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
        }

        private void UnregisterSystemEvents()
        {
            NetworkChange.NetworkAddressChanged -= OnNetworkAddressChanged;
            NetworkChange.NetworkAvailabilityChanged -= OnNetworkAvailabilityChanged;
            SystemEvents.DisplaySettingsChanged -= OnSystemDisplaySettingsChanged;
            SystemEvents.DisplaySettingsChanging -= OnSystemDisplaySettingsChanging;
            SystemEvents.PowerModeChanged -= OnSystemPowerModeChanged;
            SystemEvents.SessionEnding -= OnSystemSessionEnding;
            SystemEvents.SessionSwitch -= OnSystemSessionSwitch;
            SystemEvents.UserPreferenceChanged -= OnSystemUserPreferenceChanged;
            SystemEvents.UserPreferenceChanging -= OnSystemUserPreferenceChanging;
        }

        /// <summary>
        /// Address and availability changes both go through the same debounced request, so a burst
        /// of mixed events still logs network information once.
        /// </summary>
        private void OnNetworkAddressChanged(object sender, EventArgs args)
        {
            Log.Info("system", "network.event.address-changed");
            RequestNetworkInformation();
        }

        private void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs args)
        {
            // `args` is checked for null here so the log line cannot throw; it then reports
            // availability as false.
            Log.Info("system", "network.event.availability-changed  available= {0}", args != null && args.IsAvailable);
            RequestNetworkInformation();
        }

        /// <summary>
        /// NetworkChange events can arrive on other threads, so the method re-posts itself to
        /// Dispatcher and does its work only on that thread. The timer is created once, and every
        /// call stops and restarts it. A burst of events therefore produces a single
        /// PrintNetworkInformation run 2.85 s after the last event.
        /// </summary>
        private void RequestNetworkInformation()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new System.Action(RequestNetworkInformation));
                return;
            }
            if (_refreshNetworkInfo == null)
            {
                // This DispatcherTimer constructor starts the timer immediately. The Stop and
                // Start below then simply restart the countdown.
                _refreshNetworkInfo = new DispatcherTimer(
                    TimeSpan.FromSeconds(2.85),
                    DispatcherPriority.ApplicationIdle,
                    (s, a) =>
                    {
                        // The timer stops itself and clears the field, so the next network event
                        // builds a new timer.
                        _refreshNetworkInfo.Stop();
                        _refreshNetworkInfo = null;
                        // The IsClosing check here skips queuing during shutdown, in addition to
                        // the same check inside Queue.
                        if (!IsClosing)
                        {
                            Queue(new System.Action(SystemInfo.PrintNetworkInformation));
                        }
                    },
                    Dispatcher);
            }
            _refreshNetworkInfo.Stop();
            _refreshNetworkInfo.Start();
        }

        private void OnSystemUserPreferenceChanging(object sender, UserPreferenceChangingEventArgs args)
        {
            Log.Debug("system", "system.event.user-preference.changing  category= {0}", args.Category);
        }

        /// <summary>
        /// A user-preference change is handled like a display change: it posts both the
        /// display-settings handling and a view refresh at Background priority.
        /// </summary>
        private void OnSystemUserPreferenceChanged(object sender, UserPreferenceChangedEventArgs args)
        {
            Log.Info("system", "system.event.user-preference.changed  category= {0}", args.Category);
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(RequestHandleSystemDisplaySettingsChangeEvent));
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(RequestRefreshView));
        }

        /// <summary>
        /// On a lock while playing, the sender is paused or stopped according to UserLockedOption;
        /// any other option leaves playback running. On logoff while logged in, the sender is
        /// disconnected. Every other reason is only logged. The long value from
        /// `_transportsGuard.Execute()` is taken when the event arrives and is passed to the queued
        /// action.
        /// </summary>
        private void OnSystemSessionSwitch(object sender, SessionSwitchEventArgs args)
        {
            Log.Info("system", "system.event.session-switch  reason= {0}", args.Reason);
            var settings = IoC.Get<ViewModels.SettingsViewModel>();
            switch (args.Reason)
            {
                case SessionSwitchReason.SessionLock:
                    if (IsPlaying)
                    {
                        switch (settings.UserLockedOption)
                        {
                            case Settings.UserLockedOptions.Pause:
                                Queue(new Action<long>(PauseSender), _transportsGuard.Execute());
                                break;
                            case Settings.UserLockedOptions.Stop:
                                Queue(new Action<long>(StopSender), _transportsGuard.Execute());
                                break;
                        }
                    }
                    break;
                case SessionSwitchReason.SessionLogoff:
                    if (IsLoggedIn)
                    {
                        Queue(new Action<long>(DisconnectFromSender), _transportsGuard.Execute());
                    }
                    break;
            }
        }

        /// <summary>
        /// When the session is ending and the user is logged in, a disconnect is queued with a
        /// fresh value from `_transportsGuard.Execute()`.
        /// </summary>
        private void OnSystemSessionEnding(object sender, SessionEndingEventArgs args)
        {
            Log.Info("system", "system.event.session-ending  reason= {0}", args.Reason);
            if (IsLoggedIn)
            {
                Queue(new Action<long>(DisconnectFromSender), _transportsGuard.Execute());
            }
        }

        /// <summary>
        /// Both Suspend and Resume queue a disconnect while logged in. Any other mode, such as
        /// StatusChange, is only logged.
        /// </summary>
        private void OnSystemPowerModeChanged(object sender, PowerModeChangedEventArgs args)
        {
            Log.Info("system", "system.event.power-mode.changed  mode= {0}", args.Mode);
            if (IsLoggedIn)
            {
                if (args.Mode == PowerModes.Suspend || args.Mode == PowerModes.Resume)
                {
                    Queue(new Action<long>(DisconnectFromSender), _transportsGuard.Execute());
                }
            }
        }

        /// <summary>
        /// Both requests are posted at Background priority rather than run here. Display-settings
        /// handling is queued first, so it runs before the view refresh.
        /// </summary>
        private void OnSystemDisplaySettingsChanged(object sender, EventArgs args)
        {
            Log.Info("system", "system.event.display-settings.changed");
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(RequestHandleSystemDisplaySettingsChangeEvent));
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(RequestRefreshView));
        }

        private void OnSystemDisplaySettingsChanging(object sender, EventArgs args)
        {
            Log.Debug("system", "system.event.display-settings.changing");
        }
        #endregion
    }
}
