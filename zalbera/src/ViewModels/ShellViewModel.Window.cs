/*
 * Keeps the shell window and the local playback speaker in step with the app's own state. On the
 * audio side, the default render endpoint is fetched, its volume notifications are hooked, and
 * mute is written according to whether the endpoint is virtual; mute changes made outside the app
 * are sent back to the presenter. The field _lastMuteDispatch is shared between the writers and
 * the notification handler so that echoes of the app's own writes are dropped. On the window side,
 * files and URI schemes are routed into the connect and present flows, the window is kept inside
 * the working area when it grows, and it is placed at a named corner, raised or refreshed. Work
 * that can arrive off the UI thread is posted through Dispatcher, and view refreshes are debounced
 * through one timer.
 */
using zalbera.app;
using zalbera.app.Settings;
using zalbera.app.configs;
using zalbera.dialogs;
using zalbera.Events;
using zalbera.Navigation;
using zalbera.utilities;
using zalbera.ViewModels;
using zalbera.Views;
using Caliburn.Micro;
using Caliburn.Micro.Toolkit.ComponentModel;
using Crestron.Zalbera.Canvas;
using Crestron.Zalbera.Canvas.messaging.data;
using Crestron.Zalbera.Common.Impl;
using Crestron.Zalbera.Presentation.Core;
using CSharp.Toolkit;
using Microsoft.Win32;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Drawing;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Wpf.Toolkit.Extensions;
using ContentControl = System.Windows.Controls.ContentControl;
using DispatcherTimer = System.Windows.Threading.DispatcherTimer;
using Logger = Crestron.Zalbera.Common.Impl.Logger;

namespace zalbera.ViewModels
{
    public partial class ShellViewModel : ConductorEx<ScreenEx>
        ,IMMNotificationClient
        ,IHandle<INavigationEvent>

