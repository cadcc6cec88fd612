/*
 * Handles how the sender stops, disconnects and logs out, and how the video source is picked and
 * applied. StopSender and DisconnectFromSender start asynchronous operations on _sender. They pass
 * callbacks that capture the caller's handle, and the completion callback, the failure callback
 * and the starter's exception path each call _transportsGuard.Complete with that handle; the
 * disconnect paths also clear _disconnectHandle when it matches. OnSenderStopped and
 * OnSenderDisconnected reset the presenter, status bar, taskbar and toggle state. Assigning
 * SelectedVideoSource runs OnSelectedVideoSourceChanged, which usually queues SetVideoSource on
 * the dispatcher; that call either prepares an extended display or hands the display straight to
 * the sender.
 */
using Caliburn.Micro;
using Caliburn.Micro.Toolkit.ComponentModel;
using Crestron.Zalbera.Canvas;
using Crestron.Zalbera.Common.Interfaces.Canvas;
using Crestron.Zalbera.Common.Interfaces.Peripheral;
using Crestron.Zalbera.Common.Impl;
using Crestron.Zalbera.Presentation.Core;
using Crestron.Zalbera.Presentation.Core.Utilities;
using Crestron.Zalbera.Presentation.Core.Utilities.Threading;
using Crestron.Zalbera.Service;
using Microsoft.Win32;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using zalbera.app;
using zalbera.app.Settings;
using zalbera.dialogs;
using zalbera.Events;
using zalbera.Navigation;
using zalbera.Properties;
using zalbera.services;
using zalbera.services.properties;
using zalbera.utilities;
using zalbera.utilities.controls;
using zalbera.utilities.controls.buttons;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using Logger = Crestron.Zalbera.Common.Impl.Logger;

namespace zalbera.ViewModels
{
    public partial class ShellViewModel : ConductorEx<ScreenEx>, IMMNotificationClient, IHandle<INavigationEvent>, IHandle, IHandle<ToastEvent>, IHandle<AudioDeviceEvent>, IHandle<ConnectionStatusEvent>, IHandle<SenderEvent>, IHandle<CanvasStatusEvent>, IHandle<SessionEvent>
    {
        #region "---sender event handlers: connection---"
        /// <summary>
        /// Shows the stopping toast and status, clears any old error, then asks _sender to stop.
        /// The outcome comes back through OnSenderStopComplete or OnSenderStopFailed, each tagged
        /// with the same handle.
        /// </summary>
        private void StopSender(long handle)
        {
            try
            {
                Logger.Log.Info("sender", "Stop.STARTED");
                Toast.Add("toast.sender", Resources.msg_stopping);
                StatusBar.ConnectionStatus = Resources.connection_status_stopping;
                StatusBar.ErrorMessage = string.Empty;
                // Each lambda captures handle so the callback that runs later completes the same
                // _transportsGuard entry that the caller opened.
                _sender.Stop(s => OnSenderStopComplete(handle, s), (s, c, m) => OnSenderStopFailed(handle, s, c, m));
            }
            catch (Exception ex)
            {
                Logger.Log.Error("sender", "Stop.STARTED.EXCEPTION  {0}", ex);
                // If Stop or the status updates throw here, the catch releases the handle itself
                // so the guard entry is not left pending.
                _transportsGuard.Complete(handle);
            }
        }

        private void OnSenderStopComplete(long handle, ZalbeRaService sender)
        {
            try
            {
                // Only the success path clears IsConnectionInProgress; the failure path keeps it
                // and shows it in the status bar instead.
                IsConnectionInProgress = false;
                Logger.Log.Info("sender", "Stop.COMPLETE");
            }
            catch (Exception ex)
            {
                Logger.Log.Error("sender", "Stop.COMPLETE.EXCEPTION  {0}", ex);
            }
            finally
            {
                // Runs in finally, so the handle is completed even if logging throws.
                _transportsGuard.Complete(handle);
            }
        }

