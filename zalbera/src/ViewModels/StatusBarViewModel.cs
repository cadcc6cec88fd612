/*
 * Holds the status bar's bindable state: connection status text and icon, a smoothed response time
 * with a signal-strength icon, login, address and user-count details, error and update banners,
 * and an elapsed session clock. The owner calls Initialize with the UI dispatcher before anything
 * else. That call schedules the clock timer's creation on the dispatcher and builds the pacer that
 * forwards video-quality changes. Quality changes run on a background work queue and reach Sender
 * only when it is set. UpdateConnectionStatus and UpdateResponseTime are called with a
 * ZalbeRaService and both write ConnectionStatusIcon, so whichever call runs last decides the icon
 * shown.
 */
namespace zalbera.ViewModels
{
    using Crestron.Zalbera.Common.Impl.Logger;
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Media;
    using zalbera.Properties;
    using zalbera.services.properties;
    using zalbera.utilities;
    using zalbera.utilities.controls;
    using zalbera.utilities.metrics;
    using Crestron.Zalbera.Service;
    using CSharp.Toolkit.Tasks;
    using Caliburn.Micro.Toolkit.ComponentModel;
    using System.Windows.Threading;

    [Export]
    public class StatusBarViewModel : ScreenEx
    {
        /// <summary>
        /// Background queue for work that must not run on the UI thread; at present only the paced
        /// video-quality calls to Sender go through it, via Queue.
        /// </summary>
        private readonly BackgroundTaskQueue _work = new BackgroundTaskQueue("task.statusbar.work");

        /// <summary>
        /// Starts as the disconnected text, so the bar reads disconnected until the first
        /// UpdateConnectionStatus call.
        /// </summary>
        private string _connectionStatus = Resources.connection_status_disconnected;
        private Geometry _connectionStatusIcon;
        private bool _showResponseTime;
        private string _responseTime;
        private bool _showUpdate;
        private ConnectionQualityBehavior.QualityType _quality;
        private bool _showError;
        private string _errorMessage;
        private string _updateMessage;
        private bool _showClock;
        private string _username;
        private string _address;
        private string _code;
        private VideoSourceViewModel _selectedVideoSource;
        private string _remoteView;
        private bool _isLoggedIn;
        private int _userCount;
        private string _userCountMessage;
        private string _clockHour = "00";
        private string _clockMinute = "00";
        private string _clockSecond = "00";
        /// <summary>
        /// Measures elapsed session time for the clock strings. It also gates the icon choice in
        /// UpdateResponseTime, which shows the full connected icon during the first 0.65 s of
        /// measured time.
        /// </summary>
        private readonly Stopwatch _clock = new Stopwatch();
        private string _statusClock = "00:00:00";

        /// <summary>
        /// Must run before StartClock or any quality change. The pacer captures Dispatcher, and the
        /// clock timer is only created once the queued InitializeClock runs.
        /// </summary>
        public void Initialize(Dispatcher dispatcher)
        {
            Dispatcher = dispatcher;
            // BeginInvoke only queues InitializeClock, so UpdateClock stays null until the
            // dispatcher processes it. The null-conditional calls in StartClock and StopClock
            // tolerate that gap, although the stopwatch itself still starts or stops.
            Dispatcher.BeginInvoke(new Action(InitializeClock));

            // Runs after Dispatcher is assigned because the pacer is constructed with it.
            InitializeQualityPropertyPacer();
        }

        public Dispatcher Dispatcher { get; set; }

        public ZalbeRaService Sender { get; set; }

        /// <summary>
        /// Every background job passes through here. While IsClosing is true the job is dropped
        /// rather than queued, and the parameters are handed to the queue together with the
        /// delegate.
        /// </summary>
        private void Queue(Delegate onExecute, params object[] parameters)
        {
            if (IsClosing)
            {
                return;
            }

            _work.Queue(onExecute, parameters);
        }

        private void InitializeQualityPropertyPacer()
        {
            // The pacer receives raw slider levels and invokes this callback at a 500 ms pacing
            // interval. Each level it emits is queued as background work instead of being sent
            // from the dispatcher thread.
            SenderQualityPropertyPacer = new PropertyPacing<double>(Dispatcher, level =>
            {
                Queue(new Action<double>(l =>
                {
                    // The level is rounded to an int with Math.Round's default midpoint rule, so
                    // 72.6 becomes 73 and 2.5 becomes 2. Sender is read when the job runs, not
                    // when it is queued, so no call is made if Sender is unset at that point.
                    Sender?.SetVideoQuality((int) Math.Round(l), (_, o, n) => { }, (_, c, m, v) => { });
                }), level);
            }, System.TimeSpan.FromMilliseconds(500));
        }