        ,IHandle<ToastEvent>
        ,IHandle<AudioDeviceEvent>
        ,IHandle<ConnectionStatusEvent>
        ,IHandle<SenderEvent>
        ,IHandle<CanvasStatusEvent>
        ,IHandle<SessionEvent>
    {
        #region Properties

        /// <summary>
        /// Logs a one-time startup timing once a virtual endpoint becomes the default after
        /// activation has been stamped, then always passes the device on. Example: plugin at 10s,
        /// activation at 12s and default at 15s give activation 2s, default-playback 3s and total
        /// 5s. After _speakerDefaultTimestamp is set, the outer check fails on later calls and
        /// nothing more is logged. A null device returns early, before either step.
        /// </summary>
        void OnPlaybackAudioDeviceSet(MMDevice device)
        {
            if (null == device)
            {
                return;
            }
            // Zero means "not yet measured", so the timing block runs at most once while this
            // field stays non-zero.
            if (_speakerDefaultTimestamp == TimeSpan.Zero)
            {
                if (_speakerActivatedTimestamp != TimeSpan.Zero)
                {
                    if (device.IsVirtualAudioDevice())
                    {
                        TimeSpan utc = TimeSpan.FromTicks(DateTime.Now.Ticks);

                        _speakerDefaultTimestamp = utc;

                        // a is plugin-to-activation, b is activation-to-default and c is the whole
                        // span; b and c both use the same now value because utc was just stored in
                        // _speakerDefaultTimestamp.
                        TimeSpan a = _speakerActivatedTimestamp  - _speakerPluginTimestamp;
                        TimeSpan b = _speakerDefaultTimestamp    - _speakerActivatedTimestamp;
                        TimeSpan c = utc                         - _speakerPluginTimestamp;

                        Logger.Log.Highlight("view", $"conferencing.speaker.timestamp  {{ activation: {a} , default-playback: {b} , total: {c} }}");
                    }
                }
            }
            // Runs whether or not a timestamp was taken, so speaker-change handling does not
            // depend on the timing bookkeeping.
            OnPlaybackSpeakerChanged(device);
        }

        /// <summary>
        /// Returns the default render endpoint for the Multimedia role, or null when there is no
        /// enumerator or any call throws. On success it also records whether the endpoint is
        /// virtual and attaches the volume handler, so callers must later pass the same device to
        /// UnregisterPlaybackAudioDevice.
        /// </summary>
        MMDevice AcquirePlaybackAudioDevice(MMDeviceEnumerator enumerator)
        {
            Logger.Log.Info("audio", "audio.device.playback.acquire.enter");
            try
            {

                if ((null==enumerator))
                {
                    return null;
                }
                MMDevice device = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
                                    // Set before registration so that any notification arriving
                                    // right after hookup sees the right physical/virtual flag.
                                    IsLocalSpeakerVirtual  = device.IsVirtualAudioDevice();
                RegisterPlaybackAudioDevice(device);
                return device;
            }
            catch (Exception ex)
            {
                Logger.Log.Error("audio", "audio.device.playback.acquire.error  EXCEPTION  {0}", ex);
            }
            finally
            {
                Logger.Log.Info("audio", "audio.device.playback.acquire.exit");
            }
            return null;
        }

        /// <summary>
        /// Swaps to the current default endpoint when id names a different device; an equal id is a
        /// no-op. The old device is detached first, then the new one is acquired, reported and
        /// stored. Exceptions are logged and swallowed, so a failure partway can leave
        /// _playbackAudioDevice null.
        /// </summary>
        void ReacquirePlaybackAudioDevice(string id)
        {
            Logger.Log.Info("audio", "audio.device.playback.reacquire.enter");
            try
            {

                MMDeviceEnumerator enumerator = _audioDeviceEnumerator;

                if (null == enumerator)
                {
                    Logger.Log.Warn("audio", "audio.device.playback.reacquire  NO AUDIO ENUMERATOR");
                    return;
                }

                MMDevice currentDevice = _playbackAudioDevice;

                if ((null != currentDevice) && (currentDevice.IsEqual(id)))
                {
                    Logger.Log.Warn("audio", "audio.device.playback.reacquire  NO NEED SAME DEVICE");
                    return;
                }

                // Cleared before the swap, so that the mute writers, which read this field and
                // return on null, do not touch the outgoing device in the meantime.
                _playbackAudioDevice = null;

                string s = currentDevice.Print();
                // Detaching before acquiring keeps the volume handler attached to one endpoint at
                // a time; otherwise both devices would feed
                // OnPlaybackAudioDeviceVolumeNotification.
                UnregisterPlaybackAudioDevice(currentDevice);

                MMDevice device        = AcquirePlaybackAudioDevice(enumerator); ;
                OnPlaybackAudioDeviceSet(device);

                string d = device.Print();
                Logger.Log.Info("audio", $"audio.device.playback.reacquire  \n\t{s}  \n\t==>  {d}");

                // Only now do the mute writers see the new device, and the queued calls below rely
                // on that.
                _playbackAudioDevice = device;

                // When logged in, the app's mute toggle is replayed onto the new device, and audio
                // projection is set to the opposite value, so the new endpoint matches the
                // session.
                if (IsLoggedIn)
                {
                    bool mute = Presenter.MuteToggle.IsSelected;

                    Queue(new Action<bool>(MutePlaybackAudioDevice), mute);
                    Queue(new Action<bool>(SetAudioProjection), !mute);
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error("audio", "audio.device.playback.reacquire.error  EXCEPTION  {0}", ex);
            }
            finally
            {
                Logger.Log.Info("audio", "audio.device.playback.reacquire.exit");
            }
        }

        /// <summary>
        /// Writes mute straight through, with no inversion for virtual devices, and only when the
        /// endpoint's state differs. _lastMuteDispatch is set before the write, so the notification
        /// the write raises matches it and the handler drops it as a duplicate.
        /// </summary>
        void MutePlaybackAudioDeviceExt(bool mute)
        {
            try
            {
                if (!SyncLocalSpeaker)
                {
                    return;
                }

                MMDevice device = _playbackAudioDevice;

                if (null == device)
                {
                    return;
                }
                if (device.AudioEndpointVolume.Mute != mute)
                {
                    Logger.Log.Info("audio", $"MutePlaybackAudioDeviceExt: audio.device.playback.mute  {{ id: {device.ID} , mute: {mute} }}");
                    _lastMuteDispatch = mute;
                    device.AudioEndpointVolume.Mute = mute;
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error("audio", "MutePlaybackAudioDeviceExt: audio.device.playback.mute.error  EXCEPTION  {0}", ex);
            }
        }

        /// <summary>
        /// Maps the app's mute state onto the endpoint. A virtual endpoint gets mute as-is and is
        /// always written. A physical endpoint gets the inverse and is written only when that
        /// inverse is true. Example: physical with mute=false gives set=true, so the speaker is
        /// muted; physical with mute=true gives set=false, and nothing is written, so the speaker
        /// keeps whatever state it had.
        /// </summary>
        void MutePlaybackAudioDevice(bool mute)
        {
            try
            {
                if (!SyncLocalSpeaker)
                {
                    return;
                }

                MMDevice device = _playbackAudioDevice;

                if (null==device)
                {
                    return;
                }
                bool inverse = IsLocalSpeakerVirtual;

                bool set = inverse ? mute : !mute;

                // Apart from the logging, this is the only place where the physical and virtual
                // paths differ in what reaches the device.
                if (inverse || set)
                {
                    if (device.AudioEndpointVolume.Mute != set)
                    {
                        Logger.Log.Info("audio", $"audio.device.playback.mute  {{ id: {device.ID} , mute: {set} }}");
                    }
                    // Recorded on every write, even when the state does not change, so the next
                    // matching notification is treated as the app's own.
                    _lastMuteDispatch = set;
                    device.AudioEndpointVolume.Mute = set;
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error("audio", "audio.device.playback.mute.error  EXCEPTION  {0}", ex);
            }
        }

        /// <summary>
        /// Attaches the volume handler. Each call adds another subscription, so calls must pair
        /// one-to-one with UnregisterPlaybackAudioDevice on the same device; otherwise
        /// notifications are delivered more than once.
        /// </summary>
        void RegisterPlaybackAudioDevice(MMDevice device)
        {
            try
            {
                if (null==device)
                {
                    return;
                }
                device.AudioEndpointVolume.OnVolumeNotification += OnPlaybackAudioDeviceVolumeNotification;
                return;
            }
            catch (Exception ex)
            {
                Logger.Log.Error("audio", "audio.device.playback.register.error  EXCEPTION  {0}", ex);
            }
        }

        /// <summary>
        /// Removes the subscription added by RegisterPlaybackAudioDevice; null is ignored and
        /// exceptions are only logged.
        /// </summary>
        void UnregisterPlaybackAudioDevice(MMDevice device)
        {
            try
            {
                if (null==device)
                {
                    return;
                }
                device.AudioEndpointVolume.OnVolumeNotification -= OnPlaybackAudioDeviceVolumeNotification;
                return;
            }
            catch (Exception ex)
            {
                Logger.Log.Error("audio", "audio.device.playback.unregister.error  EXCEPTION  {0}", ex);
            }
        }

        /// <summary>
        /// Handles endpoint volume and mute changes, including ones made outside the app. A muted
        /// value equal to _lastMuteDispatch is treated as the echo of a write made here and is
        /// ignored; any other value becomes the new baseline. The app toggle is then resynced only
        /// when syncing is on and no disconnect is in progress.
        /// </summary>
        void OnPlaybackAudioDeviceVolumeNotification(AudioVolumeNotificationData data)
        {
            Logger.Log.Info("audio", $"audio.device.playback.volume.changed {{ muted: {data.Muted} , volume: {data.MasterVolume:F2} }}");

            if (_lastMuteDispatch == data.Muted)
            {
                Logger.Log.Info("audio", $"audio.device.playback.volume.changed {{ muted: {data.Muted} , volume: {data.MasterVolume:F2} }} -- Not processing as duplicate");
                return;
            }

            if (_lastMuteDispatch != data.Muted)
            {
                // The baseline is updated before the SyncLocalSpeaker and _disconnecting exits, so
                // a repeat of the same value is dropped even when this call does nothing else.
                _lastMuteDispatch = data.Muted;
            }

            if (!SyncLocalSpeaker)
            {
                return;
            }

            if (_disconnecting)
            {
                return; /* #. Mute State has been written already, Ignore this event */
            }

            bool ismuted = Presenter.MuteToggle.IsSelected;

            // aud: a physical speaker was unmuted while the app is not muted. vid: a virtual
            // endpoint's mute no longer matches the app toggle. Example: virtual, data.Muted=true
            // and app toggle false give vid=true, so the presenter is told about the change.
            bool aud = IsLocalSpeakerPhysical  && !data.Muted && !ismuted;
            bool vid = IsLocalSpeakerVirtual   && (data.Muted != ismuted);

            if (aud || vid)
            {
                Logger.Log.Warn("audio", $"audio.device.playback.volume.changed {{ muted: {data.Muted} , volume: {data.MasterVolume:F2} , is-physical-speaker: {IsLocalSpeakerPhysical} , is-app-muted: {ismuted} , message: \"app mute needs to be sync'd\" }}");

                // Notifications can arrive off the UI thread, so the presenter call is posted to
                // the dispatcher rather than made inline.
                Dispatcher.BeginInvoke(new Action<bool, bool>(Presenter.OnMuteClickedWithData), new object[] { data.Muted, IsLocalSpeakerVirtual } );
            }
        }

        #endregion
        #region File Drop

        /// <summary>
        /// Lets DeviceConfigs decide whether the dragged items are accepted; args is passed through
        /// unchanged.
        /// </summary>
        public void OnValidateDraggedFiles(DragEventArgs args)
        {
            DeviceConfigs.ValidateDraggedFiles(args);
        }

        /// <summary>
        /// DeviceConfigs parses the dropped file and reports back through one of three callbacks: a
        /// device list, a single device, or a failure.
        /// </summary>
        public void OnFileDropped(DragEventArgs args)
        {
            DeviceConfigs.FileDropped(args
                ,OnOpenedDeviceList
                ,OnOpenedDevice
                ,OnOpenDroppedFileFailed
                );
        }

        /// <summary>
        /// An empty list produces a toast and nothing else. Otherwise the connect view opens in
        /// room-list mode. That call is posted to the dispatcher because OpenFile runs this
        /// callback on a thread-pool thread.
        /// </summary>
        void OnOpenedDeviceList(string path, IList<Device> devices)
        {
            if (devices.Count == 0)
            {
                Logger.Log.Error("view", "OnOpenedDeviceList  no devices listed  filename= {0}",path);
                Toast.Add("toast.file.device", string.Format(Properties.Resources.msg_no_device_listed_in_file,System.IO.Path.GetFileName(path)));
                return;
            }
            Dispatcher.BeginInvoke(new Action<string, ConnectViewModel.Option, IList<Device>>(ActivateConnectView)
                                ,path
                                ,ConnectViewModel.Option.OpenRoomList
                                ,devices
                                );
        }

        /// <summary>
        /// A single device is presented at once, using its name, address and code.
        /// </summary>
        void OnOpenedDevice(string path, Device device)
        {
            OnPresent(device.Name, device.Address, device.Code);
        }

        /// <summary>
        /// Failures are logged with the result code and shown as a toast on the same channel as the
        /// empty-list case.
        /// </summary>
        void OnOpenDroppedFileFailed(DeviceConfigs.Result result, string path, string message)
        {
            Logger.Log.Error("view", "OnOpenDroppedFileFailed  result= {0}  filename= {1}  message= {2}",result,path,message);
            Toast.Add("toast.file.device", message);
        }

        /// <summary>
        /// Parsing runs on a thread-pool thread, and its callbacks marshal to the UI themselves.
        /// Unlike a drop, a failed open also falls back to the connect view in search mode, so the
        /// user is not left on the current screen.
        /// </summary>
        void OpenFile(string file)
        {
            Logger.Log.Info("view", "OpenFile  file= {0}", file);

            ThreadPool.QueueUserWorkItem((x) =>
            {
                DeviceConfigs.Open(file
                          , OnOpenedDeviceList
                          , OnOpenedDevice
                          , (r,p,m) =>
                          {
                              OnOpenDroppedFileFailed( r, p, m);
                              Dispatcher.BeginInvoke(new Action(() => ActivateConnectView(null, ConnectViewModel.Option.Search,null)));
                          }
                         );
            });
        }

        #endregion

        #region Scheme

        /// <summary>
        /// Raises the window only when it is not minimized, then opens the file; a minimized window
        /// stays minimized.
        /// </summary>
        void OpenFileRequested(string file)
        {
            Logger.Log.Info("view","ZalbeRa.OpenFileRequested file = {0}", file);


            if (AppWindow != null && AppWindow.WindowState != WindowState.Minimized)
            {
                Logger.Log.Info("view", "ZalbeRa.OpenFileRequested, set window foreground");
                DisplayManager.SetForeground(AppWindow);          
            }

            OpenFile(file); 
        }

        /// <summary>
        /// The URI path serves as both the display name and the address passed to OnPresent.
        /// </summary>
        void OpenScheme(string uriPath, string code)
        {
            OnPresent(uriPath, uriPath, code);
        }

        /// <summary>
        /// Uses the same foreground rule as OpenFileRequested before presenting.
        /// </summary>
        void OpenSchemeRequested(string uriPath, string code)
        {
            Logger.Log.Info("view", "ZalbeRa.OpenSchemeRequested uriPath = {0}, code = {1}", uriPath, code );

        
            if (AppWindow != null && AppWindow.WindowState != WindowState.Minimized)
            {
                Logger.Log.Info("view", "ZalbeRa.OpenSchemeRequested, set window foreground");
                DisplayManager.SetForeground(AppWindow);
            }

            OpenScheme(uriPath, code);
        }

        #endregion

        #region SizeToContent

        /// <summary>
        /// Hooks the window events that keep Bounds current and forwards key-up to the presenter.
        /// Bounds is seeded from the current position and size so it is valid before the first move
        /// or resize. A null window leaves everything unhooked.
        /// </summary>
        void InitializeWindow(Window window)
        {
            Logger.Log.Info("view","Initialize.Window");

            if (window != null)
            {
                window.LocationChanged  += OnWindowLocationChanged;
                window.SizeChanged      += OnWindowSizeChanged;
                window.StateChanged     += (s,e) => RefreshView();
                window.KeyUp            += (s,e) => Presenter.OnKeyUp(e);    

                Bounds                   = new Rectangle((int)window.Left, (int)window.Top, (int)window.Width, (int)window.Height);
            }
        }

        /// <summary>
        /// When the height grows, records the new Bounds and, if needed, moves the window back into
        /// the working area of its screen. Example: working area 0..1040, Top 800 and new height
        /// 400 give a bottom of 1200, beyond 1040; since 400 is less than 1040, Top becomes 640.
        /// When the height shrinks, Top is restored to the last recorded Bounds.Top.
        /// </summary>
        void OnWindowSizeChanged(object sender, SizeChangedEventArgs args)
        {
            var window = (Window)sender;

            if (args.HeightChanged)
            {
                if ((int)args.NewSize.Height > (int)args.PreviousSize.Height)
                {
                    // Set whenever the height grows, whether or not Top is changed below; the next
                    // LocationChanged is then skipped so it cannot overwrite the Bounds just
                    // stored.
                    _ignoreImmediateLocationUpdate = true;

                    var r = new Rectangle((int)window.Left, (int)window.Top, (int)args.NewSize.Width, (int)args.NewSize.Height);

                    Bounds = r;

                    var s = r.WhichScreen();

                    if (r.Top < s.WorkingArea.Top)
                    {
                        window.Top = s.WorkingArea.Top;
                        return;
                    }
                    if (r.Bottom > s.WorkingArea.Bottom)
                    {
                        // A window taller than the working area is left where it is, because no
                        // Top would fit it.
                        if (r.Height < s.WorkingArea.Height)
                        {
                            window.Top = s.WorkingArea.Bottom - r.Height;
                            return;
                        }
                    }
                }
                else
                {
                    window.Top = Bounds.Top;
                }
            }
        }

        /// <summary>
        /// Records Bounds on each real move and schedules a debounced refresh when the window's
        /// screen, matched by device name without regard to case, differs from the last one seen.
        /// The single move following a height increase is skipped through
        /// _ignoreImmediateLocationUpdate.
        /// </summary>
        void OnWindowLocationChanged(object sender, EventArgs args)
        {
            if (_ignoreImmediateLocationUpdate)
            {
                _ignoreImmediateLocationUpdate = false;
                return;
            }

            var window = (Window)sender;
            var r = new Rectangle((int)window.Left, (int)window.Top, (int)window.Width, (int)window.Height);

            Bounds = r;

            var s = r.WhichScreen();

            if (!string.Equals(s.DeviceName, _screenDeviceName, StringComparison.InvariantCultureIgnoreCase))
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background,new Action(RequestRefreshView));
            }
            // Always updated after the comparison, so only the first move onto a new screen
            // triggers a refresh.
            _screenDeviceName = s.DeviceName;
        }

        #endregion

        #region BringAppToForeground

        /// <summary>
        /// Raises and activates the main window on the UI thread. A minimized window is left alone;
        /// otherwise it is restored to Normal first.
        /// </summary>
        void SetAppWindowToForeground()
        {
            Logger.Log.Info("view", "SetAppWindowToForeground");
            if (AppWindow == null)
            {
                return;
            }

            Logger.Log.Info("view", "SetAppWindowToForeground, window state: " + AppWindow.WindowState.ToString());

            if (AppWindow.WindowState == WindowState.Minimized)
            {
                return;
            }

            AppWindow.WindowState = WindowState.Normal;

            // Setting and then clearing topmost leaves the window non-topmost after the sequence,
            // before the foreground and activate calls.
            DisplayManager.SetWindowTopMost(AppWindow);
            DisplayManager.SetWindowNonTopMost(AppWindow);
            DisplayManager.SetForeground(AppWindow);

            AppWindow.Activate();
        }

        /// <summary>
        /// Can be called from any thread; the work is posted at Background priority, so it runs
        /// after pending higher-priority dispatcher work.
        /// </summary>
        public void BringAppToForeground()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(SetAppWindowToForeground));
        }

