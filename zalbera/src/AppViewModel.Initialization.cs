/*
 * Connects the main view model to settings, start-up work and window placement. Each settings
 * change is routed to the sender, the discovery service, logging or the outline-border window.
 * OnInitialize runs first: it subscribes to settings, applies their current values and builds the
 * toolbar button view models. OnViewLoaded then captures the view's dispatcher and posts the
 * remaining start-up steps in order. The launch input and later IPC messages both pass any show
 * value to ResetAppWindowPosition, which maps it to one of the static window placement helpers.
 * _sender, the three property pacers and Dispatcher are shared state that the later steps depend
 * on.
 */
using CSharp.Toolkit.Extensions;
using CSharp.Toolkit.Hardware;
using CSharp.Toolkit.Logging;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using zalbera.app;
using zalbera.dialogs;
using zalbera.Models;
using zalbera.Properties;
using zalbera.services;
using zalbera.services.definitions;
using zalbera.utilities;
using zalbera.utilities.controls.buttons;
using zalbera.ViewModels;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Management;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Caliburn.Micro;
using Caliburn.Micro.Toolkit.ComponentModel;
using Action = System.Action;
using Cursor = System.Windows.Input.Cursor;
using Cursors = System.Windows.Input.Cursors;
using Window = System.Windows.Window;
using WindowState = System.Windows.WindowState;
using Rectangle = System.Drawing.Rectangle;
using Path = System.Windows.Shapes.Path;
using Wpf.Toolkit.Extensions;
using AppResources = zalbera.utilities.AppResources;
using CrashMonitor = zalbera.utilities.CrashMonitor;

namespace zalbera
{
    public partial class AppViewModel : ScreenEx, IMMNotificationClient
    {
        #region Settings Changes
        /// <summary>
        /// Matches one changed property name from the settings view model to its action; names not
        /// listed are ignored. Null-conditional calls on _sender and the pacers turn a change that
        /// arrives before they exist into a no-op.
        /// </summary>
        private void OnSettingsChanged(SettingsViewModel settings, string property)
        {
            switch (property)
            {
                case "Mode":
                    Mode = settings.Mode;
                    break;

                case "AutoUpdate":
                    // Auto-update acts only when the check-for-update dialog has not been
                    // launched, and only when the updater already reports an available update, so
                    // turning the setting on does not start a new check.
                    if (settings.AutoUpdate && !LaunchedCheckForUpdateDialog)
                    {
                        var updater = IoC.Get<UpdaterViewModel>();
                        if (updater.IsUpdateAvailable)
                        {
                            updater.Update();
                        }
                    }
                    break;

                case "Fps":
                    // The value goes through the pacer rather than straight to the sender; the
                    // pacer is created in InitializePropertyPacers with a 500 ms timeout and is
                    // null until the view loads.
                    _senderFpsPropertyPacer?.Update(settings.Fps);
                    break;

                case "Quality":
                    _senderQualityPropertyPacer?.Update(settings.Quality);
                    break;

                case "PreferredCodec":
                    // Both callbacks are empty, so whether the sender accepts the codec change is
                    // not observed here.
                    _sender?.SetVideoCodec(settings.PreferredCodec, (s, o, n) => { }, (s, c, m, v) => { });
                    break;

                case "IsRealtime":
                    // IsRealtime true maps to LowLatency and false to HighQuality; as with the
                    // codec, the outcome callbacks are ignored.
                    _sender?.SetLatency(settings.IsRealtime ? Latency.LowLatency : Latency.HighQuality, (s, o, n) => { }, (s, c, m, v) => { });
                    break;

                case "RoomListPath":
                    // While the settings screen is active, editing the path does not restart
                    // discovery.
                    if (settings.IsActive) return;
                    // The path is passed as an argument to the posted delegate, so the value read
                    // at the time of the change is the one used.
                    Dispatcher.BeginInvoke((Action<string>)(r => _discoverService?.Start(r, DiscoverViewModel.Option.Search)),
                        settings.RoomListPath);
                    break;

                case "ShowResponseTime":
                    ShowResponseTime = settings.ShowResponseTime;
                    break;

                case "Logging":
                    SetLoggingLevel(settings.Logging);
                    break;

                case "MaxMonitorsSupported":
                    OnMaxMonitorsChanged();
                    break;

                case "ExtendedDisplayPosition":
                    OnExtendedDisplayPositionChanged();
                    break;

                // Any of the three encryption flags re-sends all three together, because
                // SetEncryptSetting takes them as one call.
                case "EncryptProbeRequest":
                case "EncryptMessageChannel":
                case "ValidateTrustedCertificate":
                    SetEncryption(settings);
                    break;
                case "ShowOutlineBorder":
                    // The persistent border window is shown or closed to match the new flag value.
                    if (settings.ShowOutlineBorder)
                    {
                        ShowPersistentBorderWindow();
                    }
                    else
                    {
                        ClosePersistentBorderWindow();
                    }

                    break;
            }
        }