        public string ConnectionStatus { get => _connectionStatus; set => UpdateProperty(ref _connectionStatus, value); }

        public Geometry ConnectionStatusIcon
        {
            get => _connectionStatusIcon;
            set => UpdateReference(ref _connectionStatusIcon, value);
        }

        public bool ShowResponseTime
        {
            // Returns false whenever the user is not logged in, whatever flag was stored through
            // the setter.
            get => _showResponseTime && IsLoggedIn;
            set => UpdateProperty(ref _showResponseTime, value);
        }

        public bool IsLoggedIn { get => _isLoggedIn; set => UpdateProperty(ref _isLoggedIn, value, OnIsLoggedInChanged); }

        /// <summary>
        /// Only the switch to logged-in raises change notifications for ShowCodeTooltip and
        /// Endpoint, since both read login or sender state.
        /// </summary>
        private void OnIsLoggedInChanged(bool old, bool @new)
        {
            if(@new)
            {
                NotifyOfPropertyChange("ShowCodeTooltip");
                NotifyOfPropertyChange("Endpoint");
            }
        }

        public string ResponseTime { get => _responseTime; set => UpdateProperty(ref _responseTime, value); }

        public bool ShowUpdate
        {
            get => _showUpdate;
            set => UpdateProperty(ref _showUpdate, value);
        }

        /// <summary>
        /// The branches are tested in order and the first match wins. A connection in progress
        /// overrides every sender state, and a projection lock outranks playing, so a sender that
        /// is both locked and playing shows the locked text. Moderator mode only changes the
        /// wording of the paused and stopped states. Every state except disconnected and connecting
        /// uses the connected icon.
        /// </summary>
        internal void UpdateConnectionStatus(ZalbeRaService sender, bool isConnectionInProgress, bool isModeratorMode)
        {
            if (isConnectionInProgress)
            {
                // While a connection is in progress, a sender that is already playing is shown as
                // playing with the connected icon; otherwise it shows the connecting text and
                // icon.
                ConnectionStatus = sender.IsPlaying ? Resources.connection_status_playing : Resources.connection_status_connecting;
                ConnectionStatusIcon = sender.IsPlaying ? AppResources.GetAppResource("IconStatusConnected", Geometry.Empty) : AppResources.GetAppResource("IconStatusConnecting", Geometry.Empty);
            }
            else if (sender.IsDisconnected)
            {
                ConnectionStatus = Resources.connection_status_disconnected;
                ConnectionStatusIcon = AppResources.GetAppResource("IconStatusDisconnected", Geometry.Empty);
            }
            else if (sender.IsProjectionLocked)
            {
                ConnectionStatus = Resources.connection_status_projection_locked;
                ConnectionStatusIcon = AppResources.GetAppResource("IconStatusConnected", Geometry.Empty);
            }
            else if (sender.IsPlaying)
            {
                ConnectionStatus = Resources.connection_status_playing;
                ConnectionStatusIcon = AppResources.GetAppResource("IconStatusConnected", Geometry.Empty);
            }
            else if (sender.IsPaused)
            {
                ConnectionStatus = isModeratorMode ? Resources.connection_status_paused_in_moderator_mode : Resources.connection_status_paused;
                ConnectionStatusIcon = AppResources.GetAppResource("IconStatusConnected", Geometry.Empty);
            }
            else if(sender.IsStopped)
            {
                ConnectionStatus = isModeratorMode ? Resources.connection_status_stopped_in_moderator_mode : Resources.connection_status_stopped;
                ConnectionStatusIcon = AppResources.GetAppResource("IconStatusConnected", Geometry.Empty);
            }
            else
            {
                ConnectionStatus = Resources.connection_status_stopped;
                ConnectionStatusIcon = AppResources.GetAppResource("IconStatusConnected", Geometry.Empty);
            }
        }

        /// <summary>
        /// Each sample passed to Add returns a smoothed value. The display uses that value, so one
        /// slow reply does not move the shown time or icon in a single step.
        /// </summary>
        public ExponentialSmoothingTimeSpanAverage AverageResponseTime { get; } =
            new ExponentialSmoothingTimeSpanAverage(56);