        #endregion

        #region PersistentBorderViewModel

        void InitializePersistentBorderWindow()
        {          
            Logger.Log.Info("sender","InitializePersistentBorderWindow");
            // Each call replaces the stored border window with a new instance.
            _persistentBorderWindow = new PersistentBorderWindow();
        }

        #endregion 

        #region app window location

        /// <summary>
        /// Manual startup location is what makes the given Top and Left take effect; CanMinimize
        /// prevents maximize and resize while SizeToContent sizes the window to its content.
        /// </summary>
        static void SetAppWindow(Window window, double top, double left, WindowState windowState)
        {
            Logger.Log.Info("view", "SetAppWindow, top = {0}, left = {1}, window state = {2}", top, left, windowState);

            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.SizeToContent = SizeToContent.WidthAndHeight;
            window.ResizeMode = ResizeMode.CanMinimize;
            window.Top = top;
            window.Left = left;
            window.WindowState = windowState;
        }

        static void SetAppWindowToDefaultLocation(Window window)
        {
            Logger.Log.Info("view", "SetAppWindowToDefaultLocation");

            // CenterScreen applies only to where the window first appears, so this call changes
            // nothing for a window that is already placed.
            window.WindowState = WindowState.Normal;
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            window.SizeToContent = SizeToContent.WidthAndHeight;
            window.ResizeMode = ResizeMode.CanMinimize;
        }