        /// <summary>
        /// Pushes the three encryption flags to the sender when it exists. Exceptions from the
        /// sender are logged and swallowed, so a settings change never throws out of the
        /// PropertyChanged handler.
        /// </summary>
        private void SetEncryption(SettingsViewModel settings)
        {
            Log.Info("sender", $"SetEncryption: Encrypt Probe Request: {settings.EncryptProbeRequest}, Encrypt Message Channel: " +
                $"{settings.EncryptMessageChannel}, Validate Trusted Certificate: {settings.ValidateTrustedCertificate} ");
            try
            {
                if (_sender != null)
                {
                    _sender.SetEncryptSetting(settings.EncryptProbeRequest, settings.EncryptMessageChannel, settings.ValidateTrustedCertificate);
                }
            }
            catch (Exception e)
            {
                Log.Error("sender", "SetEncryption, EXCEPTION  {0}", e);
            }
        }

        /// <summary>
        /// Turns one chosen level into enable and disable masks: each level enables itself and
        /// every more severe type, and disables the noisier ones. Example: Debug enables Debug,
        /// Info, Warn, Error and Critical, and disables Verbose and Developer.
        /// </summary>
        private void SetLoggingLevel(Log.MessageType level)
        {
            switch (level)
            {
                case Log.MessageType.Off:
                    // Off resets the log as a whole instead of disabling types one by one.
                    Log.Reset();
                    break;

                case Log.MessageType.Verbose:
                    // Verbose enables every type and disables none.
                    Log.Enable(Log.MessageType.Verbose | Log.MessageType.Developer | Log.MessageType.Info |
                               Log.MessageType.Warn | Log.MessageType.Debug | Log.MessageType.Error |
                               Log.MessageType.Critical);
                    break;

                case Log.MessageType.Developer:
                    Log.Enable(Log.MessageType.Developer | Log.MessageType.Info | Log.MessageType.Warn |
                               Log.MessageType.Debug | Log.MessageType.Error | Log.MessageType.Critical);
                    Log.Disable(Log.MessageType.Verbose);
                    break;

                case Log.MessageType.Debug:
                    Log.Enable(Log.MessageType.Debug | Log.MessageType.Info | Log.MessageType.Warn | Log.MessageType.Error |
                               Log.MessageType.Critical);
                    Log.Disable(Log.MessageType.Verbose | Log.MessageType.Developer);
                    break;

                case Log.MessageType.Info:
                // Warn is handled exactly like Info, so Info messages stay enabled when Warn is
                // chosen.
                case Log.MessageType.Warn:
                    Log.Enable(Log.MessageType.Info | Log.MessageType.Warn | Log.MessageType.Error |
                               Log.MessageType.Critical);
                    Log.Disable(Log.MessageType.Verbose | Log.MessageType.Developer | Log.MessageType.Debug);
                    break;

                case Log.MessageType.Error:
                    Log.Enable(Log.MessageType.Error | Log.MessageType.Critical);
                    Log.Disable(Log.MessageType.Verbose | Log.MessageType.Developer | Log.MessageType.Debug | Log.MessageType.Warn | Log.MessageType.Info);
                    break;

                case Log.MessageType.Critical:
                    Log.Enable(Log.MessageType.Critical);
                    // Critical is the narrowest setting: everything except Critical is disabled,
                    // including Error.
                    Log.Disable(Log.MessageType.Verbose | Log.MessageType.Developer | Log.MessageType.Error | Log.MessageType.Debug | Log.MessageType.Warn | Log.MessageType.Info);
                    break;
            }

            // Runs for every level, including Off, so the sender's logging always follows the app
            // setting.
            SetSenderLogging(level);
        }