        private void OnSenderStopFailed(long handle, ZalbeRaService sender, ErrorCode code, string message)
        {
            try
            {
                Logger.Log.Error("sender", "Stop.FAILED  code= {0}  message= {1}", code, message);
                // Refreshes the status bar from the sender's current state, so after a failed stop
                // it shows whatever state the sender still reports.
                StatusBar.UpdateConnectionStatus(sender, IsConnectionInProgress, IsModeratorMode);
            }
            catch (Exception ex)
            {
                Logger.Log.Error("sender", "Stop.FAILED.EXCEPTION  {0}", ex);
            }
            finally
            {
                _transportsGuard.Complete(handle);
            }
        }

        /// <summary>
        /// Reacts to the sender's "stopped" notification, which is separate from the Stop request's
        /// completion callbacks, and switches the UI to the stopped state.
        /// </summary>
        private void OnSenderStopped(ZalbeRaService sender)
        {
            Logger.Log.Info("sender", "Stopped");

            // block processing in other thread if user requested a new start presentation
            lock (_appStateSync)
            {
                // If a new start was requested meanwhile, return before touching any UI, so the
                // stopped state does not overwrite the pending start. The check is under
                // _appStateSync so it cannot interleave with the thread that sets the flag.
                if (_startPresentationPending)
                {
                    Logger.Log.Warn("sender",
                        "OnSenderStopped. New start presentation request is pending. Aborting. " +
                        $"AppState.Connection: {_appState.Connection}; AppState.Presentation: {_appState.Presentation}");
                    return;
                }

                _startPresentationPending = false;
            }

            OnAppStatusUpdate(AppPresentationState.Stopped);

            Presenter.IsStopped = true;
            Presenter.IsPlaying = false;
            Presenter.IsPaused = false;

            StatusBar.UpdateConnectionStatus(sender, IsConnectionInProgress, IsModeratorMode);

            // Moderator mode picks a different stopped message; the same text goes to the toast
            // and the taskbar status.
            String msgPresentationStoppedText = IsModeratorMode ? Resources.msg_sender_on_stopped_moderator_mode : Resources.msg_sender_on_stopped;

            Toast.Add("toast.sender", msgPresentationStoppedText);
            TaskbarIcon.Status = msgPresentationStoppedText;

            StatusBar.StopClock();

            // Marks the stop toggle selected and disables play/pause, since there is nothing to
            // resume after a stop.
            Presenter.SetSelectState(PresentingViewModel.ButtonVMTypes.StopToggle, true);
            Logger.Log.Debug("PresDockSync", "OnSenderStopped: (ShellViewModel): Stop select = true");
            Presenter.SetEnableState(PresentingViewModel.ButtonVMTypes.PlayPauseToggle, false);

            // The flag is cleared only when WCManager exists, so without a manager it stays set
            // for a later stop. Clearing it before the operation makes the lock-screen
            // conferencing stop run once per flagged stop.
            if (_stopWCDueToLockScreen)
            {
                if (WCManager != null)
                {
                    _stopWCDueToLockScreen = false;

                    var peripheralOp = Presenter.StopWCForLockScreen();
                    // StopWCForLockScreen may report that nothing is needed (Noop), in which case
                    // no peripheral operation is sent.
                    if (peripheralOp != PeripheralOp.Noop)
                    {
                        Logger.Log.Info("sender", "OnSenderStopped: User has stop presentation when screen is locked setting enabled. Stopping wireless conferencing if necessary...");
                        WCManager.PeripheralOperation(peripheralOp);
                    }

                }
            }

            ClosePersistentBorderWindow();
        }



        /// <summary>
        /// Passes handle 0, so no caller-owned guard entry is tied to this disconnect. The
        /// callbacks still call Complete(0), and the _disconnectHandle checks compare against 0.
        /// </summary>
        private void DisconnectNonBlocking()
        {
            Logger.Log.Info("sender", "Disconnect.non-blocking.STARTED");

            long handle = 0;
            DisconnectFromSender(handle);
        }