        /// <summary>
        /// Minimizes the window but stores centered coordinates, so a restore shows it in the
        /// middle of the work area. Example: work area 1920x1040 and a 400x300 window give left 760
        /// and top 370.
        /// </summary>
        static void SetAppWindowMinimized(Window window)
        {
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.SizeToContent = SizeToContent.WidthAndHeight;
            window.ResizeMode = ResizeMode.CanMinimize;
            window.WindowState = WindowState.Minimized;
            var workingWidth = SystemParameters.WorkArea.Width;
            var workingHeight = SystemParameters.WorkArea.Height;
            var left = workingWidth / 2 - window.Width / 2;
            var top = workingHeight / 2 - window.Height / 2;
            window.Top = top;
            window.Left = left;
        }

        static void SetAppWindowToLowerRight(Window window)
        {
            Logger.Log.Info("view", "SetAppWindowToLowerRight");

            // Uses the rendered ActualWidth and ActualHeight, which are 0 before the first layout
            // pass, so the window must already be laid out for it to sit fully inside the corner.
            // The same applies to the other corner helpers.
            var left = SystemParameters.WorkArea.BottomRight.X - window.ActualWidth;
            var top = SystemParameters.WorkArea.BottomRight.Y - window.ActualHeight;

            Logger.Log.Info("view", "SetAppWindowToLowerRight, width = {0} height = {1}, actual width = {2}, actual height = {3}", window.Width, window.Height, window.ActualWidth, window.ActualHeight);

            var area = SystemParameters.WorkArea;
            Logger.Log.Info("view", "SetAppWindowToLowerRight, top = {0} left ={1}, work area bottomRight Y  = {2}, work area bottomRight X = {3}", top, left, area.BottomRight.Y, area.BottomRight.X);

            SetAppWindow(window, top, left, WindowState.Normal);
        }

