/*
 * Drives the sender's video source, the extended virtual display, display hint overlays, the
 * elapsed-time clock, shutdown and restart cleanup, main-window placement and local audio device
 * setup for the app view model. A selection change goes from OnSelectedVideoSource through a
 * Background dispatcher call to SetVideoSource. That either creates and attaches the extended
 * display or passes the source to SetSenderVideoSource, which allows one request in flight and
 * keeps only the newest pending one, replayed from the completion or failure callbacks on the UI
 * thread. Shutdown and Restart both go through CleanupRequested, a state machine guarded by
 * _cleanupSync. It runs resource cleanup on the thread pool and finishes in CompleteCleanup when
 * the sender closes or a 15-second timer fires. CompleteCleanup runs a continuation at most once.
 */
using zalbera.app;
using zalbera.services;
using zalbera.services.definitions;
using zalbera.services.properties;
using zalbera.utilities;
using CSharp.Toolkit.Base;
using CSharp.Toolkit.Extensions;
using CSharp.Toolkit.Logging;
using CSharp.Toolkit.Popups;
using CSharp.Toolkit.TimeoutTimer;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Wpf.Toolkit.Extensions;
using IoC = Caliburn.Micro.IoC;
using Log = CSharp.Toolkit.Logging.Log;

namespace zalbera
{
    using zalbera.ViewModels;
    using Properties;
    using System.Collections.Generic;
    using System.Windows.Forms;

    public partial class AppViewModel : IMMNotificationClient
    {
        /// <summary>
        /// Only the first selected source counts, because the loop breaks on it. An extended source
        /// sets isExtendedSelected. Any other source writes its path only if an active display has
        /// the same MonitorPath. When the list is empty or nothing is selected, both ref arguments
        /// keep the caller's values.
        /// </summary>
        private void GetSelectedVideoSource(IEnumerable<utilities.ExtendedDisplayMgr.ActiveDisplay> activeDisplayList, ref string selectedMonitorPath, ref bool isExtendedSelected)
        {
            if (VideoSources.Count > 0)
            {

                foreach (var source in VideoSources)
                {
                    if (source.IsSelected)
                    {
                        if (source.IsExtended)
                        {
                            Log.Info("video", "GetSelectedVideoSource: extended display selected");
                            isExtendedSelected = true;
                            break;
                        }
                        else if (activeDisplayList.Any(ac => ac.MonitorPath == source.MonitorDevicePath))
                        {
                            selectedMonitorPath = source.MonitorDevicePath;
                            Log.Info("video", "GetSelectedVideoSource: selected display path: {0}", selectedMonitorPath);
                        }
                        // The loop also stops when the selected monitor is not active, so
                        // selectedMonitorPath keeps the caller's value in that case.
                        break;
                    }
                }
                
            }
        }

        private void OnMaxMonitorsChanged()
        {
            var settings = IoC.Get<SettingsViewModel>();
            Log.Info("video", "OnMaxMonitorsChanged  max monitors set= {0}", settings.MaxMonitorsSupported);
            // Background priority lets UpdateSelectedVideoSources run after work already queued on
            // the dispatcher, not inside the settings change.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(UpdateSelectedVideoSources));
        }

        private void OnExtendedDisplayPositionChanged()
        {
            var settings = IoC.Get<SettingsViewModel>();
            Log.Info("video", "OnExtendedExtendedPositionChanged  display position= {0}", settings.ExtendedDisplayPos);
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(UpdateExtendedDisplayPosition));
        }

        private void UpdateExtendedDisplayPosition()
        {
            var settings = IoC.Get<SettingsViewModel>();
            Log.Info("video", "UpdateExtendedDisplayPosition  extended display position= {0}", settings.ExtendedDisplayPos);
            // There is nothing to reposition when no extended display is attached.
            if (!DisplayManager.IsExtendDisplayAttached)
            {
                return;
            }
            DisplayManager.ChangeExtendedDisplayPosition();
        }