        /// <summary>
        /// Disconnects the canvas first, but only when an endpoint exists, supports canvas and the
        /// canvas is connected. It then resets status-bar fields and requests the sender
        /// disconnect. The local cleanup after that call (clearing Address and Code, closing the
        /// border window, restoring the original speaker) runs right away, without waiting for the
        /// disconnect to complete.
        /// </summary>
        private void DisconnectFromSender(long handle)
        {
            try
            {
                Logger.Log.Info("sender", "Disconnect.STARTED");

                if (_sender?.Endpoint != null &&
                    _sender.Endpoint.IsCanvasSupported &&
                    (CanvasService.Instance.IsCanvasConnected))
                {
                    CanvasService.Instance.DisconnectCanvas();
                }

                StatusBar.ErrorMessage = string.Empty;
                StatusBar.UserCount = 0;
                StatusBar.ShowClock = false;
                // With a null _sender the null-conditional skips the request, so neither callback
                // runs.
                _sender?.Disconnect(s => OnSenderDisconnectComplete(handle, s), (s, c, m) => OnSenderDisconnectFailed(handle, s, c, m));
                Address = Code = string.Empty;
                ClosePersistentBorderWindow();
                _muteStatusOnStartup = false;
                // Restores the device kept in _originalAudioDevice as the local speaker.
                RestoreLocalPhysicalSpeaker(_originalAudioDevice);
            }
            catch (Exception ex)
            {
                // handle this here rather than in IsBusy function, since if this function errors,
                // disconnected won't be called. Want to ensure that if it is, it can be disconnected.
                Logger.Log.Error("sender", "Disconnect.STARTED.EXCEPTION  {0}", ex);
                // _disconnectHandle is zeroed only while it still refers to this operation, so a
                // failure here cannot clear a different disconnect's handle.
                if (_disconnectHandle == handle)
                {
                    _disconnectHandle = 0;
                }

                _transportsGuard.Complete(handle);
            }
        }

        private void OnSenderDisconnectComplete(long handle, ZalbeRaService sender)
        {
            try
            {
                Logger.Log.Info("sender", "Disconnect.COMPLETE");
            }
            catch (Exception ex)
            {
                Logger.Log.Error("sender", "Disconnect.COMPLETE.EXCEPTION  {0}", ex);
            }
            finally
            {
                // Same matching rule as the exception path: only the disconnect that owns
                // _disconnectHandle resets it to 0.
                if (_disconnectHandle == handle)
                {
                    _disconnectHandle = 0;
                }
                _transportsGuard.Complete(handle);
            }
        }

        private void OnSenderDisconnectFailed(long handle, ZalbeRaService sender, ErrorCode code, string message)
        {
            try
            {
                Logger.Log.Error("sender", "Disconnect.FAILED  code= {0}  message= {1}", code, message);
            }
            catch (Exception ex)
            {
                Logger.Log.Error("sender", "Disconnect.FAILED.EXCEPTION  {0}", ex);
            }
            finally
            {
                // Failure releases _disconnectHandle and the guard entry exactly as success does,
                // so a failed disconnect does not stop a later one.
                if (_disconnectHandle == handle)
                {
                    _disconnectHandle = 0;
                }
                _transportsGuard.Complete(handle);
            }
        }

        /// <summary>
        /// Only moves the app connection state to Disconnected; the full UI teardown is left to
        /// OnSenderDisconnected.
        /// </summary>
        private void OnSenderLoggedOut(ZalbeRaService sender)
        {
            Logger.Log.Info("sender", "LoggedOut");

            OnAppStatusUpdate(AppConnectionState.Disconnected);
        }