        static void SetAppWindowToLowerLeft(Window window)
        {
            Logger.Log.Info("view", "SetAppWindowToLowerLeft");

            var top = SystemParameters.WorkArea.BottomLeft.Y - window.ActualHeight;
            var left = SystemParameters.WorkArea.BottomLeft.X;

            Logger.Log.Info("view", string.Format("SetAppWindowToLowerLeft, width = {0} height = {1}, actual width = {2}, actual height = {3}, " +
                "top = {4}, left ={5}", window.Width, window.Height, window.ActualWidth, window.ActualHeight, top, left));
            var area = SystemParameters.WorkArea;
            Logger.Log.Info("view", "SetAppWindowToLowerLeft,workArea Height = {0} WorkArea Width = {1}, work area bottomLeft Y " +
                " = {2}, work area bottomLeft X = {3}", area.Height, area.Width, area.BottomLeft.Y, area.BottomLeft.X);

            SetAppWindow(window, top, left, WindowState.Normal);
        }

        static void SetAppWindowToUpperLeft(Window window)
        {
            Logger.Log.Info("view", "SetAppWindowToUpperLeft");

            var top = SystemParameters.WorkArea.TopLeft.Y;
            var left = SystemParameters.WorkArea.TopLeft.X;

            Logger.Log.Info("view", string.Format("SetAppWindowToUpperLeft, width = {0} height = {1}, actual width = {2}, actual height = {3}, top = {4}, left ={5}",
                window.Width, window.Height, window.ActualWidth, window.ActualHeight, top, left));
            var area = SystemParameters.WorkArea;
            Logger.Log.Info("view", "SetAppWindowToUpperLeft, workArea Height = {0} workArea Width = {1}, work area topleft" +
                " Y  = {2}, work area topLeft X = {3}", area.Height, area.Width, area.TopLeft.Y, area.TopLeft.X);

            SetAppWindow(window, top, left, WindowState.Normal);
        }

