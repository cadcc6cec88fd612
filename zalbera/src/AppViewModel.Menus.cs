/*
 * Handles the view model's menu commands, keyboard shortcuts, callbacks from the sender service,
 * connection-status display, screen-slot selection, hostname lookup and opening connection files.
 * Stop, play/pause and logout first take a handle from _transportsGuard, then pass it with the
 * queued work, and the pause callbacks here hand it back through Complete in a finally block.
 * Sender state is reflected through ConnectionStatus, ConnectionStatusIcon, Toast, TaskbarIcon and
 * the toggle buttons, and UpdateConnectionStatus is the shared routine that picks the status text
 * and icon. Connection files are parsed by DeviceConfigs on a thread-pool worker, and any
 * resulting dialog is posted back through the Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using zalbera.app;
using zalbera.app.configs;
using zalbera.dialogs;
using zalbera.dialogs.diagnostics;
using zalbera.dialogs.stopwatch;
using zalbera.Properties;
using zalbera.services;
using zalbera.services.definitions;
using zalbera.services.properties;
using zalbera.utilities;
using zalbera.utilities.controls;
using zalbera.utilities.controls.buttons;
using zalbera.utilities.metrics;
using zalbera.ViewModels;
using Caliburn.Micro;
using Caliburn.Micro.Toolkit;
using Caliburn.Micro.Toolkit.ComponentModel;
using CSharp.Toolkit;
using CSharp.Toolkit.Logging;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using Wpf.Toolkit.Extensions;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;
using Rectangle = System.Drawing.Rectangle;

namespace zalbera
{
    public partial class AppViewModel : ScreenEx, IMMNotificationClient
    {
        #region write to sender asynchronously
        /// <summary>
        /// Runs when a queued pause succeeds. It clears the in-progress flag, and the finally block
        /// returns the guard handle even if the body throws, so the guard is never left holding it.
        /// </summary>
        void OnSenderPauseComplete(long handle, ZalbeRaService sender)
        {
            try
            {
                IsConnectionInProgress = false;
                Log.Info("sender", "Pause.COMPLETE");
            }
            catch (Exception ex)
            {
                Log.Error("sender", "Pause.COMPLETE.EXCEPTION  {0}", ex);
            }
            finally
            {
                _transportsGuard.Complete(handle);
            }
        }
        /// <summary>
        /// Runs when a pause fails. The playback flags are left unchanged and the display is
        /// refreshed from the sender's own state. Like the success path, it always releases the
        /// guard handle in finally.
        /// </summary>
        void OnSenderPauseFailed(long handle, ZalbeRaService sender, ErrorCode code, string message)
        {
            try
            {
                Log.Error("sender", "Pause.FAILED  code= {0}  message= {1}", code, message);

                UpdateConnectionStatus(sender);
            }
            catch (Exception ex)
            {
                Log.Error("sender", "Pause.FAILED.EXCEPTION  {0}", ex);
            }
            finally
            {
                _transportsGuard.Complete(handle);
            }
        }
        #endregion

        #region updates sender connection status
        /// <summary>
        /// Applies the paused state to the UI. The three playback flags are set so that only
        /// IsPaused is true, both clocks stop, Stop stays clickable, and the play/pause toggle is
        /// deselected and relabelled as resume.
        /// </summary>
        void OnSenderPaused(ZalbeRaService sender)
        {
            Log.Info("sender", "Paused");

            // In moderator mode the paused message is a separate resource, and the same message is
            // used for the toast and the taskbar status.
            var message = IsModeratorMode
                ? Resources.msg_sender_on_paused_moderator_control
                : Resources.msg_sender_on_paused;

            Toast.Add("toast.sender", message);

            TaskbarIcon.Status = message;

            IsStopped = false;
            IsPlaying = false;
            IsPaused = true;

            UpdateConnectionStatus(sender);

            // _clock.Elapsed feeds the startup grace period in OnSenderResponseTime, so stopping
            // the clock here freezes that value while paused.
            _clock.Stop();

            _updateClock.Stop();

            StopToggle.IsSelected = false;
            StopToggle.IsEnabled = true;

            PlayPauseToggle.IsSelected = false;
            // Resume is blocked while the projection is locked. OnSenderProjectionLockChanged
            // enables the toggle again when the lock clears and the sender is still connected.
            PlayPauseToggle.IsEnabled = !sender.IsProjectionLocked;
            PlayPauseToggle.UnselectedText = Resources.play_status_resume;

        }

        /// <summary>
        /// Reacts to the projection lock being set or cleared. Play/pause is enabled only when the
        /// sender is connected and unlocked. Locking always raises a toast. On unlock, a toast
        /// appears only if the sender is logged in, and the taskbar status is rebuilt from the
        /// playing, paused or stopped state. If none of those states holds, the taskbar status is
        /// not changed.
        /// </summary>
        private void OnSenderProjectionLockChanged(ZalbeRaService sender, bool locked)
        {
            // The previous value is logged as the negation of the new one, so this assumes each
            // call is a real transition.
            Log.Info("sender", "IsProjectLockedChanged  {0}  ==>  {1}", !locked, locked);

            UpdateConnectionStatus(sender);

            PlayPauseToggle.IsEnabled = !sender.IsDisconnected && !locked;

            if(locked)
            {
                var message = Resources.msg_projection_locked;
                Toast.Add("toast.projection-lock", message);
                TaskbarIcon.Toast(message);
                TaskbarIcon.Status = Resources.connection_status_projection_locked;
            }
            else
            {
                if(sender.IsLoggedIn)
                {
                    var message = Resources.msg_projection_unlocked;
                    Toast.Add("toast.projection-lock", message);
                    TaskbarIcon.Toast(message);
                }

                if(sender.IsPlaying)
                {
                    TaskbarIcon.Status = Resources.msg_playing;
                }
                else if(sender.IsPaused)
                {
                    TaskbarIcon.Status =  IsModeratorMode
                        ? Resources.msg_sender_on_paused_moderator_control
                        : Resources.msg_sender_on_paused;
                }
                else if(sender.IsStopped)
                {
                    TaskbarIcon.Status =  IsModeratorMode
                        ? Resources.msg_sender_on_stopped_moderator_mode
                        : Resources.msg_sender_on_stopped;
                }
            }
        }


        /// <summary>
        /// Picks the status text and icon by a fixed priority: in progress, then disconnected,
        /// projection locked, playing, paused, stopped, and a stopped-looking fallback. For
        /// example, a sender that is both locked and playing shows the locked text with the
        /// connected icon. While a connection is in progress, a sender that already reports playing
        /// shows the playing text.
        /// </summary>
        void UpdateConnectionStatus(ZalbeRaService sender)
        {
            if(IsConnectionInProgress)
            {
                ConnectionStatus = sender.IsPlaying ? Resources.connection_status_playing : Resources.connection_status_connecting;
                ConnectionStatusIcon = sender.IsPlaying
                    ? "IconStatusConnected".GetAppResource(Geometry.Empty)
                    : "IconStatusConnecting".GetAppResource(Geometry.Empty);
            }
            else if(sender.IsDisconnected)
            {
                ConnectionStatus = Resources.connection_status_disconnected;
                ConnectionStatusIcon = "IconStatusDisconnected".GetAppResource(Geometry.Empty);
            }
            else if(sender.IsProjectionLocked)
            {
                ConnectionStatus = Resources.connection_status_projection_locked;
                ConnectionStatusIcon = "IconStatusConnected".GetAppResource(Geometry.Empty);
            }
            else if(sender.IsPlaying)
            {
                ConnectionStatus = Resources.connection_status_playing;
                ConnectionStatusIcon = "IconStatusConnected".GetAppResource(Geometry.Empty);
            }
            else if(sender.IsPaused)
            {
                ConnectionStatus = IsModeratorMode
                    ? Resources.connection_status_paused_in_moderator_mode
                    : Resources.connection_status_paused;
                ConnectionStatusIcon = "IconStatusConnected".GetAppResource(Geometry.Empty);
            }
            else if(sender.IsStopped)
            {
                ConnectionStatus = IsModeratorMode
                    ? Resources.connection_status_stopped_in_moderator_mode
                    : Resources.connection_status_stopped;
                ConnectionStatusIcon = "IconStatusConnected".GetAppResource(Geometry.Empty);
            }
            else
            {
                ConnectionStatus = Resources.connection_status_stopped;
                ConnectionStatusIcon = "IconStatusConnected".GetAppResource(Geometry.Empty);
            }
        }
        #endregion

        #region multiple screen support
        /// <summary>
        /// Chooses the grid layout that the occupied flags belong to. With nothing occupied, the
        /// only option is fullscreen. Otherwise the first layout in the order full, four, six, nine
        /// that has at least one entry whose bits are all set in occupied is returned. If no layout
        /// matches, the result is an empty sequence.
        /// </summary>
        IEnumerable<ScreenPosition> DeriveScreenLayout(ScreenPosition occupied)
        {
            if(occupied == ScreenPosition.None)
            return new[] { ScreenPosition.Fullscreen };
            else
            {
                IEnumerable<ScreenPosition[]> layouts = new[]
                {
                    new[] { ScreenPosition.Fullscreen },
                    new[] { ScreenPosition.FourUpperLeft, ScreenPosition.FourUpperRight, ScreenPosition.FourLowerLeft, ScreenPosition.FourLowerRight },
                    new[] { ScreenPosition.SixUpperLeft, ScreenPosition.SixUpperRight, ScreenPosition.SixCenterRight, ScreenPosition.SixLowerLeft, ScreenPosition.SixLowerCenter, ScreenPosition.SixLowerRight },
                    new[] { ScreenPosition.NineUpperLeft, ScreenPosition.NineUpperCenter, ScreenPosition.NineUpperRight,
                            ScreenPosition.NineCenterLeft, ScreenPosition.NineCenter, ScreenPosition.NineCenterRight,
                                ScreenPosition.NineLowerLeft, ScreenPosition.NineLowerCenter, ScreenPosition.NineLowerRight }
                };

                // The bitwise test (occupied & entry) == entry requires every bit of the entry to
                // be present in occupied, so a partial overlap does not select a layout.
                foreach(var layout in layouts.Where(_ => _.Any(entry => (occupied & entry) == entry)))
                    return layout;
                
                    return new ScreenPosition[0];
                }
            }

        /// <summary>
        /// Returns the next free slot. When the caller cannot place by position, fullscreen is
        /// offered only if nothing is occupied, and None is returned otherwise.
        /// </summary>
        ScreenPosition SelectScreenPosition(bool isScreenPositionSupported, ScreenPosition occupied)
        {
            if(isScreenPositionSupported == false)
            {
                if(occupied != ScreenPosition.None)
                    return ScreenPosition.None;
                else
                    return ScreenPosition.Fullscreen;
            }

            var layout = DeriveScreenLayout(occupied);

            // Returns the first entry of the derived layout whose bits are not all set in
            // occupied. If every entry is taken, or the layout is empty, FirstOrDefault returns
            // the enum's zero value.
            return layout.FirstOrDefault(entry => (occupied & entry) != entry);
        }
        #endregion

        #region sender service side-effects -- updates connection status
        /// <summary>
        /// Updates the displayed latency from a running average kept by _averageResponseTime, and
        /// also chooses the signal-bar icon for that average.
        /// </summary>
        void OnSenderResponseTime(ZalbeRaService sender, ulong sequence, TimeSpan time)
        {
            var average = _averageResponseTime.Add(time);

            // Below 1.15 s the value is shown as whole milliseconds, so 240.4 ms shows as "240
            // msec". From 1.15 s up it is shown in seconds with one decimal, so 1.5 s shows as
            // "1.5 sec" and 1234.5 s as "1,234.5 sec", with separators that depend on the culture.
            ResponseTime = average < TimeSpan.FromSeconds(1.15)
                ? string.Format("{0:0} msec", average.TotalMilliseconds)
                : string.Format("{0:#,0.0} sec", average.TotalSeconds);

            // Within the first 0.65 s of _clock the full icon is shown regardless of the average.
            // After that the bands are: under 65 ms full, under 129 ms three bars, under 193 ms
            // two bars, and one bar otherwise. For example, an average of 150 ms shows two bars.
            if (_clock.Elapsed < TimeSpan.FromSeconds(0.65) || average < TimeSpan.FromMilliseconds(65.0))
            {
                ConnectionStatusIcon = "IconStatusConnected".GetAppResource(Geometry.Empty);
            }
            else if(average < TimeSpan.FromMilliseconds(129))
            {
                ConnectionStatusIcon = "IconStatusConnectedIssues3Bars".GetAppResource(Geometry.Empty);
            }
            else if(average < TimeSpan.FromMilliseconds(193))
            {
                ConnectionStatusIcon = "IconStatusConnectedIssues2Bars".GetAppResource(Geometry.Empty);
            }
            else
            {
                ConnectionStatusIcon = "IconStatusConnectedIssues1Bar".GetAppResource(Geometry.Empty);
            }
        }
        #endregion

        #region user-generated controls
        #region connecting API -- looks up hostname


        /// <summary>
        /// Returns true with the address text on success. A string that is already a valid IP
        /// address is returned unchanged with no lookup. Otherwise the first DNS result is used.
        /// Any exception is logged and turns into false with an empty address.
        /// </summary>
        private static bool ResolveHostname(string hostname, out string ipAddress)
        {
            try
            {
                if (IsValidIpAddress(hostname))
                {
                    ipAddress = hostname;
                }
                else
                {
                    var addresses = Dns.GetHostAddresses(hostname);

                    // An empty result, or a first address whose text equals the hostname itself,
                    // is turned into an exception so that it follows the same logged failure path.
                    if(addresses == null || !addresses.Any() || string.Equals(hostname, addresses.First().ToString()))
                        throw new Exception("failed to find any valid address!");

                    var resolved = addresses.First();

                    ipAddress = resolved.ToString();
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("view", "ResolveHostname  hostname= {0}  EXCEPTION  {1}", hostname, ex);

                ipAddress = string.Empty;
            }
            return false;
        }

        /// <summary>
        /// Queues the blocking lookup through Queue instead of calling DNS directly. The complete
        /// callback receives both the original hostname and the resolved address, and failed
        /// receives only the hostname.
        /// </summary>
        private void ResolveHostname(string hostname, Action<string,string> complete, Action<string> failed)
        {
            Queue(new Action<string, Action<string, string>, Action<string>>(ResolveHostnameTask), hostname, complete, failed);
        }

        private static void ResolveHostnameTask(string hostname, Action<string, string> complete, Action<string> failed)
        {
            string ipAddress;

            if(ResolveHostname(hostname, out ipAddress))
            {
                complete(hostname, ipAddress);
            }
            else
            {
                failed(hostname);
            }
        }

        /// <summary>
        /// Puts the connection display into the disconnected state with the unresolved hostname in
        /// the status text, and clears the in-progress flag so another connect can start.
        /// </summary>
        private void OnResolveHostnameFailed(string hostname)
        {
            Quality = ConnectionQualityBehavior.QualityType.Disconnected;
            IsConnectionInProgress = false;
            ConnectionStatus = string.Format(Resources.connection_status_failed_to_resolve, hostname);
            ConnectionStatusIcon = "IconStatusDisconnectedClosed".GetAppResource(Geometry.Empty);

            var message = Resources.msg_failed_to_resolve_hostname;
            Toast.Add("toast.sender", message);
            TaskbarIcon.Toast(message);
            TaskbarIcon.Status = message;
        }
        #endregion

        /// <summary>
        /// Hides the discovery dialog, closes every open notification and confirm dialog, and then
        /// brings the main window to the front.
        /// </summary>
        void CloseAll()
        {
            _discoverService.Hide();
            NotificationViewModel.CloseAll();
            ConfirmViewModel.CloseAll();
            BringAppToForeground();
        }

        #region volume control panel
        /// <summary>
        /// Acts only while the volume panel is visible. Up and Down change the volume by one step
        /// each and are marked Handled so the key goes no further along WPF routing.
        /// </summary>
        void OnVolumeControlPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (ShowVolumeControl == false)
                return;

            switch (e.Key)
            {
                case Key.Up:
                    e.Handled = true;
                    OnVolumeUpClicked();
                    break;
                case Key.Down:
                    e.Handled = true;
                    OnVolumeDownClicked();
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region broadcast key events to anyone who can act on them

        /// <summary>
        /// Up collapses and Down expands the control area, but only when the menu is closed and the
        /// volume panel is hidden. Tab, Left and Right close the volume panel.
        /// </summary>
        public void OnKeyPressed(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up:
                    if (ShowExpandedControls && !IsMenuOpen && !ShowVolumeControl)
                    {
                        OnExpandClicked();
                    }
                    break;
                case Key.Down:
                    if (!ShowExpandedControls && !IsMenuOpen && !ShowVolumeControl)
                    {
                        OnExpandClicked();

                    }
                    break;
                case Key.Tab:
                    ShowVolumeControl = false;
                    break;
                case Key.Left:
                    {
                        ShowVolumeControl = false;
                    }
                    break;
                case Key.Right:
                    {
                        ShowVolumeControl = false;
                    }
                    break;
            }

            // The modifier check is an exact match, so Ctrl+P triggers play/pause but Ctrl+Shift+P
            // does not. Both switches see every key, and a Ctrl+arrow press still runs the arrow
            // handling above.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case Key.P:
                        // Play/pause from the keyboard requires a connection and one of the three
                        // playback states, which is the same rule as the button's key handler.
                        if (IsConnected && (IsStopped || IsPaused || IsPlaying))
                        {
                            OnPlayPauseClicked();
                        }
                        break;
                    case Key.S:
                        if (IsPlaying || IsPaused)
                        {
                            OnStopClicked();
                        }
                        break;
                    case Key.M:
                        OnMuteClicked();
                        break;
                }

            }
        }
        #endregion

        #region request code API
        void RequestEndpointCode(string name, string address, string error, Action<string, string, string> completed, Action<string, string> failed)
        {
        }

        /// <summary>
        /// Runs when the endpoint-code request does not complete. If playback is already running,
        /// the playing status is kept. Otherwise the status reports that a login is required. In
        /// both cases a non-blocking disconnect is then queued.
        /// </summary>
        void OnRequestEndpointCodeFailed(string name, string address)
        {
            Log.Info("view", "RequestEndpointCode  CANCLED  name= {0}  address= {1}", name, address);

            IsConnectionInProgress = false;

            ConnectionStatus = IsPlaying ? Resources.connection_status_playing : Resources.connection_status_login_required;
            ConnectionStatusIcon = IsPlaying ? "IconStatusConnected".GetAppResource(Geometry.Empty) :  "IconStatusDisconnected".GetAppResource(Geometry.Empty);

            Queue(new Action(DisconnectNonBlocking));
        }
        #endregion

        #region application menu -- expand/collapse control area
        /// <summary>
        /// Toggles the expanded control area and keeps the expand button's selected state matching
        /// it.
        /// </summary>
        public void OnExpandClicked()
        {
            ShowExpandedControls = !ShowExpandedControls;
            ExpandButton.IsSelected = ShowExpandedControls;
            ExpandText = ShowExpandedControls
                ? Resources.expanded_text_details
                : Resources.expanded_text_details;
        }
        #endregion

        #region application menu -- user icon
        public void OnMenuUserClicked()
        {
        }
        #endregion

        #region application menu -- connections->open
        /// <summary>
        /// Lets the user pick a connection file. ShowDialog returns a nullable bool, so only an
        /// explicit true proceeds and both cancel and null are ignored.
        /// </summary>
        public void OnMenuConnectionsOpenClicked()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = Resources.menu_connections_open_title,
                FileName = string.Empty,
                DefaultExt = ".present",
                Filter = "ZalbeRa Files (*.present, *.roomlist)|*.present;*.roomlist|Present Files (*.present)|*.present|Room List Files (*.roomlist)|*.roomlist",
                FilterIndex = 0,
                Multiselect = false
            };

            var compelted = dialog.ShowDialog();

            if(compelted == true)
            {
                var filename = dialog.FileName;

                // Parsing runs on a thread-pool worker so the UI thread does not block. A device
                // list, a single device and a failure each go to their own callback below.
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    DeviceConfigs.Open(filename, OnOpenedDeviceList, OnOpenedDevice, OnOpenDroppedFileFailed);
                });
            }
        }
        #endregion

        #region application menu -- connections->connect
        private void ShowConnectDialog()
        {
            _discoverService.Show(ConnectInput, Resources.connect, Resources.enter_a_hostname_or_address);
        }

        /// <summary>
        /// Shows the outline border only when the setting is on, the sender exists and is logged
        /// in, and the border window has been created. It is posted at Background priority with the
        /// currently selected video source.
        /// </summary>
        private void ShowPersistentBorderWindow()
        {
	  	      Log.Info("view",  "ShowPersistentBorderWindow");
            if(IoC.Get<SettingsViewModel>().ShowOutlineBorder)
            {
                if (_sender == null || !_sender.IsLoggedIn)
                    return;

                if (_persistentBorderWindow == null)
                    return;

                if (IoC.Get<SettingsViewModel>().ShowOutlineBorder)
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action<VideoSourceViewModel>(_persistentBorderWindow.ShowPersistentBorderWindow), SelectedVideoSource);
                }
            }
        }

        /// <summary>
        /// Posts the close at Background priority, the same queue the show uses.
        /// </summary>
        private void ClosePersistentBorderWindow()
        {
	  	      Log.Info("view",  "ClosePersistentBorderWindow");
            Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
            {
                _persistentBorderWindow.ClosePersistentBorderWindow();
            }));
        }

        /// <summary>
        /// Variant of the connect dialog that is prefilled with the devices read from the file at
        /// path.
        /// </summary>
        private void ShowConnectDialog(string path, IList<zalbera.app.configs.Device> devices)
        {
            _discoverService.Show(ConnectInput, Resources.connect, Resources.enter_a_hostname_or_address, path, devices);
        }

        public void OnMenuConnectionsDiscoverClicked()
        {
            Log.Info("view", "menu.connections.discover.clicked");

            ShowConnectDialog();
        }
        #endregion

        #region application menu -- connections->disconnect
        /// <summary>
        /// A non-zero _disconnectHandle means a disconnect has already been requested, so further
        /// clicks are only logged. Execute is used here rather than TryExecute, and the handle is
        /// stored and passed to DisconnectFromSender.
        /// </summary>
        public void OnMenuConnectionsLogoutClicked()

        {
            if (_disconnectHandle != 0)
            {
                Log.Info("view", "menu.connections.logout.clicked  IGNORED");
                return;
            }

            Log.Info("view", "menu.connections.logout.clicked");

            _disconnectHandle = _transportsGuard.Execute();

            Queue(new Action<long>(DisconnectFromSender), _disconnectHandle);
        }
        #endregion

        #region application menu -- application->exit
        public void OnMenuExitClicked()
        {
            Log.Info("view", "menu.exit.clicked");

            Shutdown();
        }
        #endregion

        #region application menu -- presentation->remote view
        /// <summary>
        /// Flips remote view on or off, and the property setter carries any side effects.
        /// </summary>
        public void OnMenuRemoteViewClicked()
        {
            IsRemoteViewEnabled = !IsRemoteViewEnabled;
        }
        #endregion

        #region application menu -- help->check for updates
        public void OnMenuCheckForUpdates()
        {
        }
        #endregion

        #region application menu -- help->about
        public void OnMenuAboutClicked()
        {
        }
        #endregion

        #region application menu -- help->restart
        public void OnMenuRestartClicked()
        {
            Restart();
        }
        #endregion

        #region application menu -- help->settings
        /// <summary>
        /// Takes a snapshot of the settings state before the modal dialog so it can be compared
        /// afterwards. Only a confirmed dialog, where result is true, is checked for changes.
        /// </summary>
        public void OnMenuSettingsClicked()
        {
            var model = IoC.Get<SettingsViewModel>();

            var oldSettings = model.State;

            bool? result = ConfirmViewModel.Launch(Resources.settings, model);

            if(result == true)
            {
                var newSettings = model.State;

                // A changed room-list path restarts discovery in search mode with the new path,
                // posted through the Dispatcher.
                if(oldSettings.IsRoomListPathChanged(newSettings))
                {
                    Dispatcher.BeginInvoke(new Action<string>(roompath =>
                    {
                        _discoverService.Start(roompath, DiscoverViewModel.Option.Search);
                    }), model.RoomListPath);
                }
            }
        }
        #endregion

        #region application menu -- utils->diagnostics
        public void OnMenuDiagnosticsClicked()
        {
            DiagnosticsViewModel.Launch();
        }
        #endregion

        #region application menu -- utils->stopwatch
        /// <summary>
        /// Does nothing if there is no main window. Its position and size are cut to whole numbers,
        /// stored in Bounds, and used to find the screen it is on. That screen's working area then
        /// sets the stopwatch size.
        /// </summary>
        public void OnMenuStopwatchClicked()
        {
            Window window = AppWindow;
            if (window == null)
                return;
        
            var bounds = new Rectangle((int)window.Left, (int)window.Top, (int)window.Width, (int)window.Height);

            Bounds = bounds;

            var screen = bounds.WhichScreen().WorkingArea;

            StopwatchViewModel.Launch(new Size(screen.Width, screen.Height));
        }
        #endregion

        #region stop -- key pressed
        /// <summary>
        /// Return or Space on the stop control stops playback only while playing or paused. A
        /// missing context, or event args that are not key args, are ignored.
        /// </summary>
        public void OnStopKeyPressed(ActionExecutionContext context)
        {
            var args = context?.EventArgs as KeyEventArgs;

            if (args == null)
                return;

            switch (args.Key)
            {
                case Key.Return:
                case Key.Space:
                    if (IsPlaying || IsPaused)
                    {
                        OnStopClicked();
                    }
                    break;
            }
        }
        #endregion

        #region play/pause --  key pressed
        /// <summary>
        /// Return or Space triggers play/pause only when connected and in one of the three playback
        /// states.
        /// </summary>
        public void OnPlayPauseKeyPressed(ActionExecutionContext context)
        {
            var args = context?.EventArgs as KeyEventArgs;

            if (args == null)
                return;

            switch (args.Key)
            {
                case Key.Return:
                case Key.Space:
                    if (IsConnected)
                    {
                        if (IsStopped || IsPaused || IsPlaying)
                        {
                            OnPlayPauseClicked();
                        }
                    }
                    break;
            }
        }
        #endregion


        #region mute --  key pressed
        /// <summary>
        /// Return or Space toggles mute, with no state precondition.
        /// </summary>
        public void OnMuteKeyPressed(ActionExecutionContext context)
        {
            var args = context?.EventArgs as KeyEventArgs;

            if (args == null)
                return;

            switch (args.Key)
            {
                case Key.Return:
                case Key.Space:
                    OnMuteClicked();
                    break;
            }
        }
        #endregion

        #region stop button -- clicked
        /// <summary>
        /// Stop is accepted only if the guard hands out a handle. If it does not, the user gets a
        /// busy toast and nothing is queued.
        /// </summary>
        public void OnStopClicked()
        {
	  	      Log.Info("view",  "OnStopClicked");

            long handle;

            if(_transportsGuard.TryExecute(out handle))
            {
                Queue(new Action<long>(StopSender), handle);
            }
            else
            {
                Toast.Add("toast.sender",  Resources.busy);
            }
        }
        #endregion

        #region play-pause button -- clicked
        /// <summary>
        /// With a handle from the guard, an unselected toggle means not playing, so playback starts
        /// at the sender's current screen position. A selected toggle queues a pause instead.
        /// </summary>
        public void OnPlayPauseClicked()
        {
	  	      Log.Info("view",  "OnPlayPauseClicked");

            long handle;

            if(_transportsGuard.TryExecute(out handle))
            {
                if(!PlayPauseToggle.IsSelected)
                {
                    var position = _sender.ScreenPosition;
                    Queue(new Action<long, ScreenPosition>(PlaySender), handle, position);
                    // The return keeps play and pause from both being queued for one click.
                    return;
                }
                Queue(new Action<long>(PauseSender), handle);
            }
            else
            {
                Toast.Add("toast.sender",  Resources.busy);
            }
        }
        #endregion

        #region clear button -- clicked
        public void OnClearClicked()
        {
	  	      Log.Info("view",  "OnClearClicked");
        }
        #endregion

        #region mute button -- clicked
        /// <summary>
        /// A selected mute toggle means audio projection is off. Unmuting while logged in queues
        /// MuteDefaultAudioDevice with true. The volume panel is shown only when unmuted and volume
        /// control is supported. SetAudioProjection receives the inverse of the toggle, so muting
        /// passes false.
        /// </summary>
        public void OnMuteClicked()
        {
            MuteToggle.IsSelected = !MuteToggle.IsSelected;

            Toast.Add("toast.audio.projection", MuteToggle.IsSelected ? Resources.audio_projection_off : Resources.audio_projection_on);

            if (!MuteToggle.IsSelected && IsLoggedIn)
            {
                Queue(new Action<bool>(MuteDefaultAudioDevice), true);
            }
            ShowVolumeControl = !MuteToggle.IsSelected && IsVolumeControlSupported;

            Queue(new Action<bool>(SetAudioProjection), !MuteToggle.IsSelected);
        }
        #endregion

        #region mute button -- mouse enter/leave
        /// <summary>
        /// Hovering the mute icon opens the volume panel only when audio is unmuted and volume
        /// control is supported.
        /// </summary>
        public void OnMuteIconMouseEntered(System.Windows.Input.MouseEventArgs e)
        {
            if (!MuteToggle.IsSelected && IsVolumeControlSupported)
            {
                ShowVolumeControl = true;
            }
        }

        public void OnMuteIconMouseExited(System.Windows.Input.MouseEventArgs e)
        {
            ShowVolumeControl = false;
        }
        #endregion

        #region volume control
        /// <summary>
        /// Keeps the panel open while the pointer is over it, as long as audio is not muted.
        /// </summary>
        public void OnVolumeControlMouseEntered(System.Windows.Input.MouseEventArgs e)
        {
            if (!MuteToggle.IsSelected)
            {
                ShowVolumeControl = true;
            }
        }

        public void OnVolumeControlMouseExited(System.Windows.Input.MouseEventArgs e)
        {
            ShowVolumeControl = false;
        }

        /// <summary>
        /// Raises the level by one VolumeControlStep through SetVolume, and the button below lowers
        /// it the same way.
        /// </summary>
        public void OnVolumeUpClicked()
        {
            SetVolume(VolumeControlLevel + VolumeControlStep);
        }

        public void OnVolumeDownClicked()
        {
            SetVolume(VolumeControlLevel - VolumeControlStep);
        }
        #endregion

        #region drag and drop in files
        public void OnValidateDraggedFiles(DragEventArgs args)
        {
            DeviceConfigs.ValidateDraggedFiles(args);
        }

        /// <summary>
        /// Dropped files go through the same three callbacks as the open-file menu.
        /// </summary>
        public void OnFileDropped(DragEventArgs args)
        {
            DeviceConfigs.FileDropped(args, OnOpenedDeviceList, OnOpenedDevice, OnOpenDroppedFileFailed);
        }


        /// <summary>
        /// An empty device list only logs an error and shows a toast naming the file. A non-empty
        /// list opens the connect dialog through the Dispatcher, because DeviceConfigs.Open is
        /// started from a thread-pool worker.
        /// </summary>
        private void OnOpenedDeviceList(string path, IList<zalbera.app.configs.Device> devices)
        {
            if(devices.Count == 0)
            {
                Log.Error("view", "OnOpenedDeviceList  no devices listed  filename= {0}", path);

                Toast.Add("toast.file.device", string.Format(Resources.msg_no_device_listed_in_file, Path.GetFileName(path)));
            }
            else
            {
                Dispatcher.BeginInvoke(new Action<string, IList<zalbera.app.configs.Device>>(ShowConnectDialog), path, devices);
            }
        }

        /// <summary>
        /// A file with a single device starts presenting right away, using the device's name,
        /// address and code.
        /// </summary>
        private void OnOpenedDevice(string path, zalbera.app.configs.Device device)
        {
            OnPresent(device.Name, device.Address, device.Code);
        }

        private void OnOpenDroppedFileFailed(DeviceConfigs.Result result, string path, string message)
        {
            Log.Error("view", "OnOpenDroppedFileFailed  result= {0}  filename= {1}  message= {2}", result, path, message);

            Toast.Add("toast.file.device", message);
        }
        #endregion

        /// <summary>
        /// Opens a file on a thread-pool worker. When showConnectDialog is true, a failure also
        /// posts the plain connect dialog at ApplicationIdle priority after the error toast, so the
        /// user still has a way to connect.
        /// </summary>
        private void OpenFile(string file, bool showConnectDialog = false)
        {
	  	      Log.Info("view",  "OpenFile  file= {0}",  file);

            ThreadPool.QueueUserWorkItem(_ =>
            {
                var failed = new Action<DeviceConfigs.Result, string, string>((result, path, message) =>
                {
                    OnOpenDroppedFileFailed(result, path, message);

                    if(showConnectDialog)
                    {
                        Dispatcher.BeginInvoke(new Action(ShowConnectDialog), DispatcherPriority.ApplicationIdle);
                    }
                });

                DeviceConfigs.Open(file, OnOpenedDeviceList, OnOpenedDevice, failed);
            });
        }

        /// <summary>
        /// The window is brought forward only if it exists and is not minimized, so a minimized
        /// window stays minimized. The file is opened without the fallback connect dialog.
        /// </summary>
        private void OpenFileRequested(string file)
        {
            Log.Info("view", "ZalbeRa.OpenFileRequested file = {0}", file);

            if ((AppWindow != null) && (AppWindow.WindowState != WindowState.Minimized))
            {
                Log.Info("view", "ZalbeRa.OpenFileRequested, set window foreground");
                DisplayManager.SetForeground(AppWindow);
            }
            OpenFile(file);
        }

        /// <summary>
        /// The URI path is passed as both the display name and the address.
        /// </summary>
        private void OpenScheme(string uriPath, string code)
        {
            OnPresent(uriPath, uriPath, code);
        }

        private void OpenSchemeRequested(string uriPath, string code)
        {
            Log.Info("view", "ZalbeRa.OpenSchemeRequested uriPath = {0}", uriPath);

            if ((AppWindow != null) && (AppWindow.WindowState != WindowState.Minimized))
            {
                Log.Info("view", "ZalbeRa.OpenSchemeRequested, set window foreground");
                DisplayManager.SetForeground(AppWindow);
            }
            OpenScheme(uriPath, code);
        }
        #endregion

    }
}