        /// <summary>
        /// Smooths the new round-trip sample, formats it into ResponseTime, and picks a bar icon
        /// from the smoothed value rather than the raw sample.
        /// </summary>
        public void UpdateResponseTime(ZalbeRaService sender, ulong sequence, System.TimeSpan time)
        {
            var displayTime = AverageResponseTime.Add(time);

            // Values below 1.15 s are shown as whole milliseconds and larger ones as seconds with
            // one decimal. For example 0.8 s gives "800 msec", 1.5 s gives "1.5 sec", and 1234.5 s
            // gives "1,234.5 sec", with separators following the current culture.
            ResponseTime = displayTime < System.TimeSpan.FromSeconds(1.15)
                ? $"{displayTime.TotalMilliseconds:0} msec"
                : $"{displayTime.TotalSeconds:#,0.0} sec";

            // Tiers are tested in ascending order. Under 65 ms gives the full icon, under 129 ms
            // three bars, under 193 ms two bars, and anything else one bar; for example a smoothed
            // 150 ms shows two bars. While the stopwatch has measured less than 0.65 s, the full
            // icon is shown regardless of latency.
            if (
                _clock.Elapsed < System.TimeSpan.FromSeconds(0.65) ||
                displayTime < System.TimeSpan.FromMilliseconds(65)
            )
            {
                ConnectionStatusIcon = AppResources.GetAppResource("IconStatusConnected", Geometry.Empty);
            }
            else if (displayTime < System.TimeSpan.FromMilliseconds(129))
            {
                ConnectionStatusIcon = AppResources.GetAppResource("IconStatusConnectedIssues3Bars", Geometry.Empty);
            }
            else if (displayTime < System.TimeSpan.FromMilliseconds(193))
            {
                ConnectionStatusIcon = AppResources.GetAppResource("IconStatusConnectedIssues2Bars", Geometry.Empty);
            }
            else
            {
                ConnectionStatusIcon = AppResources.GetAppResource("IconStatusConnectedIssues1Bar", Geometry.Empty);
            }
        }

        public ConnectionQualityBehavior.QualityType Quality
        {
            get => _quality;
            set => UpdateProperty(ref _quality, value);
        }


        public PropertyPacing<double> SenderQualityPropertyPacer { get; private set; }

        public ScreenPositionViewModel SelectedScreenPosition { get; set; }

        public bool ShowCodeTooltip
        {
            get
            {
                // True only when logged in and Address holds non-whitespace text; both setters
                // raise its change notification.
                return IsLoggedIn && !string.IsNullOrWhiteSpace(Address);
            }
        }

        public string Username { get => _username; set => UpdateProperty(ref _username, value); }

        /// <summary>
        /// Yields an empty string when Sender or its Endpoint is null, otherwise the endpoint
        /// hostname.
        /// </summary>
        public string Endpoint => Sender?.Endpoint == null ? string.Empty : Sender.Endpoint.Hostname;

        public string Address { get => _address; set => UpdateProperty(ref _address, value, OnAddressChanged); }

        /// <summary>
        /// A blank or whitespace-only address raises no notifications, so ShowCodeTooltip and
        /// Endpoint are refreshed only when a usable address arrives.
        /// </summary>
        private void OnAddressChanged(string old, string @new)
        {
            if (!string.IsNullOrWhiteSpace(@new))
            {
                NotifyOfPropertyChange("ShowCodeTooltip");
                NotifyOfPropertyChange("Endpoint");
            }
        }

        public string Code { get => _code; set => UpdateProperty(ref _code, value); }

        public VideoSourceViewModel SelectedVideoSource
        {
            get => _selectedVideoSource;
            set => UpdateReference(ref _selectedVideoSource, value);
        }

        public string RemoteView { get => _remoteView; set => UpdateProperty(ref _remoteView, value); }

        public bool ShowError
        {
            get => _showError;
            set => UpdateProperty(ref _showError, value);
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set => UpdateProperty(ref _errorMessage, value, OnErrorMessageChanged);
        }

        private void OnErrorMessageChanged(string old, string @new)
        {
            NotifyOfPropertyChange(() => ErrorMessage);
            // The error banner follows the message, so a null, empty or whitespace-only message
            // hides it.
            ShowError = !string.IsNullOrWhiteSpace(@new);
        }

        public string UpdateMessage
        {
            get => _updateMessage;
            set => UpdateProperty(ref _updateMessage, value, OnUpdateMessageChanged);
        }

        private void OnUpdateMessageChanged(string old, string @new)
        {
            NotifyOfPropertyChange(() => UpdateMessage);
            // The update banner follows the message in the same way, so setting a blank message
            // hides it.
            ShowUpdate = !string.IsNullOrWhiteSpace(@new);
        }



        /// <summary>
        /// Read-only localized captions for the view. The three "none" captions all read the same
        /// resource.
        /// </summary>
        public string VideoSourceLabel => Resources.video_source;
        public string ScreenPositionLabel => Resources.screen_position;