        static void SetAppWindowToUpperRight(Window window)
        {
            Logger.Log.Info("view", "SetAppWindowToUpperRight");

            var top = SystemParameters.WorkArea.TopRight.Y;
            var left = SystemParameters.WorkArea.TopRight.X - window.ActualWidth;

            Logger.Log.Info("view", string.Format("SetAppWindowToUpperRight, width = {0} height = {1}, actual width = {2}, actual height = {3}," +
                " top = {4}, left ={5}", window.Width, window.Height, window.ActualWidth, window.ActualHeight, top, left));
            var area = SystemParameters.WorkArea;
            Logger.Log.Info("view", "SetAppWindowToUpperRight,workArea Height = {0} WorkArea Width = {1}, work area " +
                "topRight Y  = {2}, work area topRight = {3}", area.Height, area.Width, area.TopRight.Y, area.TopRight.X);

            SetAppWindow(window, top, left, WindowState.Normal);
        }

        /// <summary>
        /// Places the main window from a show keyword. The keyword is lowercased first, so only
        /// constants that are themselves lowercase can match. A null window or keyword, or a
        /// keyword that matches nothing, leaves the window unchanged.
        /// </summary>
        public static void ResetAppWindowPosition(string paramShow)
        {
            Logger.Log.Info("view", "ResetAppWindowPosition");

            var appWindow = Application.Current.MainWindow;

            if (appWindow == null || paramShow == null)
            {
                return;
            }

            paramShow = paramShow.ToLower();

            // The default and normal keywords both map to the centered placement.
            if (paramShow == UpdaterViewModel.ShowDefualt || paramShow == UpdaterViewModel.ShowNormal)
            {
                SetAppWindowToDefaultLocation(appWindow);
            }
            else if (paramShow == UpdaterViewModel.ShowMinimized)
            {
                SetAppWindowMinimized(appWindow);
            }
            else if (paramShow == UpdaterViewModel.ShowUpperLeft)
            {
                SetAppWindowToUpperLeft(appWindow);
            }
            else if (paramShow == UpdaterViewModel.ShowUpperRight)
            {
                SetAppWindowToUpperRight(appWindow);
            }
            else if (paramShow == UpdaterViewModel.ShowLowerLeft)
            {
                SetAppWindowToLowerLeft(appWindow);
            }
            else if (paramShow == UpdaterViewModel.ShowLowerRight)
            {
                SetAppWindowToLowerRight(appWindow);
            }

        }