        /// <summary>
        /// Tears down in order: clears the logged-in product id, turns off comm state, unplugs the
        /// virtual display and drivers, moves the app state to Disconnected, then resets every
        /// presenter, status-bar, taskbar and toggle value.
        /// </summary>
        private void OnSenderDisconnected(ZalbeRaService sender)
        {
            Logger.Log.Info("sender", "Disconnected");

            _sender.LoggedInProductId = string.Empty;

            // update comm state
            WCManager?.UpdateCommState(false);

            UnplugVDisplay();

            // Need to reload old speaker driver only is force driver setting is true.
            if (Settings.IsForceCrestronAudioDriverEnabled.HasValue)
            {
                if (Settings.IsForceCrestronAudioDriverEnabled.Value)
                {
                    UnplugSpeakerDriver();
                }
            }

            UnplugAvDrivers();

            OnAppStatusUpdate(AppConnectionState.Disconnected);

            // Clears any outstanding disconnect handle outright, whichever operation owned it.
            _disconnectHandle = 0;

            StatusBar.Quality = ConnectionQualityBehavior.QualityType.Disconnected;

            var status = Resources.msg_logged_out;
            // IsLoggedIn is read here, before the line further down sets it to false. So the
            // logged-out toast appears only if the user had been logged in; moving that reset
            // above this check would suppress the toast.
            if (IsLoggedIn)
            {
                Toast.Add("toast.sender", status);
                TaskbarIcon.Toast(status);
            }
            // The taskbar text and blink reset are posted at Background priority, so they run
            // later on the dispatcher rather than inside this handler.
            Dispatcher.BeginInvoke(() =>
            {
                TaskbarIcon.Status = status;
                TaskbarIcon.Blink = false;
            }, DispatcherPriority.Background);

            IsConnected = IsLoggedIn = false;

            Presenter.IsStopped = true;
            Presenter.IsPlaying = false;
            Presenter.IsPaused = false;

            IsModeratorMode = false;
            IsScreenPositionsSupported = false;

            // PRDOC-114-2237: reset capabilities
            Presenter.IsVolumeControlSupported = false;

            StatusBar.UpdateConnectionStatus(sender, IsConnectionInProgress, IsModeratorMode);

            // The clock is reset to zero and then stopped, so it does not keep running from zero.
            StatusBar.ResetClock();
            StatusBar.StopClock();

            // Unselects the login toggle and enables it so the user can log in again.
            LoginToggle.IsSelected = false;
            LoginToggle.IsEnabled = true;


            Presenter.SetSelectState(PresentingViewModel.ButtonVMTypes.StopToggle, false);
            Logger.Log.Debug("PresDockSync", "OnSenderDisconnected: (ShellViewModel): Stop select = false");

            Presenter.SetSelectState(PresentingViewModel.ButtonVMTypes.PlayPauseToggle, false);
            Presenter.SetEnableState(PresentingViewModel.ButtonVMTypes.PlayPauseToggle, false);

            HasSenderStarted = false;

            // Sends a Disconnect SenderEvent through this class's own handler, with a null source,
            // 0 and ErrorCode.None.
            Handle(new SenderEvent(SenderActionType.Disconnect, null, 0, ErrorCode.None));

            PresentersTool?.DisconnectAll();
        }

        private void OnSenderProjectionLockChanged(ZalbeRaService sender, bool locked)
        {
            // The log shows the old value as !locked, since a change event implies it flipped;
            // locked = true logs "False ==> True".
            Logger.Log.Info("sender", "IsProjectLockedChanged  {0}  ==>  {1}", !locked, locked);

            StatusBar.UpdateConnectionStatus(sender, IsConnectionInProgress, IsModeratorMode);

            // Play/pause is enabled only when the sender is connected and not locked: locked =
            // false with a connected sender gives true, and either condition failing gives false.
            Presenter.SetEnableState(PresentingViewModel.ButtonVMTypes.PlayPauseToggle, !(sender.IsDisconnected || locked));

            // Locking always shows a toast and the locked status. Unlocking toasts only when
            // logged in, then restores the status from the first of playing, paused or stopped; if
            // none holds, the status text is left as it was.
            if (locked)
            {
                var message = Resources.msg_projection_locked;
                Toast.Add("toast.projection-lock", message);
                TaskbarIcon.Toast(message);
                TaskbarIcon.Status = Resources.connection_status_projection_locked;
            }
            else
            {
                if (sender.IsLoggedIn)
                {
                    var message = Resources.msg_projection_unlocked;
                    Toast.Add("toast.projection-lock", message);
                    TaskbarIcon.Toast(message);
                }
                if (sender.IsPlaying)
                {
                    TaskbarIcon.Status = Resources.msg_playing;
                }
                else if (sender.IsPaused)
                {
                    TaskbarIcon.Status = IsModeratorMode ? Resources.msg_sender_on_paused_moderator_control : Resources.msg_sender_on_paused;
                }
                else if (sender.IsStopped)
                {
                    TaskbarIcon.Status = IsModeratorMode ? Resources.msg_sender_on_stopped_moderator_mode : Resources.msg_sender_on_stopped;
                }
            }
        }

