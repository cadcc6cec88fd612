/*
 * Shuts the shell down in stages and handles settings changes, endpoint lookups and menu commands.
 * CleanupRequested starts teardown under _cleanupSync, arms a 15 second one-shot timer and hands
 * the rest to a thread-pool worker, CleanupResources. That worker either cleans up the sender at
 * once or waits for the presenter to stop first, which defers the work to CleanupSenderDelayed.
 * The sender chain ends in CleanupSenderCompleted, which releases local audio and then completes.
 * CanClose and Shutdown turn a window close into this cleanup, and the app only shuts down once
 * _cleanupState reaches CleanupCompleted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Security;
using System.Security.Principal;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using zalbera.app;
using zalbera.app.Settings;
using zalbera.dialogs.diagnostics;
using zalbera.dialogs.stopwatch;
using zalbera.dialogs;
using zalbera.Events;
using zalbera.Navigation;
using zalbera.Properties;
using zalbera.utilities.controls;
using zalbera.utilities;
using Caliburn.Micro.Toolkit.ComponentModel;
using Caliburn.Micro;
using Crestron.Zalbera.Canvas;
using Crestron.Zalbera.Common.Interfaces.Canvas;
using Crestron.Zalbera.Presentation.Core.Enums;
using Crestron.Zalbera.Presentation.Core.Interfaces;
using static Crestron.Zalbera.Presentation.Core.Utilities.LibraryInformation;
using Crestron.Zalbera.Presentation.Core.Utilities.Threading;
using Crestron.Zalbera.Presentation.Core;
using Crestron.Zalbera.Service;
using Wpf.Toolkit.Extensions;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using Crestron.Zalbera.Common.Impl;
using Crestron.Zalbera.Common.Interfaces.Peripheral;
using Crestron.Zalbera.Presentation.Core.Utilities;
using Logger = Crestron.Zalbera.Common.Impl.Logger;
using Settings = zalbera.app.Settings.Settings;

namespace zalbera.ViewModels
{
    public partial class ShellViewModel : ConductorEx<ScreenEx>,
        IMMNotificationClient,
        IHandle<INavigationEvent>, 
        IHandle<ToastEvent>,
        IHandle<AudioDeviceEvent>,
        IHandle<ConnectionStatusEvent>,
        IHandle<SenderEvent>,
        IHandle<CanvasStatusEvent>,
        IHandle<SessionEvent>
    {
        #region Class members

        /// <summary>
        /// Only the first call made while the state is Idle starts teardown; repeat calls in later
        /// states just count down _cleanupRetriesAllowed. For example, if the counter starts at 3,
        /// the second and third calls return and the fourth forces CompleteCleanup with its own
        /// callback. Callers such as Shutdown and Restart pass a completion action that ends the
        /// process, so that action may reach CompleteCleanup by more than one path.
        /// </summary>
        private void CleanupRequested(Action onCleanupCompleted)
        {
            // Logs the thread details because this method can be reached from the UI thread and
            // from other threads.
            Logger.Log.Info(LogCategory.View, $"{nameof(CleanupRequested)};  cleanup state= {_cleanupState}; " +
                                              $"Thread Id: {Environment.CurrentManagedThreadId}; Is thread pool thread: " +
                                              $"{Thread.CurrentThread.IsThreadPoolThread}; Is background thread: {Thread.CurrentThread.IsBackground}");

            // The state checks, the pacer cancels and the timer setup happen under _cleanupSync,
            // so two callers cannot both see Idle and start teardown twice.
            lock (_cleanupSync)
            {
                if (_cleanupState != CleanupState.Idle)
                {
                    // Cleanup that has already completed makes a repeat call a no-op and does not
                    // use up a retry.
                    if(_cleanupState == CleanupState.CleanupCompleted)
                    {
                        return;
                    }
                    _cleanupRetriesAllowed--;
                    if(_cleanupRetriesAllowed > 0 ) {
                        return;
                    }
                    Logger.Log.Info(LogCategory.View, $"{nameof(CleanupRequested)}  too many retries, end cleanup", _cleanupState, _cleanupRetriesAllowed);
                    CompleteCleanup(onCleanupCompleted);
                    return;
                }
                // Cancels the property pacers before the state changes, so no queued volume,
                // quality or fps update is pushed to the sender while it is being torn down.
                Connecter.SaveRecentAndFavorite();
                Presenter.SenderVolumePropertyPacer?.Cancel();
                StatusBar.SenderQualityPropertyPacer?.Cancel();
                _senderFpsPropertyPacer?.Cancel();
                _cleanupState = CleanupState.CleanupRequested;
                // A period of -1 ms disables repeating, so the timer fires once after 15 seconds
                // and passes the completion action to CleanupTimedout.
                _cleanupTimeout = new System.Threading.Timer(
                        s => CleanupTimedout(s as Action),
                        onCleanupCompleted,
                        TimeSpan.FromSeconds(15),
                        TimeSpan.FromMilliseconds(-1)
                    );
            }
            // These steps run outside the lock, and only on the path that moved the state from
            // Idle to CleanupRequested, because every other branch above returns first.
            UnregisterSystemEvents();
            StatusBar.CleanupClock();
            // The remaining work runs on a thread-pool thread, so the caller returns before any
            // sender or IPC teardown is done.
            ThreadPool.QueueUserWorkItem(a => CleanupResources(a as Action), onCleanupCompleted);
        }

        /// <summary>
        /// Runs on the thread-pool thread queued by CleanupRequested.
        /// </summary>
        private void CleanupResources(Action onCleanupCompleted)
        {
            Logger.Log.Info(
                LogCategory.View,
                $"{nameof(CleanupResources)}, Thread Id: {Environment.CurrentManagedThreadId}; Is thread pool thread: " +
                $"{Thread.CurrentThread.IsThreadPoolThread}; Is background thread: {Thread.CurrentThread.IsBackground}"
            );

            // If the state is no longer CleanupRequested by the time this worker runs, it returns
            // and does nothing.
            lock (_cleanupSync)
            {
                if (_cleanupState != CleanupState.CleanupRequested)
                {
                    return;
                }
            }

            // The taskbar icon and IPC are released before the sender, and both helpers swallow
            // their own exceptions so the sender step is still reached.
            CleanupTaskbarIcon();
            CleanupIpc();

            // Stores the callback so that CleanupSenderDelayed can finish the chain after a
            // deferred stop.
            _wcOnCleanupCompletedAction = onCleanupCompleted;
            WaitForWCClosingState = WaitForClosingState.WaitForCleanup;
            // StopWCBeforeDisonnectOrExit returning true means a stop is now under way, so
            // WaitForCleanup stays set and the sender is left alone. When there is no presenter or
            // nothing to stop, the flag is reset to Idle and the sender is cleaned up now.
            if( Presenter == null || !Presenter.StopWCBeforeDisonnectOrExit() ) {
                WaitForWCClosingState = WaitForClosingState.Idle;
                CleanupSender(onCleanupCompleted);
            }
        }

        /// <summary>
        /// Hides the icon before disposing it. Any exception is dropped so that shutdown can go on.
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
                // ignored
            }
        }

        /// <summary>
        /// Closes the InterProcessMessaging instance resolved from IoC; a failure here does not
        /// stop the cleanup.
        /// </summary>
        private void CleanupIpc()
        {
            try
            {
                Logger.Log.Info(LogCategory.View, "CleanupIpc");
                IoC.Get<InterProcessMessaging>().Close();
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Finishes the deferred branch of CleanupResources with the callback that method stored.
        /// If CleanupResources never stored one, the callback passed on is null.
        /// </summary>
        public void CleanupSenderDelayed()
        {
            Logger.Log.Info(LogCategory.View, "CleanupSenderDelayed");
            CleanupSender(_wcOnCleanupCompletedAction);
        }

        /// <summary>
        /// Every path that gets past the null check ends in CleanupSenderCompleted, unless an
        /// exception is thrown first. When _sender is null, no completion call is made from here.
        /// </summary>
        private void CleanupSender(Action onCleanupCompleted)
        {
            Logger.Log.Info(LogCategory.View, "CleanupSender");
            if (_sender == null)
            {
                return;
            }

            // Disconnects the canvas first when the endpoint supports canvas and CanvasService
            // reports a live canvas connection.
            try {
                // CRES-18556: Don't leave canvas connected when logging off
                if (_sender?.Endpoint != null && _sender.Endpoint.IsCanvasSupported && _sender.Endpoint.IsCanvasSupported
                    && CanvasService.Instance.IsCanvasConnected)
                {
                    CanvasService.Instance.DisconnectCanvas();
                }
                // A logged-in sender is disconnected asynchronously, and both the success and the
                // error callback go on to CleanupSenderCompleted, so a failed disconnect does not
                // stall shutdown. A sender that is not logged in completes at once.
                if (_sender.IsLoggedIn)
            {
                _sender.Disconnect(
                    source =>
                    {
                            CleanupSenderCompleted(onCleanupCompleted);
                    },
                    (source, code, message) =>
                    {
                        Logger.Log.Error(LogCategory.View, $"CleanupSender.OnDisconnectError: message: {message}");
                            CleanupSenderCompleted(onCleanupCompleted);
                        }
                    );
            }
            else
            {
                    CleanupSenderCompleted(onCleanupCompleted);
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Releases local audio before CompleteCleanup, so the speaker restore in CleanupLocalAudio
        /// runs before the completion action, such as an application exit, is reached.
        /// </summary>
        private void CleanupSenderCompleted(Action onCleanupCompleted)
        {
            Logger.Log.Info(LogCategory.View, $"{nameof(CleanupSenderCompleted)}");
            CleanupLocalAudio();
            CompleteCleanup(onCleanupCompleted);
        }

        /// <summary>
        /// Tears down the sender without touching _cleanupState or the completion callback. It
        /// stops the stream first and disconnects only after the stop succeeds.
        /// </summary>
        private void CleanupSenderForReinitialize()
        {
            Logger.Log.Info(LogCategory.View, $"{nameof(CleanupSenderForReinitialize)}");
            if (_sender == null)
            {
                return;
            }

            try
            {
                // CRES-18556: Don't leave canvas connected when logging off
                if (_sender?.Endpoint != null && _sender.Endpoint.IsCanvasSupported && _sender.Endpoint.IsCanvasSupported
                    && CanvasService.Instance.IsCanvasConnected)
                {
                    CanvasService.Instance.DisconnectCanvas();
                }
                if (_sender.IsLoggedIn)
                {
                    Logger.Log.Info(LogCategory.View, $"{nameof(CleanupSenderForReinitialize)}: sender is logged in. Calling Stop");
                    _sender.Stop(
                        source => {
                            Logger.Log.Info(LogCategory.View, $"{nameof(CleanupSenderForReinitialize)}.OnStopComplete: Calling Disconnect");
                            // Takes the result of _transportsGuard.Execute() before disconnecting
                            // and passes it to both disconnect handlers.
                            var t = _transportsGuard.Execute();
                            _sender?.Disconnect( s => OnSenderDisconnectComplete(t, s), (s,c,m) => OnSenderDisconnectFailed(t,s,c,m) );
                        },
                        (source, code, message) => {
                            // When the stop fails, only the error is logged and Disconnect is
                            // never called.
                            Logger.Log.Error(LogCategory.View, $"{nameof(CleanupSender)}.OnStopError: message: {message}");
                        }
                    );
                }
            }
            catch
            {
                // ignored
            }
        }

        #region Local Speaker

        /// <summary>
        /// Acts only for a physical device, with RestoreLocalSpeaker on and _muteStatusOnStartup
        /// false. Because the flag must be false, the assignment always writes false, which unmutes
        /// the device. A virtual device or a null one is left untouched.
        /// </summary>
        private void RestoreLocalPhysicalSpeaker(MMDevice device)
        {
            bool restoreSpeaker = IoC.Get<Settings>().RestoreLocalSpeaker;
            if (device != null && device.IsPhysicalAudioDevice() && restoreSpeaker && _muteStatusOnStartup == false) {
                { device.AudioEndpointVolume.Mute = _muteStatusOnStartup; }
            }
        }

        #endregion

        /// <summary>
        /// Cancels any pending audio start, then detaches both the enumerator and the playback
        /// device from their fields before releasing them, so code that reads the fields later sees
        /// null. The using block disposes the enumerator after the callback is unregistered. Any
        /// exception is logged, and CompleteCleanup still runs afterwards.
        /// </summary>
        private void CleanupLocalAudio()
        {
            Logger.Log.Info(LogCategory.Audio, $"{nameof(CleanupLocalAudio)}");
            try {
                _startAudioRequest?.Cancel();
                using (var enumerator = _audioDeviceEnumerator)
                {
                    _audioDeviceEnumerator = null;
                    // Unregisters this shell as the enumerator's IMMNotificationClient, so no
                    // device-change notifications reach it during teardown.
                    enumerator?.UnregisterEndpointNotificationCallback(this);

                    MMDevice dev = _playbackAudioDevice;
                    _playbackAudioDevice = null;
                    UnregisterPlaybackAudioDevice(dev);

                    RestoreLocalPhysicalSpeaker(dev);
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error(LogCategory.Audio, $"{nameof(CleanupLocalAudio)}  EXCEPTION  {{0}}", ex);
            }
        }

        /// <summary>
        /// Tracks the close stage tied to the presenter stop. CleanupResources sets Idle or
        /// WaitForCleanup, and CanClose sets WaitForClose or Closing.
        /// </summary>
        public WaitForClosingState WaitForWCClosingState { get; private set; }

        /// <summary>
        /// A close request is approved only once cleanup has completed. Before that, the request is
        /// either ignored or turned into a Shutdown call with a false answer, and the finished
        /// cleanup then ends the app from its own completion action.
        /// </summary>
        public override void CanClose(Action<Boolean> callback)
        {
            Logger.Log.Info(LogCategory.View, $"{nameof(CanClose)}  cleanup state= {{0}}, wait for closing state= {{1}}", _cleanupState, WaitForWCClosingState);

            // Saves settings first when the settings view is open, so edits made there survive the
            // close.
            if (IoC.Get<SettingsViewModel>().IsActive)
            {
                Settings.Save();
            }
            var updaterViewModel = IoC.Get<UpdaterViewModel>();

            // if driver manager stop is in process then ignore the close request
            if(WCManager != null) {
                Logger.Log.Info(LogCategory.System, $"{nameof(CanClose)}   checking driver manager stop status");
                if(Presenter != null ) {
                    // While the presenter is still starting, the request is dropped with a busy
                    // toast and the callback is never invoked.
                    if(Presenter.InWCStartingState()) {
                        Toast.Add($"{nameof(CanClose)}   busy toast waiting for wc", Resources.busy);
                        return;
                    }
                    // WaitForClose is set only when this call started the stop. If a stop begun
                    // earlier is still running, the method just returns and leaves the state as it
                    // was.
                    bool stopping = Presenter.StopWCBeforeDisonnectOrExit();
                    if(stopping || Presenter.StoppingWCBeforeClose) {
                        if(stopping) {
                            WaitForWCClosingState = WaitForClosingState.WaitForClose;
                        }
                        Logger.Log.Info(LogCategory.System, $"{nameof(CanClose)}   waiting for wc to stop");
                        return;
                    }
                }

                // The presenter is idle or absent at this point, so the peripheral manager is told
                // the app is closing.
                WaitForWCClosingState = WaitForClosingState.Closing;
                WCManager.PeripheralOperation(PeripheralOp.Closing);
            }

            // if the user has chosen to download an update, or if an update is in progress
            // then deny the request to close
            if (updaterViewModel != null)
            {
                // An update download or check in progress blocks the close; the user sees a toast
                // and the callback is not invoked.
                if (updaterViewModel.IsUpdating || updaterViewModel.IsCheckingForUpdates)
                {
                    Toast.Add("toast.update", Resources.updating_on_close_toast);
                    return;
                }
            }

            // Cleanup that has not completed starts Shutdown and answers false. Repeat requests
            // reach CleanupRequested again, which handles them through its retry counter.
            if (_cleanupState != CleanupState.CleanupCompleted)
            {
                Shutdown();
                callback?.Invoke(false);
                return;
            }

            base.CanClose(callback);
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Closes every notification and brings the main window forward before a new endpoint query
        /// starts.
        /// </summary>
        private void CloseAll()
        {
            NotificationViewModel.CloseAll();
            BringAppToForeground();
        }

        /// <summary>
        /// Removes the handlers this shell added to the static network, system and screen-saver
        /// timer events. Static events keep their subscribers reachable and can still fire during
        /// teardown.
        /// </summary>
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
            CheckScreenSaverTimer.Elapsed -= OnScreenSaverActiveEvent;
        }

        /// <summary>
        /// The toast is skipped when the window is already closing. Cleanup runs first, and its
        /// completion action shuts the application down and then launches the installer executable
        /// with --restart.
        /// </summary>
        private void Restart()
        {
            Logger.Log.Info(LogCategory.View, $"{nameof(Restart)}");
            if (!IsClosing)
            {
                Toast.Add("toast.exit", Resources.msg_restarting);
            }

            CleanupRequested(() =>
            {
                // Background priority lets pending dispatcher work run before the shutdown. When
                // InitializeFileName returns an empty name, nothing is launched.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    System.Windows.Application.Current.Shutdown();

                    var path = InstallerHelper.InitializePath();
                    var fileName = InstallerHelper.InitializeFileName();

                    if (fileName != "")
                    {
                        var command = Path.Combine(path, fileName);
                        Logger.Log.Info(LogCategory.Update, $"{nameof(InstallerHelper)}.{nameof(Restart)}: command: {command} --restart");
                        System.Diagnostics.Process.Start(command, "--restart");
                    }
                }));
            });
            // Runs straight after the cleanup request, without waiting for cleanup to complete.
            ClosePersistentBorderWindow();
        }

        /// <summary>
        /// CanClose calls it each time it refuses a close, so it must tolerate repeat calls. The
        /// cleanup guards in CleanupRequested keep teardown to a single run.
        /// </summary>
        public void Shutdown()
        {
            Logger.Log.Info(LogCategory.View, $"ZalbeRa.Shutdown");

            // This method could be invoked by multiple sources.

            // This flag indicates once we've been requested to shutdown.
            _shuttingDown = true;

            CleanupVD();

            if (!IsClosing)
            {
                Toast.Add("toast.exit", Resources.msg_closing);
            }
            // Refreshes the extended display position before detaching, and saves it to settings
            // only when it differs from the stored value.
            if (DisplayManager.IsExtendDisplayAttached)
            {
                DisplayManager.UpdateExtendedDisplayPosition();
                var position = DisplayManager.ExtendedDisplayPosition;
                var settings = IoC.Get<Settings>();
                if (settings.ExtendedDisplayPos != position)
                {
                    Logger.Log.Info(LogCategory.View, "ZalbeRa.Shutdown: save extended display position, position = {0}", position);
                    settings.SaveExtendedDisplayPos(position);
                }
                DisplayManager.DetachExtendedDisplay();
            }
            // The completion action calls Environment.Exit(0) after Application.Shutdown, so the
            // process ends even if other foreground threads are still running.
            CleanupRequested(() =>
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    System.Windows.Application.Current.Shutdown();
                    System.Environment.Exit(0);
                }));
            });
            ClosePersistentBorderWindow();
            // Clearing the flag lets RestoreLocalPhysicalSpeaker pass its check, so the original
            // physical device is unmuted when RestoreLocalSpeaker is on. CleanupLocalAudio, which
            // runs later, does the same for the playback device.
            _muteStatusOnStartup = false;
            RestoreLocalPhysicalSpeaker(_originalAudioDevice);
        }

        /// <summary>
        /// Dispatches on the name of the changed property; names not listed here are ignored.
        /// </summary>
        private void OnSettingsChanged(Settings settings, string property)
        {
            switch (property)
            {
                case nameof(Settings.Mode):
                    Mode = settings.Mode;
                    break;

                case nameof(Settings.AutoUpdate):
                    if (settings.AutoUpdate && !LaunchedCheckForUpdateDialog)
                    {
                        var umv = IoC.Get<UpdaterViewModel>();
                        if (umv.IsUpdateAvailable)
                        {
                            umv.Update();
                        }
                    }
                    break;

                // The fps and quality updates go through the pacers, which CleanupRequested
                // cancels, and nothing is sent while a pacer is null.
                case nameof(Settings.Fps):
                    if (_senderFpsPropertyPacer != null)
                    {
                        _senderFpsPropertyPacer.Update((double)settings.Fps);
                    }
                    break;

                case nameof(Settings.Quality):
                    if (StatusBar.SenderQualityPropertyPacer != null)
                    {
                        StatusBar.SenderQualityPropertyPacer.Update(settings.Quality);
                    }
                    break;

                case nameof(Settings.PreferredCodec):
                    // Codec and latency changes are sent to the active sender with empty
                    // callbacks, so their results and errors are ignored.
                    _sender?.SetVideoCodec(
                        settings.PreferredCodec,
                        (t, o, n) => { },
                        (t, e, m, o) => { }
                    );
                    break;

                case nameof(Settings.IsRealtime):
                    _sender?.SetLatency(
                        settings.IsRealtime ? Latency.Realtime : Latency.Auto,
                        (t, o, n) => { },
                        (t, e, m, o) => { }
                    );
                    break;

                case nameof(Settings.RoomListPath):
                    // While the settings view is open the room list is not reloaded. Otherwise the
                    // connect view is reopened on the dispatcher with the new path; the
                    // string.Empty argument is not used by the lambda.
                    if (IoC.Get<SettingsViewModel>().IsActive)
                    {
                        break;
                    }
                    Dispatcher.BeginInvoke(new Action<string>(r => { ActivateConnectView(settings.RoomListPath); }), string.Empty);
                    break;

                case nameof(Settings.ShowResponseTime):
                    StatusBar.ShowResponseTime = settings.ShowResponseTime;
                    break;

                case nameof(Settings.Logging):
                    SetLoggingLevel(settings.Logging);
                    break;

                case nameof(Settings.MaxMonitorsSupported):
                    OnMaxMonitorsChanged();
                    break;

                case nameof(Settings.ExtendedDisplayPos):
                    OnExtendedDisplayPositionChanged();
                    break;

                // All three encryption-related settings take the same path and reapply the full
                // encryption setup.
                case nameof(Settings.EncryptProbeRequest):
                case nameof(Settings.EncryptMessageChannel):
                case nameof(Settings.ValidateTrustedCertificate):
                    SetEncryption(settings);
                    break;

                case nameof(Settings.ShowOutlineBorder):
                    if (settings.ShowOutlineBorder)
                    {
                        ShowPersistentBorderWindow();
                    }
                    else
                    {
                        ClosePersistentBorderWindow();
                    }
                    break;

                case nameof(Settings.UserName):
                    UserName = settings.UserName;
                    break;

                case nameof(Settings.BitrateMinLevel):
                case nameof(Settings.BitrateMaxLevel):
                    _sender?.BitrateLevelChanged();
                    break;
            }
        }

        #region ParticipantEvent

        /// <summary>
        /// Passes the lookup to Queue with both callbacks; completion gets the hostname together
        /// with its resolved address.
        /// </summary>
        private void ResolveHostname(string hostname, Action<string, string> complete, Action<string> failed)
        {
            Queue(new Action<string, Action<string, string>, Action<string>>(ResolveHostnameTask), hostname, complete, failed);
        }

        /// <summary>
        /// Exactly one callback runs per call: complete with the hostname and its address when
        /// resolution succeeds, failed with the hostname otherwise.
        /// </summary>
        private static void ResolveHostnameTask(string hostname, Action<string, string> complete, Action<string> failed)
        {
            string address;
            if (HostNameHelper.ResolveHostname(hostname, out address))
            {
                complete(hostname, address);
            }
            else
            {
                failed(hostname);
            }
        }

        /// <summary>
        /// Puts the connection UI back to its disconnected state. A null hostname shows the generic
        /// status text, any other hostname is written into the status text, and the toast always
        /// uses the generic message.
        /// </summary>
        private void OnResolveHostnameFailed(string hostname)
        {
            HideSpinner();
            MainMenuEnabled = true;
            StatusBar.Quality = ConnectionQualityBehavior.QualityType.Disconnected;
            IsConnectionInProgress = false;
            StatusBar.ConnectionStatus = hostname == null
                ? Resources.msg_failed_to_resolve_hostname
                : string.Format(Resources.connection_status_failed_to_resolve, hostname);
            StatusBar.ConnectionStatusIcon = AppResources.GetAppResource<Geometry>("IconStatusDisconnectedClosed", Geometry.Empty);
            var message = Resources.msg_failed_to_resolve_hostname;
            Toast.Add("toast.sender", message);
            TaskbarIcon.Toast(message);
            TaskbarIcon.Status = message;
        }

        /// <summary>
        /// Passes QueryEndpointTask to Queue with both callbacks.
        /// </summary>
        private void QueryEndpoint(string address, Action<string, IZalbeRaReceiverEndpoint> complete, Action<string, ErrorCode, string> failed)
        {
            Queue(new Action<string, Action<string, IZalbeRaReceiverEndpoint>, Action<string, ErrorCode, string>>(QueryEndpointTask), address, complete, failed);
        }
        private void QueryEndpointTask(string address, Action<string, IZalbeRaReceiverEndpoint> complete, Action<string, ErrorCode, string> failed)
        {
            // The in-progress flag is set before the status bar update, so the status bar shows a
            // connection under way. Only an exception thrown here resets the flag in this method;
            // OnQueryFailed resets it on the failure callback.
            IsConnectionInProgress = true;
            try
            {
                CloseAll();
                StatusBar.UpdateConnectionStatus(_sender, IsConnectionInProgress, IsModeratorMode);
                // The sender callbacks are wrapped so that both results carry the queried address
                // back to the handlers.
                _sender.Query(address,
                    (s, e) =>
                    {
                        complete(address, e);
                    },
                    (s, c, m) =>
                    {
                        failed(address, c, m);
                    }
                );
            }
            catch (Exception ex)
            {
                IsConnectionInProgress = false;
                Logger.Log.Error(LogCategory.Sender, "endpoint.query  EXCEPTION  {0}", ex);
            }
        }

        /// <summary>
        /// Resets the connection UI the same way as a failed resolve. SECURE_CHANNEL_REQUIRED gets
        /// its own toast text, and every other error code uses the generic unreachable message.
        /// </summary>
        private void OnQueryFailed(string address, ErrorCode code, string message)
        {
            Logger.Log.Error(LogCategory.Sender, $"{nameof(OnQueryFailed)}: address: {{0}}  error code: {{1}}  message: {{2}}", address, code, message);
            HideSpinner();
            MainMenuEnabled = true;
            IsConnectionInProgress = false;
            StatusBar.Quality = ConnectionQualityBehavior.QualityType.Disconnected;
            StatusBar.ConnectionStatus = string.Format(Resources.connection_status_failed_to_reach, address);
            StatusBar.ConnectionStatusIcon = AppResources.GetAppResource<Geometry>("IconStatusDisconnectedClosed", Geometry.Empty);
            string messageToToast;
            if (code == ErrorCode.SECURE_CHANNEL_REQUIRED)
            {
                messageToToast = Resources.connection_status_secure_channel_required;
            }
            else
            {
                messageToToast = Resources.msg_failed_to_reach;
            }

            Toast.Add("toast.sender", messageToToast);
            TaskbarIcon.Toast(messageToToast);
            TaskbarIcon.Status = messageToToast;
        }

        #endregion

        #region Endpoint

        /// <summary>
        /// Returns an empty string when there is no sender or no endpoint, so the derived flags
        /// below never see null.
        /// </summary>
        public string Endpoint => _sender?.Endpoint == null ? string.Empty : _sender.Endpoint.Hostname;

        #endregion

        #region ShowEndpoint

        /// <summary>
        /// A whitespace-only hostname also counts as no endpoint.
        /// </summary>
        public bool ShowEndpoint => !string.IsNullOrWhiteSpace(Endpoint);

        #endregion

        #region HideEndpoint

        /// <summary>
        /// Mirrors ShowEndpoint, for bindings that need the opposite value.
        /// </summary>
        public bool HideEndpoint => !ShowEndpoint;

        #endregion

        #region MenuRemoteView

        /// <summary>
        /// Flips the flag through its property setter, so the change handler still runs.
        /// </summary>
        public void OnMenuRemoteViewClicked()
        {
            IsRemoteViewEnabled = !IsRemoteViewEnabled;
        }
        #endregion

        #region MenuSettings

        public void OnMenuSettingsClicked()
        {
            ActivateSettingsView();
        }

        #endregion

        #region SessionDelegation

        public void OnSessionDelegationClicked()
        {
            ActivateSessionDelegationView(false);
        }
        #endregion

        #region Diagnostics

        public void OnMenuDiagnosticsClicked()
        {
            DiagnosticsViewModel.Launch();
        }

        #endregion

        #region Stopwatch

        /// <summary>
        /// The window's double coordinates are cut down to whole pixels; Left 100.7 becomes 100.
        /// These bounds are stored in Bounds, and the stopwatch is sized to the working area of the
        /// screen that WhichScreen picks for them. Nothing happens when there is no app window.
        /// </summary>
        public void OnMenuStopwatchClicked()
        {
            var appWindow = AppWindow;
            if (appWindow == null)
            {
                return;
            }
            var bounds = new System.Drawing.Rectangle(
                (int)appWindow.Left, (int)appWindow.Top, (int)appWindow.Width, (int)appWindow.Height);
            Bounds = bounds;
            var screen = bounds.WhichScreen().WorkingArea;
            StopwatchViewModel.Launch(new System.Windows.Size(screen.Width, screen.Height));
        }

        #endregion

        #region RemoteView

        /// <summary>
        /// Gets/sets whether the remote view is settable by the client type.
        /// </summary>
        public bool IsRemoteViewSettable
        {
            get { return _isRemoteViewSettable; }
            // The change handler receives the old and new values.
            set { UpdateProperty(ref _isRemoteViewSettable, value, OnIsRemoteViewSettableChanged); }
        }

        /// <summary>
        /// Raises change notifications for both IsRemoteViewSettable and RemoteView, since
        /// RemoteView depends on it. The toast appears only when the active library type is Team;
        /// if the sender, Active or Library is null, the type falls back to default(TypeOfLibrary).
        /// </summary>
        private void OnIsRemoteViewSettableChanged(bool old, bool @new)
        {
            NotifyOfPropertyChange(nameof(IsRemoteViewSettable));
            NotifyOfPropertyChange(nameof(RemoteView));
            if ( (_sender?.Active?.Library?.Type ?? default(TypeOfLibrary)) == TypeOfLibrary.Team)
            {
                Toast.Add("toast.remote.view", @new ? Resources.remote_view_is_user_settable : Resources.remote_view_is_not_settable);
            }
        }

        #endregion

        #region IsRemoteViewEnabled

        /// <summary>
        /// Gets/sets whether or not the remote view is enabled.
        /// Note that this does NOT mean that the remote view will be launched, just that the event
        /// is enabled to receive requests in the form of ReceiverRequestEvent.
        /// </summary>
        public bool IsRemoteViewEnabled
        {
            get { return _isRemoteViewEnabled; }
            set
            {
                // Writes the new value through UpdateProperty with OnIsRemoteViewEnabledChanged as
                // the change handler.
                UpdateProperty(ref _isRemoteViewEnabled, value, OnIsRemoteViewEnabledChanged);
            }
        }

        #endregion

        #endregion
    }
}