        /// <summary>
        /// Sender logging is on only for Verbose and Developer, writing under the user settings
        /// path. Every other level turns it off. The method does nothing when the sender is missing
        /// or unloaded, and it logs any exception instead of throwing.
        /// </summary>
        private void SetSenderLogging(Log.MessageType level)
        {
            try
            {
                if (_sender == null || _sender.IsUnloaded) return;

                switch (level)
                {
                    case Log.MessageType.Verbose:
                    case Log.MessageType.Developer:
                        _sender.EnableLogging(SettingsViewModel.UserSettingsPath);
                        break;
                    default:
                        _sender.DisableLogging();
                        break;
                }

            }
            catch (Exception e)
            {
                Log.Error("sender", "Sender.Logging  EXCEPTION  {0}", e);
            }
        }
        #endregion

        #region InitializeView
        /// <summary>
        /// Runs before the view exists. It sets the start-up message, registers system events and
        /// subscribes to settings. Current setting values are then applied once, because
        /// PropertyChanged reports only later changes. After that it builds the button view models.
        /// </summary>
        protected override void OnInitialize()
        {
            Log.Info("view", "OnInitialize");

            // Window placement waits for Loaded, because it needs the window's layout and
            // position.
            AppWindow.Loaded += OnAppWindowLoaded;

            InitializationMessage = Resources.initializing;
            UpdateShowProgress();
            RegisterSystemEvents();

            DisplayName = "Crestron ZalbeRa";
            var settings = IoC.Get<SettingsViewModel>();
            // Every later settings change reaches OnSettingsChanged with the sender cast back to
            // SettingsViewModel.
            settings.PropertyChanged += (s, a) => OnSettingsChanged((SettingsViewModel)s, a.PropertyName);
            Mode = settings.Mode;
            ShowResponseTime = settings.ShowResponseTime;
            // This also calls SetSenderLogging, which returns early if the sender has not been
            // created yet.
            SetLoggingLevel(settings.Logging);

            CrashMonitor.Enable(settings.EnableCrashMonitor, settings.CrashMonitorArgs);
            SecurityPolicies.SecurityProtocols = settings.SecurityProtocols;

            Username = Environment.UserName;
            ConnectionStatusIcon = AppResources.GetAppResource<Geometry>("IconStatusDisconnected", Geometry.Empty);

            // The login, logout, stop and clear toggles use the same text and icon in both states,
            // so selection does not change how they look.
            LoginToggle = new SelectButtonViewModel
            {
                UnselectedText = Resources.login,
                UnselectedIcon = AppResources.GetAppResource<Geometry>("IconLogin", Geometry.Empty),
                SelectedText = Resources.login,
                SelectedIcon = AppResources.GetAppResource<Geometry>("IconLogin", Geometry.Empty)
            };

            LogoutToggle = new SelectButtonViewModel
            {
                UnselectedText = Resources.logout,
                UnselectedIcon = AppResources.GetAppResource<Geometry>("IconLogout", Geometry.Empty),
                SelectedText = Resources.logout,
                SelectedIcon = AppResources.GetAppResource<Geometry>("IconLogout", Geometry.Empty)
            };

            StopToggle = new SelectButtonViewModel
            {
                UnselectedText = Resources.play_status_stop,
                UnselectedIcon = AppResources.GetAppResource<Geometry>("IconStop", Geometry.Empty),
                SelectedText = Resources.play_status_stop,
                SelectedIcon = AppResources.GetAppResource<Geometry>("IconStop", Geometry.Empty),
                UnselectedIconScale = 0.95,
                SelectedIconScale = 0.95
            };

            // Play/pause swaps both text and icon on selection: start and play when unselected,
            // pause when selected. The play icon is drawn slightly larger.
            PlayPauseToggle = new SelectButtonViewModel
            {
                UnselectedText = Resources.play_status_start,
                UnselectedIcon = AppResources.GetAppResource<Geometry>("IconPlay", Geometry.Empty),
                SelectedText = Resources.play_status_pause,
                SelectedIcon = AppResources.GetAppResource<Geometry>("IconPause", Geometry.Empty),
                UnselectedIconScale = 1.1,
                SelectedIconScale = 1.0
            };

            ClearToggle = new SelectButtonViewModel
            {
                UnselectedText = Resources.clear,
                UnselectedIcon = AppResources.GetAppResource<Geometry>("IconSync", Geometry.Empty),
                SelectedText = Resources.clear,
                SelectedIcon = AppResources.GetAppResource<Geometry>("IconSync", Geometry.Empty)
            };

            // Mute shows volume-on with "mute" text when unselected, and volume-off with "unmute"
            // text when selected.
            MuteToggle = new SelectButtonViewModel
            {
                IsEnabled = true,
                UnselectedText = Resources.mute,
                UnselectedIcon = AppResources.GetAppResource<Geometry>("IconVolumeOn", Geometry.Empty),
                SelectedText = Resources.unmute,
                SelectedIcon = AppResources.GetAppResource<Geometry>("IconVolumeOff", Geometry.Empty),
                UnselectedIconScale = 1.0,
                SelectedIconScale = 1.0
            };

            // The expand button's arrow points right when unselected and down when selected, drawn
            // at 0.4 and 0.75 scale.
            ExpandButton = new CircleSelectButtonViewModel
            {
                IsEnabled = true,ShowHighlight = false,
                ShowText = false,
                UnselectedIcon = AppResources.GetAppResource<Geometry>("IconArrowRight", Geometry.Empty),
                SelectedIcon = AppResources.GetAppResource<Geometry>("IconArrowDown", Geometry.Empty),
                UnselectedIconScale = 0.4,
                SelectedIconScale = 0.75
            };

            UpVolumeButton = new SquareSelectButtonViewModel
            {
                IsEnabled = true,
                ShowIcon = true,
                ShowText = false,
                ShowHighlight = false,
                UnselectedIcon = AppResources.GetAppResource<Geometry>("IconArrowUp", Geometry.Empty),
                SelectedIcon = AppResources.GetAppResource<Geometry>("IconArrowUp", Geometry.Empty)
            };

            DownVolumeButton = new SquareSelectButtonViewModel
            {
                IsEnabled = true,
                ShowIcon = true,
                ShowText = false,
                ShowHighlight = false,
                UnselectedIcon = AppResources.GetAppResource<Geometry>("IconArrowDown", Geometry.Empty),
                SelectedIcon = AppResources.GetAppResource<Geometry>("IconArrowDown", Geometry.Empty)
            };

            IdentifyButton = new CircleSelectButtonViewModel()
            {
                IsEnabled = true,
                ShowHighlight = false,
                ShowText = false,
                UnselectedIcon = AppResources.GetAppResource<Geometry>("IconMultipleMonitors", Geometry.Empty),
                SelectedIcon = AppResources.GetAppResource<Geometry>("IconMultipleMonitors", Geometry.Empty)
            };

            // The icon and menu image follow IsRemoteViewEnabled as it is at this moment. The icon
            // lookup falls back to Geometry.Empty; the image lookup passes no fallback.
            RemoteViewIcon = AppResources.GetAppResource<Geometry>(IsRemoteViewEnabled ? "IconEye" : "IconEyeOff",
                Geometry.Empty);

            RemoteViewImage =
                AppResources.GetAppResource<Path>(IsRemoteViewEnabled ? "MenuIconRemoteView" : "MenuIconRemoteViewOff");

            base.OnInitialize();
        }
        /// <summary>
        /// Places the main window once it has loaded. A non-blank show value in the App's input
        /// string decides placement and skips default centering. Otherwise the window goes to the
        /// default location.
        /// </summary>
        private void OnAppWindowLoaded(object sender, RoutedEventArgs e)
        {
            Log.Info("view", "OnAppWindowLoaded: window state  = {0}, Window Resize Mode = {1}, Top ={2}, Left ={3}, Wdith = {4},Height = {5}",
                AppWindow.WindowState.ToString(), AppWindow.ResizeMode, AppWindow.Top, AppWindow.Left, AppWindow.Width, AppWindow.Height);
            var uriString = ((App)Application.Current).Input;
            var window = new Rectangle((int)AppWindow.Left, (int)AppWindow.Top, (int)AppWindow.Width, (int)AppWindow.Height);
            if (!string.IsNullOrEmpty(uriString))
            {
                // Only the show part of the parsed input is used here; scheme, path, code and
                // close are discarded.
                GetUriPathAndCode(uriString, out _, out _, out _, out var show, out _);
                if (!string.IsNullOrWhiteSpace(show))
                {
                    show = show.ToLower();
                    // For lower-left and lower-right the corner helpers are not used. Instead the
                    // window is set to one fixed coordinate in Normal state, and because left and
                    // top share the value, the argument order does not matter.
                    if (show == UpdaterViewModel.ShowLowerLeft || show == UpdaterViewModel.ShowLowerRight)
                    {
                        var top = -10000;
                        var left = -10000;
                        if(AppWindow != null)
                        {
                            SetAppWindow(AppWindow, left, top, WindowState.Normal);
                        }
                    }
                    else
                    {
                        // Any other show value goes through ResetAppWindowPosition. A value that
                        // matches nothing leaves the window unchanged, and the return below still
                        // skips default placement.
                        ResetAppWindowPosition(show);
                    }
                    return;
                }
            }

            // Reached when there is no input or the input carries no non-blank show value.
            if (AppWindow != null)
            {
                SetAppWindowToDefaultLocation(AppWindow);
            }
        }
        /// <summary>
        /// Runs the start-up work that needs the view's dispatcher. The _sender == null guard stops
        /// a repeat once the sender exists. Most steps are posted with BeginInvoke, so they run in
        /// order after this method returns. The taskbar icon, updater and IPC are set up at once,
        /// and audio sources go through Queue.
        /// </summary>
        protected override void OnViewLoaded(object o)
        {
            Log.Info("view", "OnViewLoaded  view= {0}", o.GetDebugName());
            if (_sender == null)
            {
                var view = o as Visual;
                if (view != null)
                {
                    // Dispatcher must be assigned first: Toast, the pacers and every posted step
                    // below depend on it.
                    Dispatcher = view.Dispatcher;
                    Toast = new ToastViewModel(Dispatcher);
                    // A DPI scale above 1.35 gives an offset of -21.5; otherwise it is 22. For
                    // example, a scale of 1.25 gives 22 and 1.5 gives -21.5.
                    VolumePopupHorizontalOffset = (WpfExtension.DpiScaleFactor > 1.35) ? -21.5 : 22;
                    Dispatcher.BeginInvoke((Action)InitializePropertyPacers);
                    Dispatcher.BeginInvoke((Action)SystemInfo.PrintNetworkInformation);
                    InitializeTaskbarIcon();
                    // Audio source setup goes through Queue rather than the dispatcher, so it runs
                    // apart from the posted UI steps.
                    Queue((Action)InitializeAudioSources);
                    Dispatcher.BeginInvoke((Action)SystemInfo.PrintNetworkInformation);
                    Dispatcher.BeginInvoke((Action)InitializeVideoSources);
                    Dispatcher.BeginInvoke((Action)InitializeScreenPositions);
                    // The visual root window is resolved now and passed as the argument to
                    // InitializeWindow when it runs.
                    var window = view.GetVisualRoot<Window>();
                    Dispatcher.BeginInvoke((Action<Window>)InitializeWindow, window);
                    Dispatcher.BeginInvoke((Action)InitializeClock);
                    Dispatcher.BeginInvoke((Action)InitializeSender);
                    Dispatcher.BeginInvoke((Action)InitializeServiceController);
                    // The updater and IPC are wired synchronously; the Toast and Dispatcher their
                    // handlers use were created just above.
                    InitializeUpdater();
                    InitializeIpc();
                    // LoadCulturesAsync itself pushes InitializeCultures onto the thread pool, so
                    // the dispatcher is not held while cultures load.
                    Dispatcher.InvokeAsync(LoadCulturesAsync);
                }
            }

            base.OnViewLoaded(o);
        }

