/*
 * Handles the shell's startup and lifecycle events. The first view load builds the
 * dispatcher-bound helpers and queues the rest of initialization on the view's dispatcher. Launch
 * input and inter-process messages may carry a URI with path, code, show and close parts, which
 * decide window placement, shutdown, file opening or which receiver to present to. Other methods
 * wire updater state to toasts and the status bar, set up audio-device monitoring, answer canvas
 * presentation requests, build the screen-position choices, and choose a startup mode. A
 * lock-guarded state flag lets cleanup finish only once, whether it is reached normally or through
 * a timeout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.Zalbera.Common.Interfaces.Canvas;
using Crestron.Zalbera.Common.Impl.Canvas;
using Crestron.Zalbera.Common.Impl.Logger;
using Crestron.Zalbera.Common.Interfaces.Logger;
using Crestron.Zalbera.Presentation.Core.Enums;
using Crestron.Zalbera.Presentation.Core.Utilities;
using Caliburn.Micro;
using Caliburn.Micro.Toolkit.ComponentModel;
using zalbera.app;
using zalbera.Events;
using Crestron.Zalbera.Service;
using Crestron.Zalbera.Canvas.messaging.data;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Net.NetworkInformation;
using System.Threading;
using Microsoft.Win32;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using Crestron.Zalbera.Canvas;
using Lucene.Net.Util;
using System.Windows.Threading;
using zalbera.utilities;
using System.Collections.Concurrent;
using Wpf.Toolkit.Extensions;

namespace zalbera.ViewModels
{
	public partial class ShellViewModel : IMMNotificationClient
	{
        /// <summary>
        /// Only hashes of the old and new names are logged. The new name goes to the sender with
        /// empty callbacks, so its result is ignored, and the call is skipped while _sender is
        /// still null.
        /// </summary>
        private void OnUsernameChanged(string old, string @new)
        {
            Log.Info("view", "username.changed  {0}  ==>  {1}", DataProtectionExtensions.Instance.Hash(old), DataProtectionExtensions.Instance.Hash(@new));
            _sender?.SetUsername(@new, (s, o, n) => { }, (s, c, m, v) => { });
            StatusBar.Username = @new;
        }

        /// <summary>
        /// Places the window from the "show" part of the launch input. Lower-left or lower-right
        /// moves it off-screen, and any other non-blank value goes to ResetAppWindowPosition. Both
        /// branches return before the default placement, which runs only when there is no input or
        /// no show value.
        /// </summary>
        private void OnAppWindowLoaded(object sender, RoutedEventArgs e)
        {
            Log.Info("view", "OnAppWindowLoaded: window state  = {0}, Window Resize Mode = {1}, Top ={2}, Left ={3}, Wdith = {4},Height = {5}",
                AppWindow.WindowState.ToString(), AppWindow.ResizeMode, AppWindow.Top, AppWindow.Left, AppWindow.Width, AppWindow.Height);

            var inputArg = ((App)Application.Current).Input;

            var defaultLocationRect = new System.Drawing.Rectangle((int)AppWindow.Left, (int)AppWindow.Top, (int)AppWindow.Width, (int)AppWindow.Height);

            if (!string.IsNullOrEmpty(inputArg))
            {
                string path, uripath, code, show, close;
                bool valid = UriHelper.GetUriPathAndCode(inputArg, out path, out uripath, out code, out show, out close);
                if (!string.IsNullOrWhiteSpace(show))
                {
                    // Lowercasing makes the match ignore the case of the incoming value; the
                    // constants it is compared with are used as they are.
                    show = show.ToLower();

                    if (show == UpdaterViewModel.ShowLowerLeft || show == UpdaterViewModel.ShowLowerRight)
                    {
                        // At -10000 on both axes the window lies outside any realistic screen
                        // area. The lower-left and lower-right values take this same path.
                        int top = -10000;
                        int left = -10000;

                        if (AppWindow != null)
                            SetAppWindow(AppWindow, left, top, WindowState.Normal);
                    }
                    else
                    {
                        ResetAppWindowPosition(show);
                    }
                    return;
                }
            }
            if (AppWindow != null)
                SetAppWindowToDefaultLocation(AppWindow);
        }

        /// <summary>
        /// The whole body runs only while _sender is null, so a later load of a view does not
        /// repeat initialization.
        /// </summary>
        protected override void OnViewLoaded(object o)
        {
            Log.Info("view", "OnViewLoaded  view= {0}", o.GetDebugName());
            if (_sender == null)
            {
                IsInitializing = true;

                var view = (Visual)o;
                var root = view.GetVisualRoot<Window>();

                // The dispatcher must be captured first, because the toast, status bar and every
                // BeginInvoke below depend on it.
                Dispatcher = view.Dispatcher;
                InitializeSettingsView();
                Toast = new dialogs.ToastViewModel(Dispatcher);
                Settings = IoC.Get<app.Settings.Settings>();
                StatusBar.Initialize(Dispatcher);
                // The popup offset depends on DPI scale. At 150% (1.5) it is 17; at 125% (1.25) it
                // is 22.
                Presenter.VolumePopupHorizontalOffset = WpfExtension.DpiScaleFactor > 1.35 ? 17 : 22;
                // BeginInvoke only queues work. The queued initializers run after this method
                // returns, in the order queued, so the direct calls to InitializeTaskbarIcon,
                // InitializeUpdater and InitializeIpc run before any of them.
                Dispatcher.BeginInvoke(new Action(InitializePropertyPacers));
                Dispatcher.BeginInvoke(new Action(SystemInfo.PrintNetworkInformation));
                InitializeTaskbarIcon();
                // Audio setup goes through Queue, not the dispatcher directly.
                Queue(new Action(InitializeAudioSources));
                Dispatcher.BeginInvoke(new Action(SystemInfo.PrintNetworkInformation));
                Dispatcher.BeginInvoke(new Action(InitializeVideoSources));
                Dispatcher.BeginInvoke(new Action(InitializeScreenPositions));
                // The root window found above is passed as the argument of the queued call.
                Dispatcher.BeginInvoke(new Action<Window>(InitializeWindow), root);
                Dispatcher.BeginInvoke(new Action(InitializeSender));
                Dispatcher.BeginInvoke(new Action(InitializePresentersTool));
                Dispatcher.BeginInvoke(new Action(InitializeCanvasController));
                InitializeUpdater();
                InitializeIpc();

                // The spinner is made the active item, starting out hidden.
                var spinner = IoC.Get<SpinnerViewModel>();
                spinner.IsVisible = false;
                ActivateItem(spinner);
            }
        }

        /// <summary>
        /// Starts the helper display process once. It returns early when virtual display is
        /// unsupported or initVDisplay is already set. The flag is set before any work, so a later
        /// call returns even if this one threw. An earlier process, and any running process with
        /// the same name, is killed before the new one is launched hidden. Exceptions are only
        /// logged.
        /// </summary>
        private void startVDisplay()
        {
            try
            {
                Log.Info("view", "startVDisplay begin");

                if (!_isVirtualDisplaySupportedInVersion)
                {
                    Log.Info("view", "Virtual display is not supported");
                    return;
                }

                if (initVDisplay)
                {
                    Log.Info("view", "startVDisplay started already");
                    return;
                }

                initVDisplay = true;

                if (process != null)
                {
                    process.Kill();
                }

                System.Diagnostics.Process[] ps = System.Diagnostics.Process.GetProcessesByName(VDISPLAY_PRCS);
                if (ps.Length > 0)
                {
                    foreach (System.Diagnostics.Process p in ps)
                    {
                        p.Kill();
                    }
                }

                process = null;

                if (process == null)
                {
                    // Creates or opens the named auto-reset event and leaves it in the
                    // non-signalled state.
                    System.Threading.EventWaitHandle ewh = new System.Threading.EventWaitHandle(false,
                                                System.Threading.EventResetMode.AutoReset, "CresVDispSdwn");
                    ewh.Reset();


                    string installationpath = RegistrySettings.Machine.GetPeripheralDirectory();
                    // The executable is looked for in the directory part of the peripheral path,
                    // with a backslash appended so the file name can be concatenated.
                    string directory = System.IO.Path.GetDirectoryName(installationpath) + "\\";

                    process = new System.Diagnostics.Process();

                    process.StartInfo.FileName = directory + VDISPLAY_PRCS;
                    // Command-line arguments are passed only when the "VDisplayLog" app setting
                    // key exists.
                    if (System.Configuration.ConfigurationSettings.AppSettings.AllKeys.Contains("VDisplayLog"))
                    {
                        process.StartInfo.Arguments = System.Configuration.ConfigurationSettings.AppSettings["VDisplayLog"];
                    }
                    process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                    process.Start();
                }
                Log.Info("view", "startVDisplay end");
            }
            catch (Exception ex)
            {
                Log.Error("view", "Exception: " + ex.ToString());
            }
        }

        private void InitializePresentersTool()
        {
            PresentersTool = new tools.PresentersToolViewModel(Dispatcher);
        }

        /// <summary>
        /// Frame-rate changes pass through a pacer with a 500 ms interval before reaching the
        /// sender. Math.Round uses banker's rounding, so 29.6 becomes 30 and 30.5 becomes 30.
        /// </summary>
        private void InitializePropertyPacers()
        {
            var throttleTime = TimeSpan.FromMilliseconds(500);

            _senderFpsPropertyPacer = new PropertyPacing<double>(
                Dispatcher,
                level => Queue(
                    new Action<double>(l => _sender?.SetVideoMaxFps((int)Math.Round(l),
                        (s, o, n) => { }, (s, c, m, v) => { })),
                    level),
                throttleTime);
        }

        /// <summary>
        /// The icon is configured fully before Show is set to true. Clicking it brings the window
        /// to the foreground.
        /// </summary>
        private void InitializeTaskbarIcon()
        {
            TaskbarIcon.NormalIcon = Properties.Resources.Taskbar_Normal;
            TaskbarIcon.ActiveIcon = Properties.Resources.Taskbar_Active;
            TaskbarIcon.Tooltip = "Crestron ZalbeRa";
            TaskbarIcon.Status = string.Empty;
            TaskbarIcon.ToastTitle = "Crestron ZalbeRa";
            TaskbarIcon.ToastDuration = TimeSpan.FromSeconds(1);
            TaskbarIcon.Clicked += args => BringAppToForeground();
            TaskbarIcon.Show = true;
        }

        /// <summary>
        /// Messages may arrive off the UI thread, so each one is marshalled to the dispatcher. The
        /// handler is attached before Initialize, so it is in place by the time the channel is set
        /// up.
        /// </summary>
        private void InitializeIpc()
        {
            var ipc = IoC.Get<InterProcessMessaging>();
            ipc.MessageReceived += (m, t, f) => Dispatcher.BeginInvoke(new Action<int, string>(ProcessInput), t, f);
            ipc.Initialize();
        }

        /// <summary>
        /// SetForeground only raises the window. For InputFile, a URI with a close value shuts the
        /// app down and skips everything else. A show value repositions the window, and a path
        /// opens the scheme with its code; both can apply to one message. Input that is not a URI
        /// is treated as a file path. Other message types are ignored.
        /// </summary>
        private void ProcessInput(int messageType, string input)
        {
            Log.Info("view", "ProcessInput message: input = {0}", input);

            if (messageType == InterProcessMessaging.Types.SetForeground)
            {
                BringAppToForeground();
                return;
            }

            if (messageType == InterProcessMessaging.Types.InputFile)
            {
                string scheme, path, code, show, close;
                var isUri = GetUriPathAndCode(input, out scheme, out path, out code, out show, out close);
                if (isUri)
                {
                    Log.Info("view", "ProcessInput message: scheme = {0}, path = {1}, code = {2}, show = {3}, close = {4}",
                    scheme, path, code, show, close);


                    if (!string.IsNullOrWhiteSpace(close))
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

                    if (!string.IsNullOrWhiteSpace(path))
                    {
                        Log.Info("view", "ProcessInput message: OpenSchemeRequested, uripath = {0},code = {1}",
                            path, code);
                        OpenSchemeRequested(path, code);
                    }
                    return;
                }
                else
                    Log.Info("view", "ProcessInput message: OpenFileRequested");

                OpenFileRequested(input);
            }
        }

        /// <summary>
        /// The check-for-update menu needs both the setting and CanCheckForUpdates. Each updater
        /// state change is mapped to a toast and a status-bar message.
        /// </summary>
        private void InitializeUpdater()
        {
            var updater = IoC.Get<UpdaterViewModel>();

            ShowCheckForUpdateMenu = IoC.Get<app.Settings.Settings>().EnableUpdate && CanCheckForUpdates;
            var autoUpdate = IoC.Get<app.Settings.Settings>().AutoUpdate;

            Log.Info("view", "Initialize.Updater  enabled= {0}", ShowCheckForUpdateMenu);

            // Toast.Initialized is set here on any checking-state change. When no automatic check
            // runs, it is set at the end instead. The status message is cleared only when checking
            // has stopped and no update is available.
            updater.IsCheckingForUpdatesChanged += (m, b) =>
            {
                Toast.Initialized = true;

                if (!b && !m.IsUpdateAvailable)
                {
                    StatusBar.UpdateMessage = string.Empty;
                }
                else
                {
                    StatusBar.UpdateMessage = m.Status;
                }
            };
            updater.IsUpdateAvailableChanged += (m, b) =>
            {
                if (b)
                {
                    Toast.Add("toast.update", Properties.Resources.msg_update_available);
                    StatusBar.UpdateMessage = m.Status;
                }
                else
                {
                    StatusBar.UpdateMessage = string.Empty;
                }

                // AutoUpdate is read again on every change, so a setting altered after startup
                // still counts. A launched check dialog stops the automatic update.
                if (IoC.Get<app.Settings.Settings>().AutoUpdate && !LaunchedCheckForUpdateDialog)
                {
                    m.Update();
                }
            };

            updater.IsUpdatingChanged += (m, b) =>
            {
                // The updating and updated handlers react only to a change to true; a change to
                // false leaves the status as it is.
                if (!b) return;

                Toast.Add("toast.update", Properties.Resources.msg_updating_background);
                StatusBar.UpdateMessage = m.Status;
            };

            updater.IsUpdatedChanged += (m, b) =>
            {
                if (!b) return;

                Toast.Add("toast.update", Properties.Resources.msg_update_complete);
                StatusBar.UpdateMessage = m.Status;
            };

            if (autoUpdate)
                updater.CheckForUpdate("InitializeUpdater");
            else
                Toast.Initialized = true;
        }

        /// <summary>
        /// Creates the audio helpers and records the default playback device. Any exception is
        /// logged, and fields not assigned before the throw stay unset.
        /// </summary>
        private void InitializeAudioSources()
        {
            try
            {
                Log.Info("audio", "Initialize.Audio.Sources");
                // Start requests are debounced over 2.15 s, starting from false, and the final
                // value is queued to OnStartAudioRequest.
                _startAudioRequest = new PropertyDebounce<bool>(Dispatcher, (start) =>
                {
                    Queue(new Action<bool>(OnStartAudioRequest), start);
                }, TimeSpan.FromSeconds(2.15), false);

                // This DispatcherTimer constructor starts the timer, so the Stop call keeps the
                // 90-second timeout idle until it is started elsewhere.
                _conferencingAppSetupTimer = new DispatcherTimer(TimeSpan.FromSeconds(90),
                    DispatcherPriority.Background, OnConferencingSetupTimedOut, Dispatcher);
                _conferencingAppSetupTimer.Stop();

                _audioDeviceEnumerator = new MMDeviceEnumerator();
                PrintAudioSourcesAsync();

                // Registering this instance as the IMMNotificationClient delivers endpoint add,
                // remove and default-change notifications to the class.
                _audioDeviceEnumerator.RegisterEndpointNotificationCallback(this);
                _playbackAudioDevice = AcquirePlaybackAudioDevice(_audioDeviceEnumerator);
                // The startup device is kept separately from the current playback device. The
                // startup mute state is false when no device was found.
                _originalAudioDevice = _playbackAudioDevice;
                var audioDeviceString = _playbackAudioDevice != null ? _playbackAudioDevice.Print() : "<UNKNOWN>";
                Log.Info("audio", "Initialize.Audio.Sources  default: {0}", audioDeviceString);
                _muteStatusOnStartup = _playbackAudioDevice != null && _playbackAudioDevice.AudioEndpointVolume.Mute;
            }
            catch (Exception e)
            {
                Log.Error("audio", "Initialize.Audio.Sources  EXCEPTION  {0}", e);
            }
        }

        private void InitializeCanvasController()
        {
            Log.Info("view", "Initialize.CanvasService");
            CanvasService.Instance.CanvasRequest += CanvasServiceOnCanvasRequest;
        }

        /// <summary>
        /// Only Transmit requests are handled; other request types are ignored. The request view
        /// gets deny and approve callbacks bound to the same event args.
        /// </summary>
        private void CanvasServiceOnCanvasRequest(CanvasRequestEventArgs args)
        {
            var requestType = args.Request.RequestType;
            switch (requestType)
            {
                case RequestType.Transmit:
                {
                    ActivatePresentationRequestView(args.Request.RequestBy,
                        () => CanvasPresentationRequestDeny(args),
                        () => CanvasPresentationRequestApprove(args));
                    break;
                }
            }
        }

        private void CanvasPresentationRequestDeny(CanvasRequestEventArgs args)
        {
           SendCanvasPresentationRequestResponse(args, RequestStatus.Reject);
        }

        /// <summary>
        /// The approval is sent first. Then the presenter exclusion is cleared and a Play sender
        /// event is published.
        /// </summary>
        private void CanvasPresentationRequestApprove(CanvasRequestEventArgs args)
        {
            SendCanvasPresentationRequestResponse(args, RequestStatus.Approve);
            Presenter.SetWCJoinButtionInfoExclusion(false);
            IoC.Get<IEventAggregator>().Publish(new SenderEvent(SenderActionType.Play));
        }

        /// <summary>
        /// Answers using the receiver state id and transaction id from the request. Success is only
        /// logged; failure logs both status codes and publishes a canvas toast.
        /// </summary>
        private void SendCanvasPresentationRequestResponse(CanvasRequestEventArgs args,
            RequestStatus status)
        {
            CanvasService.Instance.RespondToCanvasRequest(
                args.ReceiverStateId,
                args.Request.TransactionId,
                status,
                (result) =>
                {
                    Log.Info("view", "SendCanvasPresentationRequestResponse.COMPLETE. TransactionId: " +
                                     args.Request.TransactionId);
                },
                (result) =>
                {
                    Log.Error("view",
                        $"{nameof(SendCanvasPresentationRequestResponse)}.COMPLETE.ERROR: TransactionId: {args.Request.TransactionId} - " +
                        $"CanvasStatusCode:{result.CanvasStatusCode}  -  StatusCode:{result.StatusCode} - " +
                        $"Message{ZalbeRaStatus.UserMessage(result)}");
                    _eventAggregator.Publish(
                        new ToastEvent("toast.canvas.connect",
                            Properties.Resources
                                .AM22_Canvas_Error_Receiver_Delegation_Request));
                });
        }

        /// <summary>
        /// Builds six screen-position entries in a fixed order. A missing icon resource falls back
        /// to Geometry.Empty.
        /// </summary>
        private void InitializeScreenPositions()
        {
            ScreenPositions = new BindableUiCollectionEx<services.properties.ScreenPositionViewModel>(Dispatcher);
            var items = new[]
            {
                new {
                    Position = ScreenPosition.Auto,
                    Icon = "IconAutoScreenPosition",
                    Label = Properties.Resources.screen_position_auto,
                    Image = "MenuIconAutoScreenPosition"
                },
                new {
                    Position = ScreenPosition.Fullscreen,
                    Icon = "IconFullscreen",
                    Label = Properties.Resources.screen_postion_full_screen,
                    Image = "MenuIconFullscreen"
                },
                new {
                    Position = ScreenPosition.ArrowUpperLeft,
                    Icon = "IconArrowUpperLeft",
                    Label = Properties.Resources.screen_postion_upper_left,
                    Image = "MenuIconArrowUpperLeft"
                },
                new {
                    Position = ScreenPosition.ArrowUpperRight,
                    Icon = "IconArrowUpperRight",
                    Label = Properties.Resources.screen_position_upper_right,
                    Image = "MenuIconArrowUpperRight"
                },
                new {
                    Position = ScreenPosition.ArrowBottomLeft,
                    Icon = "IconArrowBottomLeft",
                    Label = Properties.Resources.screen_position_lower_left,
                    Image = "MenuIconArrowBottomLeft"
                },
                new {
                    Position = ScreenPosition.ArrowBottomRight,
                    Icon = "IconArrowBottomRight",
                    Label = Properties.Resources.screen_postion_lower_right,
                    Image = "MenuIconArrowBottomRight"
                }
            };

            foreach (var item in items)
            {
                var model = new services.properties.ScreenPositionViewModel(item.Position,
                    AppResources.GetAppResource(item.Icon, Geometry.Empty),
                    item.Label, AppResources.GetAppResource<System.Windows.Shapes.Path>(item.Image));
                // SelectedScreenPosition changes only when an entry becomes selected, not when one
                // is deselected.
                model.IsSelectedChanged += (m, s) =>
                {
                    if (s)
                    {
                        SelectedScreenPosition = (services.properties.ScreenPositionViewModel)m;
                    }
                };
                ScreenPositions.Add(model);
            }

            // Auto is selected once all entries exist, so its selection handler sets
            // SelectedScreenPosition.
            SelectScreenPosition(ScreenPosition.Auto);

            // The default collection view is obtained through Dispatcher.Invoke so it is created
            // on the UI thread. The filter then applies to every binding that uses this view.
            ScreenPositionsView = Dispatcher.Invoke(() => (ListCollectionView)CollectionViewSource.GetDefaultView(ScreenPositions));
            ScreenPositionsView.Filter = o => ScreenPositionsFilter((services.properties.ScreenPositionViewModel)o);
        }

        /// <summary>
        /// Hides Auto only while logged in. For example, logged in with Auto gives false, and
        /// logged out shows all six entries.
        /// </summary>
        private bool ScreenPositionsFilter(services.properties.ScreenPositionViewModel view)
        {
            return !IsLoggedIn || view.Position != ScreenPosition.Auto;
        }

        /// <summary>
        /// Collects startup values and picks one opening mode. Mode precedence is setup address,
        /// then URI path, then an existing valid input file, otherwise None. Any chosen mode forces
        /// DelayedSearch. For example, with both an address and a URI path, SetupIpAddress wins.
        /// </summary>
        private void RunStartupOptions(ZalbeRaService sender)
        {
            Log.Info("sender", "Startup-Options");

            InitialConnectVals vals = new InitialConnectVals();
            vals.SetVal(InitialConnectVals.StringValEnums.RoomlistPath, Settings.RoomListPath);
            // The default option depends on auto-discovery and is kept only when no mode applies.
            vals.Option = Settings.IsAutoDiscoveryEnabled ? ConnectViewModel.Option.AutoOnRoomlist : ConnectViewModel.Option.DelayedSearch;
            vals.SetVal(InitialConnectVals.StringValEnums.Address, Settings.GetSetupAppIpAddress());
            vals.SetVal(InitialConnectVals.StringValEnums.Input, ((App)Application.Current).Input);

            Log.Info("sender", "RunStartupOptions, Input = {0} ", vals.GetVal(InitialConnectVals.StringValEnums.Input));
            // Blank launch input falls back to the configured input path. The URI parsing below
            // then works on that fallback.
            if (string.IsNullOrWhiteSpace(vals.GetVal(InitialConnectVals.StringValEnums.Input)))
            {
                vals.SetVal(InitialConnectVals.StringValEnums.Input, Settings.InputPath);
            }

            UriHelper.GetUriPathAndCode(vals.GetVal(InitialConnectVals.StringValEnums.Input),
                out string scheme, out string path, out string code, out string show, out string close);

            vals.SetVal(InitialConnectVals.StringValEnums.UriPath, path);
            vals.SetVal(InitialConnectVals.StringValEnums.ParamCode, code);

            vals.Mode = SenderOpeningMode.None;

            if (!string.IsNullOrWhiteSpace(vals.GetVal(InitialConnectVals.StringValEnums.Address)))
            {
                vals.Mode = SenderOpeningMode.SetupIpAddress;
                vals.Option = ConnectViewModel.Option.DelayedSearch;
            }
            else if (!string.IsNullOrWhiteSpace(vals.GetVal(InitialConnectVals.StringValEnums.UriPath)))
            {
                vals.Mode = SenderOpeningMode.UriPath;
                vals.Option = ConnectViewModel.Option.DelayedSearch;
            }
            else if (!string.IsNullOrWhiteSpace(vals.GetVal(InitialConnectVals.StringValEnums.Input)) &&
                app.configs.Devices.ValidatePath(vals.GetVal(InitialConnectVals.StringValEnums.Input)))
            {
                vals.Mode = SenderOpeningMode.Inputfile;
                vals.Option = ConnectViewModel.Option.DelayedSearch;
            }

            // The border window is queued at Background priority, so it waits for higher-priority
            // dispatcher work.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(InitializePersistentBorderWindow));

            // Only when the splash animation does not start are the connect view and the mode
            // action run here.
            if (!SplashScreenStartAnimation(vals))
            {
                ActivateConnectView(vals.GetVal(InitialConnectVals.StringValEnums.RoomlistPath), vals.Option);
                PostInitialConectViewProcess(vals);
            }
        }

        /// <summary>
        /// Acts on the chosen mode. An input file is opened. A setup address is presented with the
        /// address as both name and target and an empty code. A URI path is presented with its
        /// code. None does nothing.
        /// </summary>
        private void PostInitialConectViewProcess(InitialConnectVals vals)
        {
            switch (vals.Mode)
            {
                case SenderOpeningMode.Inputfile:
                    {
                        OpenFile(vals.GetVal(InitialConnectVals.StringValEnums.Input));
                        break;
                    }
                case SenderOpeningMode.SetupIpAddress:
                    {
                        OnPresent(vals.GetVal(InitialConnectVals.StringValEnums.Address),
                            vals.GetVal(InitialConnectVals.StringValEnums.Address), string.Empty);
                        break;
                    }
                case SenderOpeningMode.UriPath:
                    {
                        OnPresent(vals.GetVal(InitialConnectVals.StringValEnums.UriPath), vals.GetVal(InitialConnectVals.StringValEnums.UriPath),
                            vals.GetVal(InitialConnectVals.StringValEnums.ParamCode));
                        break;
                    }

                default: break;
            }
        }

        /// <summary>
        /// Subscribes to display, power, session, preference and network changes. It also starts a
        /// timer that checks the screen saver every 30000 ms (30 s).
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

            CheckScreenSaverTimer.Interval = 30000;
            CheckScreenSaverTimer.Enabled = true;
            CheckScreenSaverTimer.Elapsed += OnScreenSaverActiveEvent;
        }

        /// <summary>
        /// The timeout path ends in the same completion as normal cleanup, so whichever arrives
        /// first wins.
        /// </summary>
        private void CleanupTimedout(Action onCleanupCompleted)
        {
            Log.Info("view", "CleanupTimedout");
            CompleteCleanup(onCleanupCompleted);
        }

        /// <summary>
        /// The thread details are logged because this can be reached from different threads.
        /// </summary>
        private void CompleteCleanup(Action onCleanupCompleted)
        {
            Log.Info("view",$"{nameof(CompleteCleanup)}; Thread Id: {Environment.CurrentManagedThreadId}; Is thread pool thread: " +
                    $"{Thread.CurrentThread.IsThreadPoolThread}; Is background thread: {Thread.CurrentThread.IsBackground}.");
            // The check and the set of the state happen together under the lock. Only the first
            // caller goes on; later callers return at once, so the callback and the timeout
            // disposal run at most once.
            lock (_cleanupSync)
            {
                Log.Info("view",
                    $"{nameof(CompleteCleanup)}, Inside lock");
                if (_cleanupState == CleanupState.CleanupCompleted)
                    return;
                Log.Info("view",
                    $"{nameof(CompleteCleanup)}, Inside lock. Assigning CleanupCompleted.");
                _cleanupState = CleanupState.CleanupCompleted;
            }

            // The callback runs outside the lock, so code it calls cannot block on _cleanupSync.
            if (onCleanupCompleted != null)
            {
                Log.Info("view",
                    $"{nameof(CompleteCleanup)}, Invoking onCleanupCompleted");
                onCleanupCompleted();
            }

            // The timeout is disposed and cleared after the callback, so it is released whichever
            // path completed cleanup.
            if (_cleanupTimeout != null)
            {
                Log.Info("view",
                    $"{nameof(CompleteCleanup)}, Disposing cleanup timeout");
                _cleanupTimeout.Dispose();
                _cleanupTimeout = null;
            }

            Log.Info("view", $"{nameof(CompleteCleanup)}, Exit");
        }

    }
}