        private void OnSenderResponseTime(ZalbeRaService sender, ulong sequence, TimeSpan time)
        {
            // Hands the ping sequence and round-trip time straight to the status bar.
            StatusBar.UpdateResponseTime(sender, sequence, time);
        }
        #endregion

        #region "---object properties---"
        public BindableUiCollectionEx<VideoSourceViewModel> VideoSources
        {
            get { return _videoSources; }
            // Setters go through UpdateReference, which is given the property name, so bindings
            // are told when the collection or view is swapped.
            set { UpdateReference(ref _videoSources, value, nameof(VideoSources)); }
        }

        public ListCollectionView VideoSourcesView
        {
            get { return _videoSourcesView; }
            set { UpdateReference(ref _videoSourcesView, value, nameof(VideoSourcesView)); }
        }

        public VideoSourceViewModel SelectedVideoSource
        {
            get { return _selectedVideoSource; }
            // This setter passes OnSelectedVideoSourceChanged to UpdateReference instead of a
            // property name; that handler receives the old and new values.
            set { UpdateReference(ref _selectedVideoSource, value, OnSelectedVideoSourceChanged ); }
        }

        /// <summary>
        /// Deselects the old source. The new one is marked selected, shown in the status bar and
        /// possibly toasted only when both exist, the new one has a name and the app is connected.
        /// On a first selection (old null) it is not marked here. The name check means switching
        /// from "Display 1" to "Display 2" toasts, but reselecting a same-named source only updates
        /// the status bar.
        /// </summary>
        private void OnSelectedVideoSourceChanged(VideoSourceViewModel old, VideoSourceViewModel @new)
        {
            if (old != null)
            {
                old.IsSelected = false;
            }

            if (@new != null && old != null && !string.IsNullOrEmpty(@new.SourceName))
            {
                // show toast only if we are already connected and when switching from one display to another 
                // and when the newly selected display is not an empty one
                if (IsConnected)
                {
                    @new.IsSelected = true;

                    if (@new.SourceName != old.SourceName)
                    {
                        Toast.Add("toast.video.source", string.Format(Resources.msg_switched_to, @new.SourceName));
                    }

                    StatusBar.SelectedVideoSource = @new;
                }
            }

            NotifyOfPropertyChange(nameof(SelectedVideoSource));

            // While _crestronVirtualUpdateInProgress is set, the selection changes in the UI only
            // and is not pushed to the sender. Otherwise SetVideoSource is queued at Background
            // priority, so it runs after this handler returns.
            if (!_crestronVirtualUpdateInProgress)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background,
                    (Action<VideoSourceViewModel>)SetVideoSource, @new);
            }
        }
        #endregion

        #region "---initialize---"
        private void InitializeVideoSources()
        {
            Logger.Log.Info("view", "Initialize.Video.Screens");

            // workaround fix: for crestron virtual display fatal issue
            AboutViewModel aboutViewModel = IoC.Get<AboutViewModel>();
            this._isVirtualDisplaySupportedInVersion = (aboutViewModel.GetZalberaVersion() >= new Version("5.9.0.0") && aboutViewModel.GetPeripheralVersion() >= new Version("1.4.0.0"));
            // startVDisplay runs before the collection and view exist, ahead of the first
            // population from active displays.
            startVDisplay();
            VideoSources = new BindableUiCollectionEx<VideoSourceViewModel>(Dispatcher);
            this.VideoSourcesView = (ListCollectionView)CollectionViewSource.GetDefaultView(VideoSources);
            // The default view sorts with SortVideoSources; the filter accepts every item.
            this.VideoSourcesView.CustomSort = new ComparerMethod<VideoSourceViewModel>
            {
                Comparer = SortVideoSources
            };
            this.VideoSourcesView.Filter = m => true;

            // First fill uses no selected monitor path, no extended selection, and true in the
            // position UpdateSelectedVideoSources uses for setDefault.
            UpdateVideoSources(DisplayManager.GetActiveDisplays(Settings.MaxMonitorsSupported), string.Empty, false, true);
        }

        private void SetVideoSource(VideoSourceViewModel source)
        {
            // Does nothing without a sender or a source; the null check also covers a cleared
            // selection.
            if (_sender == null || source == null)
            {
                return;
            }
            Logger.Log.Info("video", "SetVideoSource");

            if (source.IsExtended)
            {
                // If the extended display cannot be used, selection falls back to the primary
                // display. Assigning SelectedVideoSource runs the change handler again, which
                // queues SetVideoSource for the primary.
                if (!SetExtendedVideoSource(source))
                {
                    // failed to send data to an extended monitor: 
                    // fallback to primary one as the user doesn't any positive actions to undo / fallback to a proper display
                    source = VideoSources.FirstOrDefault(v => v.IsPrimary);
                    if (source != null)
                    {
                        SelectedVideoSource = source;
                    }
                    else
                    {
                        Logger.Log.Error("video", "SetVideoSource  FAILED to find primary");
                    }
                }
            }
            else
            {
                SetSenderVideoSource(_sender, source);
                // After a normal display is applied, checks whether any listed physical display
                // has disappeared.
                CheckVideoSourceAddedOrRemoved();                
            }
        }

        /// <summary>
        /// Returns false when extended desktop is unsupported. When no extended display is attached
        /// or active, it detaches any leftover one, creates a new one and attaches it with its
        /// preferred setting. It then gives the first active extended display to the sender and
        /// returns true, or false if none shows up.
        /// </summary>
        private bool SetExtendedVideoSource(VideoSourceViewModel source)
        {
            Logger.Log.Info("video", "SetExtendedVideoSource: source: {0}", source.Display);

            // not supported? -> fallback to default / no change
            if (!DisplayManager.SupportsExtendedDisplay)
            {
                Logger.Log.Error("video", "SetExtendedVideoSource: ERROR: extended desktop is not supported");
                return false;
            }

            var isExtendDisplayAttached = DisplayManager.IsExtendDisplayAttached;

            if (!isExtendDisplayAttached || !DisplayManager.GetActiveDisplays(Settings.MaxMonitorsSupported).Any(activeDisplay => activeDisplay.IsExtendedDisplay))
            {
                DisplayManager.DetachExtendedDisplay();

                Logger.Log.Info("video", "SetExtendedVideoSource: create and attach extended video source)");
                if (!DisplayManager.CreateExtendedDisplay())
                {
                    Logger.Log.Error("video", "SetExtendedVideoSource: failed to create extended display)");
                    return false;
                }

                var extension = DisplayManager.ExtendedDisplay;

                if (!DisplayManager.AttachExtendedDesktop(extension.DisplayName, extension.PreferredSetting))
                {
                    Logger.Log.Error("video", "SetExtendedVideoSource: failed to attach extended display)");
                    return false;
                }
            }

            // set the extended display as the video source
            foreach (var activeDisplay in DisplayManager.GetActiveDisplays(Settings.MaxMonitorsSupported))
            {
                if (activeDisplay.IsExtendedDisplay)
                {
                    Logger.Log.Info("video", "SetExtendedVideoSource: set source: {0}", activeDisplay.SourceDisplayName);

                    // Rewrites source.Display from the active display's name, so the sender gets
                    // the display that actually exists now.
                    source.Display = VideoSourceViewModel.ExtractDisplay(activeDisplay.SourceDisplayName);
                    SetSenderVideoSource(_sender, source);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Matches each listed source's DeviceName against the active displays' SourceDisplayName.
        /// Extended, virtual and IsCrestronVirtualDisplay entries are skipped because they may not
        /// appear as physical displays. The first missing one triggers a toast and a rebuild, and
        /// the loop stops so at most one toast appears per check.
        /// </summary>
        private void CheckVideoSourceAddedOrRemoved()
        {
            Logger.Log.Info("video", "CheckVideoSourceAddedOrRemoved");

            var activeDisplays = DisplayManager.GetActiveDisplays(Settings.MaxMonitorsSupported);
            foreach (var videoSource in this.VideoSources)
            {
                var found = activeDisplays.Any(d => d.SourceDisplayName == videoSource.DeviceName);
                if( !found && !videoSource.IsExtended && !videoSource.IsVirtual && !videoSource.IsCrestronVirtualDisplay)
                {
                    Logger.Log.Info("video", "CheckVideoSourceAddedOrRemoved - source changed");
                    Toast.Add("toast.sender", string.Format(Resources.video_source_removed, videoSource.SourceName));
                    UpdateSelectedVideoSources();
                    break;
                }
            }
        }

        /// <summary>
        /// Captures the current selection's monitor path and extended flag through the ref
        /// arguments before rebuilding, so UpdateVideoSources can restore that selection in the new
        /// list.
        /// </summary>
        private void UpdateSelectedVideoSources(bool setDefault = false)
        {
            Logger.Log.Info("video", "UpdateSelectedVideoSources");

            var activeDisplays = DisplayManager.GetActiveDisplays(Settings.MaxMonitorsSupported);

            string monitorPath = string.Empty;
            bool isExtendedSelected = false;
            GetSelectedVideoSource(activeDisplays, ref monitorPath, ref isExtendedSelected);

            Logger.Log.Info("video", $"UpdateSelectedVideoSources, selected monitor path: {monitorPath}, isExtendedSelected: {isExtendedSelected}");

            UpdateVideoSources(activeDisplays, monitorPath, isExtendedSelected, setDefault);
        }

        /// <summary>
        /// Tries three choices in order: the first default entry that is not
        /// IsCrestronVirtualDisplay, then the single primary, then the first entry that is not
        /// IsCrestronVirtualDisplay. Each assignment runs the change handler. On an empty list the
        /// selection stays null and the log reports no display.
        /// </summary>
        private void SetSelectedDisplayToAvailable()
        {
            SelectedVideoSource = VideoSources.FirstOrDefault(item => !item.IsCrestronVirtualDisplay && item.IsDefault);

            if (SelectedVideoSource == null)
            {
                Logger.Log.Warn("video","SetSelectedDisplayToAvailable. SelectedVideoSource is null. Looking for primary...");
                // SingleOrDefault throws if more than one entry reports IsPrimary, so at most one
                // primary must be kept in the list.
                SelectedVideoSource = VideoSources.SingleOrDefault(item => item.IsPrimary);
                if (SelectedVideoSource == null)
                {
                    Logger.Log.Warn("video", "SetSelectedDisplayToAvailable. Primary not found. Looking for next in list...");
                    SelectedVideoSource = VideoSources.FirstOrDefault(item => !item.IsCrestronVirtualDisplay);
                }

                // Only the fallback choices are passed to SetAsDefault(false); a source found as
                // the default is left unchanged.
                SelectedVideoSource?.SetAsDefault(false);
            }
            Logger.Log.Info("video", $"SetSelectedDisplayToAvailable. SelectedVideoSource: {(SelectedVideoSource != null ? SelectedVideoSource.DisplayName : "no display selected")}");
        }
        #endregion
    }
}