        /// <summary>
        /// Builds three pacers that share a 500 ms timeout. Each forwards its value through Queue,
        /// rounds it to an int with Math.Round and calls the sender if it exists, ignoring the
        /// callbacks. Math.Round rounds halves to even by default: 42.5 becomes 42 and 43.5 becomes
        /// 44.
        /// </summary>
        private void InitializePropertyPacers()
        {
            var timeout = TimeSpan.FromMilliseconds(500);
            Action<double> volume = level => Queue((Action<double>)(l => _sender?.SetAudioVolume((int)Math.Round(l), (s, o, n) => { }, (s, c, m, v) => { })), level);
            _senderVolumePropertyPacer = new PropertyPacing<double>(Dispatcher, volume, timeout);
            Action<double> quality = level => Queue((Action<double>)(l => _sender?.SetVideoQuality((int)Math.Round(l), (s, o, n) => { }, (s, c, m, v) => { })), level);
            _senderQualityPropertyPacer = new PropertyPacing<double>(Dispatcher, quality, timeout);
            Action<double> fps = level => Queue((Action<double>)(l => _sender?.SetVideoMaxFps((int)Math.Round(l), (s, o, n) => { }, (s, c, m, v) => { })), level);
            _senderFpsPropertyPacer = new PropertyPacing<double>(Dispatcher, fps, timeout);
        }