        /// <summary>
        /// Moves the IsSelected flag from the old source to the new one. The toast appears only
        /// when switching between two different non-null sources, so a first selection from null is
        /// silent. The new source, which may be null, is passed to SetVideoSource later at
        /// Background priority, and SetVideoSource ignores null.
        /// </summary>
        private void OnSelectedVideoSource(VideoSourceViewModel old, VideoSourceViewModel @new)
        {
            if (null != old)
            {
                old.IsSelected = false;
            }

            if (null != @new)
            {
                @new.IsSelected = true;
                
                if (null != old && @new != old)
                {
                    Toast.Add("toast.video.source", string.Format(Resources.msg_switched_to, @new.SourceName.ToLower()));
                }
            }

            NotifyOfPropertyChange("SelectedVideoSource");
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action<VideoSourceViewModel>(SetVideoSource), @new);
        }

        private void SetSenderVideoSource(ZalbeRaService sender, VideoSourceViewModel source)
        {
            // Serializes sender requests. While one is in flight, a new request only overwrites
            // _videoSourceRequest. If A is in flight and B and then C arrive, B is dropped and
            // only C is sent once A completes or fails.
            lock (_videoSourceSync)
            {
                if (_videoSourceInProgress)
                {
                    _videoSourceRequest = source;
                }
                else
                {
                    // The source list stays locked from here until the completion or failure
                    // callback clears IsVideoSourcesLocked.
                    IsVideoSourcesLocked = true;
                   
                    _videoSourceRequest = null;
                    _videoSourceInProgress = true;

                    Log.Info("video", "SetSenderVideoSource  device= {0}  view= {1}  display= {2}", source.DeviceName, source.SourceNameView, source.Display);
                    sender.SetVideoSource(source.Display, OnSetSenderVideoSourceCompleted, OnSetSenderVideoSourceFailed);
                }
            }
        }

        /// <summary>
        /// The sender may call back on another thread, so the method re-posts itself with the same
        /// arguments to the dispatcher and does its work only on the UI thread.
        /// </summary>
        private void OnSetSenderVideoSourceCompleted(ZalbeRaService sender, VideoSource old, VideoSource @new)
        {
            Log.Info("video", "OnSetSenderVideoSourceCompleted  COMPLETE  display= {0}", @new);
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action<ZalbeRaService, VideoSource, VideoSource>(OnSetSenderVideoSourceCompleted), sender, old, @new);
                return;
            }

            IsVideoSourcesLocked = false;
            _videoSourceInProgress = false;

            // A pending request is sent now. SetSenderVideoSource clears _videoSourceRequest
            // before sending, so each pending request is replayed only once.
            if (null != _videoSourceRequest)
            {
                SetSenderVideoSource(sender, _videoSourceRequest);
            }

            ShowPersistentBorderWindow();
        }

        /// <summary>
        /// Same UI-thread marshalling, unlocking and replay of the pending request as on
        /// completion, but the persistent border window is not shown.
        /// </summary>
        private void OnSetSenderVideoSourceFailed(ZalbeRaService sender, ErrorCode code, string message, VideoSource value)
        {
            Log.Info("video", "OnSetSenderVideoSourceFailed  FAILED  display= {0}  code= {1}  message= {2}", value, code, message);
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action<ZalbeRaService, ErrorCode, string, VideoSource>(OnSetSenderVideoSourceFailed), sender, code, message, value);
                return;
            }

            IsVideoSourcesLocked = false;
            _videoSourceInProgress = false;

            if (null != _videoSourceRequest)
            {
                SetSenderVideoSource(sender, _videoSourceRequest);
            }
        }

        /// <summary>
        /// Returns early when there is no sender or no source. Non-extended sources go straight to
        /// the sender, and the displays are then rechecked for removed monitors.
        /// </summary>
        private void SetVideoSource(VideoSourceViewModel source)
        {
            if (null == _sender || null == source)
            {
                return;
            }

            Log.Info("video", "SetVideoSource");
            if (source.IsExtended)
            {
                if (SetExtendedVideoSource(source))
                {
                    return;
                }

                // Reached only when SetExtendedVideoSource returned false, because the extended
                // display was unsupported, could not be created or attached, or was not among the
                // active displays.
                source = VideoSources.FirstOrDefault(v => v.IsPrimary);
                if (null != source)
                {
                    // if the extended display could not be set up, fall back to the primary display
                    SelectedVideoSource = source;
                }
                else
                {
                    Log.Error("video", "SetVideoSource  FAILED to find primary");
                }
            }
            else
            {
                SetSenderVideoSource(_sender, source);
                CheckVideoSourceAddedOrRemoved();
            }
        }

        /// <summary>
        /// A source counts as removed when no active display has a SourceDisplayName equal to its
        /// DeviceName. Extended sources are skipped. The loop stops at the first removed source, so
        /// one call raises at most one toast and one UpdateSelectedVideoSources.
        /// </summary>
        private void CheckVideoSourceAddedOrRemoved()
        {
            Log.Info("video", "CheckVideoSourceAddedOrRemoved");
            var displays = DisplayManager.ActiveDisplays;
            foreach(var source in VideoSources)
            {
                if (!displays.Any(d => d.SourceDisplayName == source.DeviceName) && !source.IsExtended)
                {
                    Log.Info("video","CheckVideoSourceAddedOrRemoved - source changed");
                    Toast.Add("toast.sender", string.Format(Resources.video_source_removed, source.SourceName));
                    UpdateSelectedVideoSources();
                    break;
                }
            }
        }
        
        /// <summary>
        /// Returns true only after a request was handed to the sender. Returns false when extended
        /// desktops are unsupported, when creating or attaching fails, or when no active display is
        /// marked extended even after attaching.
        /// </summary>
        private bool SetExtendedVideoSource(VideoSourceViewModel source)
        {
            Log.Info("video", @"SetExtendedVideoSource: source: {0}", source.Display);
            if (!DisplayManager.SupportsExtendedDisplay)
            {
                Log.Error("video", @"SetExtendedVideoSource: ERROR: extended desktop is not supported");
                return false;
            }
            
            // check if attached display is active

            if (!DisplayManager.IsExtendDisplayAttached || !DisplayManager.ActiveDisplays.Any(activeDisplay => activeDisplay.IsExtendedDisplay))
            {
                // This branch also runs when an extended display is attached but not active, so it
                // is detached before a new one is created and attached with its preferred setting.
                DisplayManager.DetachExtendedDisplay();
                Log.Info("video", @"SetExtendedVideoSource: create and attach extended video source)");
                if (!DisplayManager.CreateExtendedDisplay())
                {
                    Log.Error("video", @"SetExtendedVideoSource: failed to create extended display)");
                    return false;
                }

                utilities.ExtendedDisplayMgr.ExtendedDisplay extendedDisplay = DisplayManager.ExtendedDisplay;
                if (!DisplayManager.AttachExtendedDesktop(extendedDisplay.DisplayName, extendedDisplay.PreferredSetting))
                {
                    Log.Error("video", @"SetExtendedVideoSource: failed to attach extended display)");
                    return false;
                }
            }
            var activeDisplays = DisplayManager.ActiveDisplays;
            foreach (var display in activeDisplays)
            {
                if (display.IsExtendedDisplay)
                {
                    Log.Info("video", @"SetExtendedVideoSource: set source: {0}", display.SourceDisplayName);
                    // The first active extended display supplies the display value, derived from
                    // its source name, and it overwrites Display on the view model passed in.
                    source.Display = VideoSourceViewModel.ExtractDisplay(display.SourceDisplayName);
                    SetSenderVideoSource(_sender, source);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        ///     Shows the display identification hints on every screen.
        /// </summary>
        public void OnDisplayHintsClicked()
        {
            // Hint models come from every screen and are sorted with the same SortVideoSources
            // comparer as the known sources. Known sources are numbered 1..n in that order. Each
            // hint then copies the Id of the first ordered source that has its DeviceName or is
            // extended. For example, with sorted sources X and Y numbered 1 and 2, the hint for
            // Y's screen shows 2, unless an extended source comes before Y. Hints with no such
            // source keep their constructed Id.
            var sourceViewSorter = new ComparerMethod<VideoSourceViewModel> {Comparer = SortVideoSources};
            var hintedSources = Screen.AllScreens.Select(x => new VideoSourceViewModel(x)).ToList();

            hintedSources.Sort(sourceViewSorter);

            Log.Info("video","OnDisplayHintsClicked  video sources count: {0}", VideoSources.Count);
            if (VideoSources.Count > 0)
            {
                // Sorting a copy keeps the order of the bound VideoSources collection unchanged.
                // The Id values are still written onto the shared source objects.
                var orderedSources = VideoSources.Select(s => s).ToList();
                orderedSources.Sort(sourceViewSorter);

                foreach (var source in orderedSources.Each())
                {
                    source.Value.Id = source.Index + 1;
                }

                foreach (var source in hintedSources.Each())
                {
                    var s = source.Value;
                    var i = orderedSources.FirstOrDefault(vs => vs.DeviceName == s.DeviceName || vs.IsExtended);
                    if (null != i)
                    {
                        s.Id = i.Id;
                    }
                }
            }
            else
            {
                // With no known sources, hints are numbered by sorted screen position alone.
                foreach (var source in hintedSources.Each())
                {
                    source.Value.Id = source.Index + 1;
                }
            }

            VideoSourceViewModel.Show(hintedSources);
        }

        private void InitializeClock()
        {
            InitializationMessage = Properties.Resources.initializing_clock;

            // This DispatcherTimer constructor starts the timer, so it is stopped right away. It
            // ticks every 500 ms at ApplicationIdle priority only once started elsewhere.
            _updateClock = new DispatcherTimer(
                TimeSpan.FromMilliseconds(500),
                DispatcherPriority.ApplicationIdle,
                (s, e) => OnUpdateClock(),
                Dispatcher);

            _updateClock.Stop();

            _clock.Stop();

            // One update right away keeps the clock fields filled even before the timer runs.
            OnUpdateClock();
        }

        private void OnUpdateClock()
        {
            var elapsed = _clock.Elapsed;

            var second = elapsed.Seconds;
            ClockSecond = second.ToString("00");

            var minute = elapsed.Minutes;
            ClockMinute = minute.ToString("00");

            // Hours come from TotalHours, not the Hours component, so they do not wrap at 24. An
            // elapsed time of 1 day 2 h 5 min 9 s shows 26:05:09. The "00" format pads but does
            // not truncate, so 100 hours shows three digits.
            var hour = (int) Math.Floor(elapsed.TotalHours);
            ClockHour = hour.ToString("00");

            StatusClock = $"{ClockHour}:{ClockMinute}:{ClockSecond}";
        }

        /// <summary>
        /// While the updater is updating or checking, the method shows a toast and returns without
        /// calling the callback. Until cleanup has completed, it starts Shutdown and answers false.
        /// Only after CleanupCompleted does the base class decide.
        /// </summary>
        public override void CanClose(Action<bool> callback)
        {
            Log.Info("view", "CanClose  cleanup state= {0}", _cleanupState);
            var updater = IoC.Get<UpdaterViewModel>();
            if (null != updater)
            {
                if (updater.IsUpdating || updater.IsCheckingForUpdates)
                {
                    Toast.Add("toast.update", "Updating please wait");
                    return;
                }
            }

            if (_cleanupState != CleanupState.CleanupCompleted)
            {
                Shutdown();
                callback?.Invoke(false);
            }
            else
            {
                base.CanClose(callback);
            }
        }

        private void Restart()
        {
            Log.Info("view", "Restart");
            // The toast is skipped when the app is already closing.
            if (!IsClosing)
            {
                Toast.Add("toast.exit", Properties.Resources.msg_restarting);
            }
            // After cleanup, a Background action launches a new process with the "restart"
            // argument. It then synchronously runs CanClose, which reaches the base class because
            // cleanup has completed, and calls TryClose whatever the answer is.
            CleanupRequested(() =>
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    Process.Executable.Restart(arguments: "restart");
                    Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => CanClose(yes => TryClose())));
                }));
            });

            // The border window closes right away and does not wait for cleanup.
            ClosePersistentBorderWindow();
        }
        
        public void Shutdown()
        {
            Log.Info("view", "ZalbeRa.Shutdown");
            if (!IsClosing)
            {
                Toast.Add("toast.exit", Properties.Resources.msg_closing);
            }

            // Before detaching, the extended display's current position is refreshed and saved to
            // settings only when it differs, so the next session can restore it.
            if (DisplayManager.IsExtendDisplayAttached)
            {
                DisplayManager.UpdateExtendedDisplayPosition();
                var extendedDisplayPosition = DisplayManager.ExtendedDisplayPosition;
                var settings = IoC.Get<SettingsViewModel>();
                if (settings.ExtendedDisplayPos != extendedDisplayPosition)
                {
                    Log.Info("view", "ZalbeRa.Shutdown: save extended display position, position = {0}", extendedDisplayPosition);
                    settings.ExtendedDisplayPos = extendedDisplayPosition;
                }
                DisplayManager.DetachExtendedDisplay();
            }
            // The shutdown request is posted to the dispatcher at Background priority because the
            // continuation may run on a thread-pool, timer or sender callback thread.
            CleanupRequested(() => Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(RequestShutdown)));
            ClosePersistentBorderWindow();
        }

        /// <summary>
        /// Cleanup starts only from Preparing. It cancels the property pacers, moves to
        /// CleanupRequested, arms a timeout, then runs the remaining steps. A repeat call does
        /// nothing once cleanup has completed. Otherwise it decrements _cleanupRetriesAllowed and
        /// forces completion with its own continuation once the count is no longer positive. With a
        /// count of 2, the first repeat leaves 1 and returns, and the second reaches 0 and
        /// completes, so the first continuation never runs.
        /// </summary>
        private void CleanupRequested(Action onCleanupCompleted)
        {
            Log.Info("view", "CleanupRequested  cleanup state= {0}", _cleanupState);
            lock (_cleanupSync)
            {
                if (CleanupState.Preparing != _cleanupState)
                {
                    if (CleanupState.CleanupCompleted == _cleanupState)
                    {
                        return;
                    }

                    _cleanupRetriesAllowed--;
                    if (_cleanupRetriesAllowed > 0)
                    {
                        return;
                    }

                    Log.Info("view", "CleanupRequested  too many retries, end cleanup");
                    CompleteCleanup(onCleanupCompleted);
                    return;
                }

                {
                    _senderVolumePropertyPacer?.Cancel();
                    _senderQualityPropertyPacer?.Cancel();
                    _senderFpsPropertyPacer?.Cancel();

                    _cleanupState = CleanupState.CleanupRequested;

                    // The continuation is passed as the timer state. A period of -1 ms disables
                    // repetition, so the timer fires once after 15 seconds and forces completion
                    // if the sender never reports back.
                    _cleanupTimeout = new System.Threading.Timer(
                        s => CleanupTimedout((Action) s),
                        onCleanupCompleted,
                        TimeSpan.FromSeconds(15),
                        TimeSpan.FromMilliseconds(-1));
                }
            }

            // These steps run outside the lock and only for the call that began cleanup. Resource
            // cleanup continues on the thread pool.
            UnregisterSystemEvents();
            CleanupClock();
            ThreadPool.QueueUserWorkItem(a => CleanupResources((Action)a), onCleanupCompleted);
        }

        private void CleanupTimedout(Action onCleanupCompleted)
        {
            Log.Info("view", "CleanupTimedout");
            CompleteCleanup(onCleanupCompleted);
        }

        /// <summary>
        /// The state check and the change to CleanupCompleted happen together under the lock, so
        /// only the first of the timer, sender callback or retry path invokes a continuation. It
        /// runs outside the lock on whichever thread got there first, and the timeout timer is
        /// disposed afterwards.
        /// </summary>
        private void CompleteCleanup(Action onCleanupCompleted)
        {
            Log.Info("view", "CompleteCleanup");
            lock (_cleanupSync)
            {
                if (_cleanupState == CleanupState.CleanupCompleted)
                {
                    return;
                }
                _cleanupState = CleanupState.CleanupCompleted;
            }

            onCleanupCompleted?.Invoke();

            if (null != _cleanupTimeout)
            {
                _cleanupTimeout.Dispose();
                _cleanupTimeout = null;
            }
        }

        private void CleanupResources(Action onCleanupCompleted)
        {
            Log.Info("view", "CleanupExecution");
            lock (_cleanupSync)
            {
                // The timeout or a forced retry may already have completed cleanup, and then no
                // resources are touched.
                if (_cleanupState != CleanupState.CleanupRequested)
                {
                    return;
                }
            }
            // Taskbar and IPC failures are swallowed so they cannot stop the sender from closing.
            // Only the sender path leads to completion.
            CleanupTaskbarIcon();
            CleanupIpc();
            CleanupSender(onCleanupCompleted);
        }

        /// <summary>
        /// Exceptions are ignored so that hiding or disposing the tray icon cannot stop the later
        /// cleanup steps.
        /// </summary>
        private void CleanupTaskbarIcon()
        {
            try
            {
                TaskbarIcon.Show = false;
                TaskbarIcon.Dispose();
            }
            catch
            {
            }
        }
        
        /// <summary>
        /// A failure to close the messaging channel is ignored so that cleanup goes on to the
        /// sender.
        /// </summary>
        private void CleanupIpc()
        {
            try
            {
                Log.Info("view", "CleanupIpc");
                var messaging = IoC.Get<InterProcessMessaging>();
                messaging.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs on the thread that called CleanupRequested. The timer field is cleared, so a later
        /// call returns early.
        /// </summary>
        private void CleanupClock()
        {
            Log.Info("view", "CleanupClock");
            try
            {
                if (null == _updateClock)
                {
                    return;
                }

                _updateClock.Stop();
                _updateClock = null;
            }
            catch
            {
            }
        }

        /// <summary>
        /// With no sender, or when starting disconnect or close throws, nothing completes here and
        /// completion is left to the 15-second timeout. A logged-in sender is disconnected first.
        /// Close runs whether the disconnect succeeds or fails, and both results of close lead to
        /// CleanupSenderCompleted.
        /// </summary>
        private void CleanupSender(Action onCleanupCompleted)
        {
            Log.Info("view", "CleanupSender");
            if (null == _sender)
            {
                return;
            }

            try
            {
                Action<ZalbeRaService> close = sender => sender.Close(
                    s => CleanupSenderCompleted(onCleanupCompleted),
                    (s, c, m) => CleanupSenderCompleted(onCleanupCompleted));

                if (_sender.IsLoggedIn)
                {
                    _sender.Disconnect(
                        s => close(s),
                        (s, c, m) => close(s));
                }
                else
                {
                    close(_sender);
                }
            }
            catch
            {
            }
        }

        private void CleanupSenderCompleted(Action onCleanupCompleted)
        {
            Log.Info("view", "CleanupSenderCompleted");
            // Audio is restored before the continuation runs, so shutdown or restart happens after
            // the speaker state has been reset.
            CleanupLocalAudio();
            CompleteCleanup(onCleanupCompleted);
        }

        private void CleanupLocalAudio()
        {
            Log.Info("audio", "CleanupLocalAudio");
            try
            {
                var settings = IoC.Get<SettingsViewModel>();

                // The fields are nulled before use, so other code sees no device while teardown
                // runs. The enumerator is disposed at the end of the block, after its notification
                // callback is unregistered.
                using (var enumerator = _audioDeviceEnumerator)
                {
                    _audioDeviceEnumerator = null;
                    enumerator?.UnregisterEndpointNotificationCallback(this);

                    var audioDevice = _masterAudioDevice;
                    _masterAudioDevice = null;

                    Unregister(audioDevice);
                    // The speaker is unmuted only when the setting asks for it and the device was
                    // unmuted at startup. A speaker muted during the session is unmuted on exit,
                    // and one muted at startup is left alone.
                    if (null != audioDevice && settings.RestoreLocalSpeaker && _muteStatusOnStartup != true)
                    {
                        audioDevice.AudioEndpointVolume.Mute = _muteStatusOnStartup;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("audio", "CleanupLocalAudio  EXCEPTION  {0}", e);
            }
        }

        /// <summary>
        /// Only height changes are handled. When the window grows, Bounds takes the new size at the
        /// current position, and the window is kept inside the screen's working area. If the window
        /// sits above the area's top, it moves down to it. If its bottom passes the area's bottom,
        /// it moves up only when it fits: in an area from 0 to 1040, a window at top 900 growing to
        /// 300 high ends at top 740. When the window shrinks, its top returns to the stored Bounds.
        /// </summary>
        private void OnWindowSizeChanged(object sender, SizeChangedEventArgs args)
        {
            var window = (Window)sender;
            if (args.HeightChanged)
            {
                if ((int) args.NewSize.Height > (int) args.PreviousSize.Height)
                {
                    // Because we move the window, adjust the boundaries only.
                    _ignoreImmediateLocationUpdate = true;
                    var bounds = new Rectangle((int) window.Left, (int) window.Top, (int) args.NewSize.Width, (int) args.NewSize.Height);
                    Bounds = bounds;

                    var screen = bounds.WhichScreen();
                    if (bounds.Top < screen.WorkingArea.Top)
                    {
                        window.Top = screen.WorkingArea.Top;
                    }
                    else if (bounds.Bottom > screen.WorkingArea.Bottom)
                    {
                        if (bounds.Height < screen.WorkingArea.Height)
                        {
                            window.Top = screen.WorkingArea.Bottom - bounds.Height;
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
        /// A location change right after a handled growth is skipped once. Otherwise Bounds is
        /// updated, and a move to a screen with another device name, compared case-insensitively,
        /// queues a view refresh before the new screen name is recorded.
        /// </summary>
        private void OnWindowLocationChanged(object sender, EventArgs args)
        {
            if (_ignoreImmediateLocationUpdate)
            {
                _ignoreImmediateLocationUpdate = false;
                return;
            }

            var window = (Window) sender;

            var bounds = new Rectangle((int) window.Left, (int) window.Top, (int) window.Width, (int) window.Height);
            Bounds = bounds;

            var screen = bounds.WhichScreen();

            if (!string.Equals(screen.DeviceName, _screenDeviceName, StringComparison.InvariantCultureIgnoreCase))
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(RequestRefreshView));
            }

            _screenDeviceName = screen.DeviceName;
        }
        
        /// <summary>
        /// Creates the enumerator, logs every endpoint on the thread pool, and registers this
        /// object for endpoint notifications. It then takes the default device and records its mute
        /// state, which is false when no device was found. An exception is only logged, and fields
        /// set before it keep their values.
        /// </summary>
        private void InitializeAudioSources()
        {
            try
            {
                InitializationMessage = Properties.Resources.initializing_volume_control;

                Log.Info("audio", "Initialize.Audio.Sources");
                _audioDeviceEnumerator = new MMDeviceEnumerator();

                this.PrintAudioSources();
                _audioDeviceEnumerator.RegisterEndpointNotificationCallback(this);
                
                _masterAudioDevice = AcquireDefaultAudioDevice(_audioDeviceEnumerator);

                var audioDeviceId = (null != _masterAudioDevice) ? _masterAudioDevice.ID : "<UNKNOWN>";
                Log.Info("audio", "AcquireDefaultAudioDevice  {0}", audioDeviceId);

                _muteStatusOnStartup = _masterAudioDevice != null && this._masterAudioDevice.AudioEndpointVolume.Mute;
            }
            catch (Exception e)
            {
                Log.Error("audio", @"Initialize.Audio.Sources  EXCEPTION  {0}", e);
            }
        }

        private void PrintAudioSources()
        {
            // The current enumerator is handed over as the work item's state, and the static
            // overload logs through it on a pool thread.
            ThreadPool.QueueUserWorkItem(ade => PrintAudioSources((MMDeviceEnumerator) ade), _audioDeviceEnumerator);
        }

        private static void PrintAudioSources(MMDeviceEnumerator enumerator)
        {
            try
            {
                Log.Header("audio", "audio.source.print");
                // Lists endpoints of every flow and state, ordered by data flow, state, device
                // friendly name and friendly name, so the log order is stable between runs.
                foreach (var device in enumerator.EnumerateAudioEndPoints(DataFlow.All, DeviceState.All)
                    .ToList().OrderBy(x => x.DataFlow).ThenBy(x => x.State).ThenBy(x => x.DeviceFriendlyName).ThenBy(x => x.FriendlyName))
                {
                    Log.Header("audio", "audio.source.device  AUDIO_DEVICE[{0}|{1}|{2}|{3}|{4}]", device.DataFlow, device.State, device.DeviceFriendlyName, device.FriendlyName, device.ID);
                }
            }
            catch (Exception e)
            {
                Log.Error("audio", String.Format("audio.source.device  EXCEPTION  {0}", e));
            }
        }
    }
}