        public string UserLabel => Resources.user;

        public string ReceiverLabel => Resources.receiver;
        public string ReceiverNoneLabel => Resources.none;

        public string AddressLabel => Resources.address;
        public string AddressNoneLabel => Resources.none;

        public string CodeLabel => Resources.code;
        public string CodeNoneLabel => Resources.none;

        public string RemoteViewLabel => Resources.remote_view;

        public string ErrorMessageLabel => Resources.error;
        public string UpdateLabel => Resources.update;

        /// <summary>
        /// Redraws the clock strings on each tick; it is null until InitializeClock runs and again
        /// after CleanupClock.
        /// </summary>
        public DispatcherTimer UpdateClock { get; private set; }

        public string ClockHour
        {
            get => _clockHour;
            set => UpdateProperty(ref _clockHour, value);
        }

        public string ClockMinute
        {
            get => _clockMinute;
            set => UpdateProperty(ref _clockMinute, value);
        }

        public string ClockSecond
        {
            get => _clockSecond;
            set => UpdateProperty(ref _clockSecond, value);
        }

        public string StatusClock
        {
            get => _statusClock;
            set => UpdateProperty(ref _statusClock, value);
        }

        public bool ShowClock
        {
            get => _showClock;
            set => UpdateProperty(ref _showClock, value);
        }

        private void InitializeClock()
        {
            // This DispatcherTimer constructor enables the timer at once, so the timer is stopped
            // straight away to keep it idle until StartClock. Ticks run at ApplicationIdle
            // priority on the given dispatcher every 500 ms.
            UpdateClock = new DispatcherTimer(System.TimeSpan.FromMilliseconds(500), DispatcherPriority.ApplicationIdle, (s, e) => OnUpdateClock(), Dispatcher);
            UpdateClock?.Stop();
            _clock.Stop();
            // Renders the stopwatch's current value once so the strings are correct before any
            // tick.
            OnUpdateClock();
        }

        private void OnUpdateClock()
        {
            var elapsed = _clock.Elapsed;
            ClockSecond = elapsed.Seconds.ToString("00");
            ClockMinute = elapsed.Minutes.ToString("00");
            // Hours come from TotalHours, so they do not wrap at a day: 25 h 3 min 7 s shows as
            // "25:03:07", and a hundred hours or more gives three digits.
            ClockHour = ((int)System.Math.Floor(elapsed.TotalHours)).ToString("00");
            StatusClock = ClockHour + ":" + ClockMinute + ":" + ClockSecond;
        }

        /// <summary>
        /// Resumes measuring from the current elapsed value, so a stop followed by a start
        /// continues the count rather than restarting it.
        /// </summary>
        public void StartClock()
        {
            _clock.Start();
            UpdateClock?.Start();
        }

        public void StopClock()
        {
            _clock.Stop();
            UpdateClock?.Stop();
        }

        /// <summary>
        /// Stopwatch.Reset also stops measuring, so StartClock is needed afterwards. The shown
        /// strings keep their old value until the next tick or OnUpdateClock call.
        /// </summary>
        public void ResetClock()
        {
            _clock.Reset();
        }

        /// <summary>
        /// Drops the timer after stopping it. Later StartClock calls then restart only the
        /// stopwatch, with no ticks to refresh the display.
        /// </summary>
        public void CleanupClock()
        {
            Log.Info("view", "CleanupClock");
            try
            {
                UpdateClock?.Stop();
                UpdateClock = null;
            }
            catch { }
        }

        /// <summary>
        /// Sets the stored count and derives the message: 1 gives "1 " plus the singular text, 3
        /// gives "3 " plus the plural text, and 0 or a negative value clears the message to null.
        /// </summary>
        public int UserCount
        {
            get => _userCount;
            set
            {
                _userCount = value;

                if (_userCount == 1)
                {
                    UserCountMessage = $"{_userCount} {Resources.AM22_Single_User_Count_Message}";
                }
                else if (_userCount > 1)
                {
                    UserCountMessage = $"{_userCount} {Resources.AM22_Plural_User_Count_Message}";
                }
                else
                {
                    UserCountMessage = null;
                }
            }
        }

        public string UserCountMessage
        {
            get => _userCountMessage;
            set => UpdateProperty(ref _userCountMessage, value, OnUserCountMessageChanged);
        }

        private void OnUserCountMessageChanged(string arg1, string arg2)
        {
            NotifyOfPropertyChange("UserCountMessage");
        }

        public bool IsClosing { get => false; }
    }
}