        /// <summary>
        /// InitializeCultures runs on the thread pool so culture loading does not block the UI
        /// thread.
        /// </summary>
        private async void LoadCulturesAsync()
        {
            await Task.Run(() => IoC.Get<SettingsViewModel>().InitializeCultures());
        }

        /// <summary>
        /// Sets up the tray icon's images, tooltip and toast text, and makes a click bring the app
        /// to the foreground. Show is set last, after every other property is in place.
        /// </summary>
        private void InitializeTaskbarIcon()
        {
            TaskbarIcon.NormalIcon = Resources.Taskbar_Normal;
            TaskbarIcon.ActiveIcon = Resources.Taskbar_Active;
            TaskbarIcon.Tooltip = "Crestron ZalbeRa";
            TaskbarIcon.Status = string.Empty;
            TaskbarIcon.ToastTitle = "Crestron ZalbeRa";
            TaskbarIcon.ToastDuration = TimeSpan.FromSeconds(1);
            TaskbarIcon.Clicked += args =>
            {
                BringAppToForeground();
            };
            TaskbarIcon.Show = true;
        }

        /// <summary>
        /// The handler is attached before Initialize is called. Each message is marshalled to the
        /// dispatcher and passed to ProcessInput with its type and text; the handler's first
        /// argument is not used.
        /// </summary>
        private void InitializeIpc()
        {
            var ipc = IoC.Get<InterProcessMessaging>();
            ipc.MessageReceived += (m, t, f) => Dispatcher.BeginInvoke((Action<int, string>)ProcessInput, t, f);
            ipc.Initialize();
        }