        #endregion

        #region RefreshView

        /// <summary>
        /// Debounces refreshes: each call restarts a 0.65s timer on the UI thread, and only the
        /// last call in a burst refreshes. Example: calls at 0s, 0.3s and 0.5s give one refresh at
        /// about 1.15s. Calls from other threads re-post themselves to the dispatcher first.
        /// </summary>
        void RequestRefreshView()
        {
            if (!(Dispatcher.CheckAccess()))
            {
                Dispatcher.BeginInvoke(new Action(RequestRefreshView));
                return;
            }
            if (_refreshRequest == null)
            {
                // This constructor overload starts the timer right away; the Stop and Start below
                // still restart it, which matters when a timer already exists.
                _refreshRequest = new DispatcherTimer(TimeSpan.FromSeconds(0.65), DispatcherPriority.Background, (s, a) =>
                {
                    _refreshRequest.Stop();
                    // Nulled inside the tick so that the next request builds a fresh timer, rather
                    // than restarting one that has already fired.
                    _refreshRequest = null;
                    RefreshView();

                }, Dispatcher);
            }
            _refreshRequest.Stop();
            _refreshRequest.Start();
        }

        /// <summary>
        /// Invalidates the rendering of the attached view; a view that is missing or is not a
        /// UIElement makes this a no-op.
        /// </summary>
        void RefreshView()
        {
            if ( !(GetView() is UIElement view) )
            {
                return;
            }
            view.InvalidateVisual();
        }

        #endregion

        #region Spinner