        /// <summary>
        /// Connects updater events to toasts and UpdateMessage. The handlers are always attached,
        /// but a check starts only when EnableUpdate is set.
        /// </summary>
        private void InitializeUpdater()
        {
            var updater = IoC.Get<UpdaterViewModel>();
            ShowCheckForUpdateMenu = IoC.Get<SettingsViewModel>().EnableUpdate;
            Log.Info("view", "Initialize.Updater  enabled= {0}", ShowCheckForUpdateMenu);
            updater.IsCheckingForUpdatesChanged += (m, b) =>
            {
                // The first change in checking state marks the toast view model as initialized.
                Toast.Initialized = true;
                // The message is cleared only when checking has stopped and no update is
                // available; otherwise it shows the updater's status.
                if (!b && !m.IsUpdateAvailable)
                {
                    UpdateMessage = string.Empty;
                    return;
                }

                UpdateMessage = m.Status;
            };
            updater.IsUpdateAvailableChanged += (m, b) =>
            {
                if (b)
                {
                    Toast.Add("toast.update", Resources.msg_update_available);
                    UpdateMessage = m.Status;
                }
                else
                {
                    UpdateMessage = string.Empty;
                }

                // Uses the same auto-update rule as OnSettingsChanged, but here it runs on every
                // availability change, including a change to false.
                if (IoC.Get<SettingsViewModel>().AutoUpdate && !LaunchedCheckForUpdateDialog)
                {
                    m.Update();
                }

            };
            updater.IsUpdatingChanged += (m, b) =>
            {
                // Only a change to true raises a toast; a change to false leaves the current
                // message as it is.
                if (!b) return;
                Toast.Add("toast.update", Resources.msg_updating_background);
                UpdateMessage = m.Status;
            };
            updater.IsUpdatedChanged += (m, b) =>
            {
                // Only completion (true) raises a toast and updates the message.
                if (!b) return;
                Toast.Add("toast.update", Resources.msg_update_complete);
                UpdateMessage = m.Status;
            };

            if (ShowCheckForUpdateMenu)
            {
                updater.CheckForUpdate();
            }
        }