        /// <summary>
        /// Posts the change to the UI thread so that it can be called from background callbacks.
        /// </summary>
        void HideSpinner()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Spinner.IsVisible = false;
            }));
        }

        /// <summary>
        /// Posted to the dispatcher for the same reason as HideSpinner; the message is captured
        /// when the call is made.
        /// </summary>
        void SetSpinnerMessage(string message)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Spinner.Message = message;
            }));
        }

        #endregion

        #region Menu

        public bool IsBackButtonVisible
        {
            get      { return _isBackButtonVisible; }
            // UpdateProperty calls the change callback, which then raises PropertyChanged for this
            // property.
            set      { base.UpdateProperty(ref _isBackButtonVisible, value, IsBackButtonVisibleChanged); }
        }

        void IsBackButtonVisibleChanged(bool arg1, bool arg2)
        {
            NotifyOfPropertyChange("IsBackButtonVisible");
        }

        /// <summary>
        /// Navigation back is handled by whoever receives the published event, not by this view
        /// model.
        /// </summary>
        public void OnBackClicked()
        {
            PublishNavigateBackRequestedEvent();
        }

        /// <summary>
        /// The menu captions below are read from the localized resources on each get; only
        /// MenuConnectionsDiscover keeps a backing field and can be set.
        /// </summary>
        public string                MenuConnections
        {
            get      { return zalbera.Properties.Resources.menu_connections; }
        }

        public string                MenuConnectionsOpen
        {
            get      { return  zalbera.Properties.Resources.menu_open; }
        }

        /// <summary>
        /// Settable unlike its siblings, so its caption can change at run time and bound views
        /// update through UpdateProperty.
        /// </summary>
        public string                MenuConnectionsDiscover
        {
            get      { return  _menuConnectionsDiscover; }
            set      { base.UpdateProperty(ref _menuConnectionsDiscover, value, "MenuConnectionsDiscover"); }
        }

        public string                MenuConnectionsLogout
        {
            get      { return  zalbera.Properties.Resources.menu_log_out; }
        }

        public string                MenuConnectionsRestart
        {
            get      { return  zalbera.Properties.Resources.menu_restart; }
        }

        public string                MenuConnectionsExit
        {
            get      { return  zalbera.Properties.Resources.menu_exit; }
        }

        public string                MenuOptions
        {
            get      { return  zalbera.Properties.Resources.menu_options; }
        }

        public string                MenuOptionsUser
        {
            get      { return  zalbera.Properties.Resources.menu_user; }
        }

        public string                MenuOptionsVideoSource
        {
            get      { return  zalbera.Properties.Resources.menu_video_source; }
        }

        public string                MenuOptionsScreenPosition
        {
            get      { return zalbera.Properties.Resources.menu_screen_position; }
        }

        public string                MenuHelp
        {
            get      { return  zalbera.Properties.Resources.menu_help; }
        }

        public string                MenuSettings
        {
            get      { return  zalbera.Properties.Resources.menu_settings; }
        }

        public string                MenuDiagnostics
        {
            get      { return  zalbera.Properties.Resources.menu_diagnostics; }
        }

        public string                MenuStopwatch
        {
            get      { return zalbera.Properties.Resources.menu_stopwatch; }
        }

        public string                MenuHelpUpdate
        {
            get      { return  zalbera.Properties.Resources.menu_check_for_update; }
        }

        public string                MenuHelpAbout
        {
            get      { return  zalbera.Properties.Resources.about_crestron_zalbera; }
        }

        public string                MenuTermsOfUse
        {
            get      { return  zalbera.Properties.Resources.AM22_Terms_Of_Use_Menu_Name; }
        }

        public string                MenuPrivacyStatement
        {
            get      { return  zalbera.Properties.Resources.AM22_Privacy_Statement_Menu_Name; }
        }

        public string                MenuSessionDelegation
        {
            get      { return  zalbera.Properties.Resources.AM22_Session_Delegation; }
        }
    
        #endregion

        #region Session Delegation
   
        public bool                 ShowTestSession
        {
            // Hard-wired to false, so any binding on this property always hides the test-session
            // item.
            get      { return  false; }
        }

        public bool                 TestSessionMenuIsEnabled
        {
            get      { return  IsDeveloperMode ;  }
        }

        /// <summary>
        /// Builds a request locally with the current user name and a fresh GUID as its transaction
        /// id, then shows the approval view. The approve and deny actions both capture the same
        /// args, so whichever is chosen acts on this one request.
        /// </summary>
        public void                 OnTestSessionPresentationRequest()
        {
            var settings = Caliburn.Micro.IoC.Get<zalbera.app.Settings.Settings>();

            CanvasRequestEventArgs args = new CanvasRequestEventArgs()
            {
                ReceiverStateId = "receiverStateId",
                Request = new CanvasRequest()
                {
                    RequestBy = settings.UserName,
                    TransactionId = System.Guid.NewGuid().ToString()
                }
            };


            ActivatePresentationRequestView (args.Request.RequestBy, new Action(()        => CanvasPresentationRequestDeny( args))
                                                                   , new Action(()       => CanvasPresentationRequestApprove(args))
            );
        }

        #endregion

        #region OnMenuUserClicked

        /// <summary>
        /// Opens the user-name view directly, with no checks or state changes.
        /// </summary>
        public void OnMenuUserClicked()
        {
           ActivateUserNameView();
        }
    #endregion
}
}