        /// <summary>
        /// Type 2 brings the app to the front. Type 1 is parsed as a URI: a close value shuts down
        /// at once and skips the rest; otherwise show and path are handled independently, so both
        /// can apply. Type 1 input that does not parse is treated as a file to open. Other types
        /// are ignored.
        /// </summary>
        private void ProcessInput(int messageType, string input)
        {
            Log.Info("view", "ProcessInput message: input = {0}", input);

            if (messageType == 2)
            {
                BringAppToForeground();
            }
            else if (messageType == 1)
            {
                if (GetUriPathAndCode(input, out var scheme, out var uriPath, out var code, out var show, out var closeProcess))
                {
                    Log.Info("view", "ProcessInput message: scheme = {0}, path = {1}, code = {2}, show = {3}, close = {4}",
                        scheme, uriPath, code, show, closeProcess);

                    if (!string.IsNullOrWhiteSpace(closeProcess))
                    {
                        Log.Info("view", "ProcessInput message: Shutdown");
                        Shutdown();
                        return;
                    }

                    if (!string.IsNullOrWhiteSpace(show))
                    {
                        Log.Info("view", "ProcessInput message: Show");
                        ResetAppWindowPosition(show);
                    }

                    if (!string.IsNullOrWhiteSpace(uriPath))
                    {
                        Log.Info("view", "ProcessInput message: OpenSchemeRequested, uripath = {0},code = {1}", uriPath, code);
                        OpenSchemeRequested(uriPath, code);
                    }
                }
                else
                {
                    Log.Info("view", "ProcessInput message: OpenFileRequested");
                    OpenFileRequested(input);
                }
            }
        }

        /// <summary>
        /// Static, and acts on Application.Current.MainWindow. The value is lower-cased before it
        /// is compared, so matching ignores case. A null window or parameter returns at once, and a
        /// value that matches no option does nothing.
        /// </summary>
        public static void ResetAppWindowPosition(string paramShow)
        {
            Log.Info("view", "ResetAppWindowPosition");

            var window = Application.Current.MainWindow;
            if (window == null || paramShow == null)
            {
                return;
            }
            paramShow = paramShow.ToLower();
            if (paramShow == UpdaterViewModel.ShowDefualt || paramShow == UpdaterViewModel.ShowNormal)
            {
                SetAppWindowToDefaultLocation(window);
            }
            else if (paramShow == UpdaterViewModel.ShowMinimized)
            {
                SetAppWindowMinimized(window);
            }
            else if (paramShow == UpdaterViewModel.ShowUpperLeft)
            {
                SetAppWindowToUpperLeft(window);

            }
            else if (paramShow == UpdaterViewModel.ShowUpperRight)
            {
                SetAppWindowToUpperRight(window);

            }
            else if (paramShow == UpdaterViewModel.ShowLowerLeft)
            {
                SetAppWindowToLowerLeft(window);
            }
            else if (paramShow == UpdaterViewModel.ShowLowerRight)
            {
                SetAppWindowToLowerRight(window);
            }

        }
        /// <summary>
        /// Restores Normal state, asks for centering, sizes to content and allows only minimizing.
        /// In WPF, WindowStartupLocation is read when a window is first shown.
        /// </summary>
        private static void SetAppWindowToDefaultLocation(Window window)
        {
            Log.Info("view", "SetAppWindowToDefaultLocation");
            window.WindowState = WindowState.Normal;
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            window.SizeToContent = SizeToContent.WidthAndHeight;
            window.ResizeMode = ResizeMode.CanMinimize;
        }

        private static void SetAppWindowToLowerRight(Window window)
        {
            Log.Info("view", "SetAppWindowToLowerRight");
            // The window's actual size is subtracted from the work area's bottom-right corner.
            // Example: a 1920×1040 work area and a 400×300 window give left 1520 and top 740.
            // ActualWidth and ActualHeight are zero until layout has run.
            var left = SystemParameters.WorkArea.BottomRight.X - window.ActualWidth;
            var top = SystemParameters.WorkArea.BottomRight.Y - window.ActualHeight;
            // Logs both the requested and the actual size, since only the actual size feeds the
            // position.
            Log.Info("view", "SetAppWindowToLowerRight, width = {0} height = {1}, actual width = {2}, actual height = {3}", window.Width, window.Height, window.ActualWidth, window.ActualHeight);
            var rect = SystemParameters.WorkArea;
            Log.Info("view", "SetAppWindowToLowerRight, top = {0} left ={1}, work area bottomRight Y  = {2}, work area bottomRight X = {3}", top, left, rect.BottomRight.Y, rect.BottomRight.X);
            SetAppWindow(window, top, left, WindowState.Normal);
        }
        #endregion InitializeView
    }
}
