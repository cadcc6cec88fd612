/*
 * Turns menu clicks, Windows Core Audio notifications from NAudio, and Caliburn.Micro aggregated
 * events into shell state changes and queued work. Each transport operation (play, pause, stop,
 * disconnect) first asks _transportsGuard for a handle. If the guard refuses, a "busy" toast is
 * shown; otherwise the work goes to Queue along with that handle. PlayComplete and PlayFailed
 * sender events release the handle they carry through Complete. Application state is one AppState
 * value guarded by _appStateSync. The single-part OnAppStatusUpdate overloads copy the other parts
 * from the current value and call the four-part overload, which ignores no-op updates and queues
 * OnAppStatusChanged with the before and after values. The file also parses launch URIs and
 * signals named wait handles to plug or unplug a virtual display.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using zalbera.app;
using zalbera.app.configs;
using zalbera.app.Settings;
using zalbera.dialogs;
using zalbera.Events;
using zalbera.services;
using zalbera.services.properties;
using zalbera.utilities;
using zalbera.utilities.controls;
using Caliburn.Micro;
using Caliburn.Micro.Toolkit.ComponentModel;
using Crestron.Zalbera.Common.Impl;
using Crestron.Zalbera.Common.Interfaces.Canvas;
using Crestron.Zalbera.Presentation.Core;
using Crestron.Zalbera.Presentation.Core.Enums;
using Crestron.Zalbera.Presentation.Core.Interfaces;
using Crestron.Zalbera.Presentation.Core.Utilities;
using Crestron.Zalbera.Presentation.Core.Utilities.Threading;
using Crestron.Zalbera.Service;
using Microsoft.Win32;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using Newtonsoft.Json;
using ErrorCode = Crestron.Zalbera.Common.Interfaces.Canvas.ErrorCode;
using Logger = Crestron.Zalbera.Common.Impl.Logger;

// ReSharper disable EmptyGeneralCatchClause

// ReSharper disable AsyncVoidLambda

// ReSharper disable AsyncVoidMethod

namespace zalbera.ViewModels
{
    /// <summary>
    /// see: https://caliburnmicro.github.io/Caliburn.Micro/#event-aggregation-and-messaging
    /// </summary>
    public partial class ShellViewModel : ConductorEx<ScreenEx>, IMMNotificationClient,
        IHandle<Navigation.INavigationEvent>,
        IHandle<ToastEvent>,
        IHandle<AudioDeviceEvent>,
        IHandle<ConnectionStatusEvent>,
        IHandle<SenderEvent>,
        IHandle<CanvasStatusEvent>,
        IHandle<SessionEvent>
    {
        public void OnMenuConnectionsOpenClicked()
        {
            // Multiselect is off, so only dialog.FileName is read afterwards. The first filter
            // entry accepts both extensions at once.
            var dialog = new OpenFileDialog
            {
                Title = Properties.Resources.menu_connections_open_title,
                FileName = string.Empty,
                DefaultExt = ".present",
                Filter = "ZalbeRa Files (*.present, *.roomlist)|*.present;*.roomlist|" +
                         "Present Files (*.present)|*.present|Room List Files (*.roomlist)|*.roomlist",
                FilterIndex = 0,
                Multiselect = false
            };
            // ShowDialog returns a nullable bool. Only true (the user confirmed a file) continues;
            // false or null means the dialog was dismissed.
            bool? result = dialog.ShowDialog();

            if (result == true)
            {
                // The path is copied to a local so the queued lambda captures a plain string
                // rather than the dialog object.
                string selectedFilename = dialog.FileName;
                ThreadPool.QueueUserWorkItem(x =>
                {
                    // Open runs on a thread-pool thread so the UI thread is not held while it
                    // works. Its outcome comes back only through the three callbacks passed in.
                    DeviceConfigs.Open(selectedFilename, OnOpenedDeviceList, OnOpenedDevice, OnOpenDroppedFileFailed);
                });
            }
        }

        private void ShowPersistentBorderWindow()
        {
            Logger.Log.Info("view", "ShowPersistentBorderWindow");

            // Every condition must hold for the border to appear: the ShowOutlineBorder setting is
            // on, a sender exists and is logged in, the border window exists, and the presenter is
            // playing. If any one fails, the method returns without logging a reason.
            if (!IoC.Get<Settings>().ShowOutlineBorder || _sender == null || !_sender.IsLoggedIn ||
                _persistentBorderWindow == null || !Presenter.IsPlaying)
            {
                return;
            }

            // BeginInvoke posts the call at Background priority and returns at once.
            // SelectedVideoSource is read now, when the call is posted, not when the border window
            // runs.
            Dispatcher.BeginInvoke(DispatcherPriority.Background,
                new Action<VideoSourceViewModel>(_persistentBorderWindow.ShowPersistentBorderWindow),
                SelectedVideoSource);
        }

        private void ClosePersistentBorderWindow()
        {
            if (_persistentBorderWindow == null)
            {
                return;
            }

            Logger.Log.Info("view", "ClosePersistentBorderWindow");

            // The lambda reads _persistentBorderWindow when the dispatcher runs it, not when it is
            // posted.
            Dispatcher.BeginInvoke(DispatcherPriority.Background,
                new Action(() => _persistentBorderWindow.ClosePersistentBorderWindow()));
        }

        public void OnMenuConnectionsDiscoverClicked()
        {
            Logger.Log.Info("view", "menu.connections.discover.clicked");

            // The menu caption doubles as a mode switch. When it equals the connect caption, the
            // click disconnects from the current sender and then opens the connect view. Otherwise
            // it opens the connect view directly with OverrideSearch.
            if (MenuConnectionsDiscover.Equals(Properties.Resources.AM22_menu_connect))
            {
                // A nonzero _disconnectHandle means a disconnect is already under way; zero means
                // none is.
                if (_disconnectHandle != 0)
                {
                    Logger.Log.Info("view", "this is bad...disconnecthandle in use");
                    Toast.Add("toast.sender", Properties.Resources.busy);
                    return;
                }

                // TryExecute both reports whether the guard admits a new operation and stores the
                // granted handle in _disconnectHandle. The disconnect is queued before the
                // connect-view activation.
                if (_transportsGuard.TryExecute(out _disconnectHandle))
                {
                    Queue(new Action<long>(DisconnectFromSender), _disconnectHandle);
                    Queue(new Action(ActivateConnectViewNoParams));
                }
                else
                {
                    Toast.Add("toast.sender", Properties.Resources.busy);
                }
            }
            else
            {
                ActivateConnectView(null, ConnectViewModel.Option.OverrideSearch, null);
            }
        }

        public void OnMenuConnectionsLogoutClicked()
        {
            // Shares the nonzero-handle check with the discover and Disconnect paths, so a second
            // logout while one is pending is only logged.
            if (_disconnectHandle != 0)
            {
                Logger.Log.Info("view", "menu.connections.logout.clicked  IGNORED");
                return;
            }

            Logger.Log.Info("view", "menu.connections.logout.clicked");

            // Unlike the discover path, this uses Execute rather than TryExecute, so there is no
            // busy-toast branch. The returned handle is stored directly, which makes repeat clicks
            // hit the early return above while it stays nonzero.
            _disconnectHandle = _transportsGuard.Execute();
            Queue(new Action<long>(DisconnectFromSender), _disconnectHandle);
        }

        public void OnMenuExitClicked()
        {
            Logger.Log.Info("view", "menu.exit.clicked");
            Shutdown();
        }

        public void OnMenuCheckForUpdates()
        {
            ActivateCheckForUpdatesView();
        }

        public void OnMenuAboutClicked()
        {
            ActivateAboutView();
        }

        public void OnMenuTermsOfUseClicked()
        {
            // TrackPreviousView runs before the activation, while the current view is still the
            // active item.
            TrackPreviousView(false);
            ActivateTermsOfUse();
        }

        public void OnMenuPrivacyStatementClicked()
        {
            // Same order as the terms-of-use handler: track first, then activate.
            TrackPreviousView(false);
            ActivatePrivacyStatement();
        }

        public void OnMenuRestartClicked()
        {
            Restart();
        }

        #region IMMNotificationClient

        void IMMNotificationClient.OnDeviceStateChanged(string id, DeviceState state)
        {
            Logger.Log.Info("audio", "audio.device.state.changed  id= {0}  state= {1}", id, state);
            // The state change is not handled inside the Core Audio callback. It is handed to
            // Queue with the id and state as arguments.
            Queue(new Action<string, DeviceState>(OnAudioDeviceStateChanged), id, state);
        }

        void IMMNotificationClient.OnDeviceAdded(string id)
        {
            Logger.Log.Info("audio", "audio.devices.added  id= {0}", id);
            // Only logs and prints the new device's details asynchronously; no device list is
            // updated here.
            PrintAudioDeviceAsync(id);
        }

        void IMMNotificationClient.OnDeviceRemoved(string id)
        {
            Logger.Log.Info("audio", "audio.devices.added.removed  id= {0}", id);
            // Removal is treated the same as addition: the id is logged and its details printed.
            PrintAudioDeviceAsync(id);
        }

        void IMMNotificationClient.OnDefaultDeviceChanged(DataFlow flow, Role role, string id)
        {
            Logger.Log.Info("audio", "audio.device.default.changed  flow= {0}  role= {1}  id= {2}", flow, role, id);
            // Only a new default render device in the Multimedia role triggers reacquisition. For
            // example, a new default capture device, or a render change for the Communications
            // role, is logged and ignored.
            if (flow == DataFlow.Render && role == Role.Multimedia)
            {
                Queue(new Action<string>(ReacquirePlaybackAudioDevice), id);
            }
        }

        /// <summary>
        /// Property changes on audio endpoints are deliberately ignored.
        /// </summary>
        void IMMNotificationClient.OnPropertyValueChanged(string id, PropertyKey key)
        {
        }

        #endregion

        #region INavigation

        public void Handle(Navigation.INavigationEvent message)
        {
            switch (message.NavigationType)
            {
                // The menu is disabled and video sources refreshed before OnPresent runs. A
                // Present message must be a PresentationRequestEvent, because the direct cast
                // throws InvalidCastException for any other type.
                case Navigation.NavigationType.Present:
                    MainMenuEnabled = false;
                    UpdateVideoSources(true);
                    OnPresent((Navigation.PresentationRequestEvent) message);
                    return;
                case Navigation.NavigationType.Back:
                    NavigateBack();
                    return;
                // Navigates back first, then publishes a Disconnect sender event. That is the same
                // event kind the SenderEvent handler below reacts to by setting Disconnected and
                // calling Disconnect.
                case Navigation.NavigationType.BackAndDisconnect:
                    NavigateBack();
                    _eventAggregator.Publish(new SenderEvent(SenderActionType.Disconnect));
                    return;
                case Navigation.NavigationType.BackButtonVisible:
                    IsBackButtonVisible = true;
                    return;
                case Navigation.NavigationType.BackButtonHidden:
                    IsBackButtonVisible = false;
                    return;
                case Navigation.NavigationType.ConnectFromSplash:
                    SplashTransitionDelegationToConnect();
                    return;
                case Navigation.NavigationType.SplashDelegation:
                    ActivateSessionDelegationView(true);
                    return;
                case Navigation.NavigationType.TermsOfUse:
                    OnMenuTermsOfUseClicked();
                    return;
                case Navigation.NavigationType.Privacy:
                    OnMenuPrivacyStatementClicked();
                    return;
                // BackRequested is the event PublishNavigateBackRequestedEvent sends. It falls
                // through to the plain return here, along with Dock and any unlisted type.
                case Navigation.NavigationType.Dock:
                case Navigation.NavigationType.BackRequested:
                default:
                    return;
            }
        }

        private void NavigateBack()
        {
            // With an empty history, the back button stays as it is and nothing is activated.
            if (_previouslyActiveViews.Count == 0)
            {
                return;
            }

            IsBackButtonVisible = false;
            // The back button is hidden before the pop. If the popped entry is null, the button
            // stays hidden but no view is activated and the menu is not re-enabled.
            ScreenEx activeItem = _previouslyActiveViews.Pop();

            if (activeItem != null)
            {
                ActivateItem(activeItem);
                MainMenuEnabled = true;
                // A presenting view is given the chance to run its return actions only after it
                // has been reactivated.
                if (activeItem is PresentingViewModel)
                {
                    (activeItem as PresentingViewModel).CheckForReturnActions();
                }
            }
        }

        private void PublishNavigateBackRequestedEvent()
        {
            _eventAggregator.Publish(new NavigationEvent(Navigation.NavigationType.BackRequested));
        }

        #endregion

        #region Toast

        public void Handle(ToastEvent message)
        {
            // Forwards the event's key and text unchanged to the toast list.
            Toast.Add(message.Key, message.Value);
        }

        #endregion

        #region AudioDevice

        public void Handle(AudioDeviceEvent message)
        {
            // App-initiated events route to MutePlaybackAudioDevice and all others to
            // MutePlaybackAudioDeviceExt. Both are queued rather than run inline.
            if (message.IsAppInitiated)
            {
                Queue(new Action<bool>(MutePlaybackAudioDevice), message.MuteDefaultAudioDevice);
                return;
            }

            Queue(new Action<bool>(MutePlaybackAudioDeviceExt), message.MuteDefaultAudioDevice);
        }

        #endregion

        #region ConnectionStatus

        public void Handle(ConnectionStatusEvent message)
        {
            // A non-null IsConnectionInProgress marks a progress update. Status and error text
            // from the message are applied only when it is null.
            if (message.IsConnectionInProgress != null)
            {
                // HasValue was already checked, so GetValueOrDefault returns the carried value,
                // never the default.
                IsConnectionInProgress = message.IsConnectionInProgress.GetValueOrDefault();
                (StatusBar).UpdateConnectionStatus(_sender, IsConnectionInProgress, IsModeratorMode);
            }
            else
            {
                StatusBar.ConnectionStatus = message.Status;
                StatusBar.ErrorMessage = message.ErrorMessage;
            }
        }

        #endregion

        #region  SenderEvent

        public void Handle(SenderEvent message)
        {
            var action = message.ActionType;
            switch (action)
            {
                // The main menu stays disabled from Discovering until FinishedDiscovering or
                // FinishedOpening re-enables it.
                case SenderActionType.Discovering:
                    IsDiscoveryInProgress = true;
                    MainMenuEnabled = false;
                    return;
                case SenderActionType.InMenuAction:
                    MainMenuEnabled = false;
                    return;
                case SenderActionType.FinishedDiscovering:
                    IsDiscoveryInProgress = false;
                    MainMenuEnabled = true;
                    return;
                case SenderActionType.FinishedOpening:
                    IsDiscoveryInProgress = false;
                    MainMenuEnabled = true;
                    Toast.Add("toast.sender", Properties.Resources.AM22_Title_Open_Complete);
                    return;
                // Both disconnect kinds set the connection state before disconnecting.
                // DisconnectNoDiscovery passes false so Disconnect does not queue the connect view
                // afterwards.
                case SenderActionType.Disconnect:
                    OnAppStatusUpdate(AppConnectionState.Disconnected);
                    Disconnect();
                    return;
                case SenderActionType.DisconnectNoDiscovery:
                    OnAppStatusUpdate(AppConnectionState.Disconnected);
                    Disconnect(false);
                    return;
                case SenderActionType.Play:
                    // The Starting state is set only after the guard grants a handle. The screen
                    // position is read now and passed into the queued PlaySender.
                    if (_transportsGuard.TryExecute(out long startHandle))
                    {
                        OnAppStatusUpdate(AppPresentationState.Starting);
                        ScreenPosition s = _sender.ScreenPosition;
                        Queue(new Action<long, ScreenPosition>(PlaySender), startHandle, s);
                    }
                    else
                    {
                        Toast.Add("toast.sender", Properties.Resources.busy);
                    }
                    return;
                case SenderActionType.Playing:
                {
                    StatusBar.Quality = ConnectionQualityBehavior.QualityType.Good;
                    HasSenderStarted = true;
                    string msg = Properties.Resources.msg_playing;
                    Toast.Add("toast.sender", msg);
                    TaskbarIcon.Toast(msg);
                    TaskbarIcon.Status = msg;
                    StatusBar.UpdateConnectionStatus(message.Sender, IsConnectionInProgress, IsModeratorMode);
                    // The session clock is reset only when the address differs from the one
                    // recorded at the previous Playing event. Playing again to the same address
                    // skips the reset before StartClock.
                    if (!string.Equals(_previousAddress, Address))
                    {
                        StatusBar.ResetClock();
                        _previousAddress = Address;
                    }

                    // The state becomes Presenting before the border is requested.
                    // ShowPersistentBorderWindow still checks Presenter.IsPlaying itself.
                    OnAppStatusUpdate(AppPresentationState.Presenting);
                    StatusBar.StartClock();
                    ShowPersistentBorderWindow();
                    return;
                }
                case SenderActionType.PlayComplete:
                    // Clears the flag that defers play until the virtual display is plugged.
                    _playVirtualDisplayDeferredUntilPlugged = false;

                    try
                    {
                        // The inner catch keeps a screen-saver failure from escaping. The outer
                        // finally releases the play handle through Complete in every case.
                        try
                        {
                            ScreenSaverManager.DisableScrenSaver();
                            Logger.Log.Info("sender", "Play.COMPLETE");
                        }
                        catch (Exception e)
                        {
                            Logger.Log.Error("sender", "Play.COMPLETE.EXCEPTION  {0}", e);
                        }
                    }
                    finally
                    {
                        _transportsGuard.Complete(message.Handle);
                    }
                    return;
                case SenderActionType.PlayFailed:
                    try
                    {
                        Logger.Log.Error("sender", "Play.FAILED  code= {0}  message= {1}", message.ErrorCode,
                            message.Message);
                        HideSpinner();

                        OnAppStatusUpdate(AppPresentationState.Stopped);
                        // Recomputed on every failure, so a later non-moderator failure clears
                        // moderator mode. It must be set before the status text below, which reads
                        // it.
                        IsModeratorMode = message.ErrorCode == ErrorCode.ModeratorMode;
                        StatusBar.ErrorMessage = message.Message;
                        // Projection lock takes priority, then moderator mode, then the generic
                        // failed-to-play text.
                        StatusBar.ConnectionStatus =
                            message.Sender.IsProjectionLocked
                                ? Properties.Resources.connection_status_projection_locked
                                : IsModeratorMode
                                    ? Properties.Resources.connection_status_stopped_in_moderator_mode
                                    : Properties.Resources.connection_status_failed_to_play;
                        StatusBar.ConnectionStatusIcon =
                            AppResources.GetAppResource<Geometry>("IconStatusConnected", Geometry.Empty);

                        if (IsModeratorMode)
                        {
                            string msg = Properties.Resources.msg_system_in_moderator_mode;
                            Toast.Add("toast.sender", msg);
                            TaskbarIcon.Toast(msg);
                            TaskbarIcon.Status = msg;
                        }
                        else
                        {
                            var errorMsg = Properties.Resources.msg_play_failed;
                            Toast.Add("toast.sender", errorMsg);
                            TaskbarIcon.Toast(errorMsg);
                            TaskbarIcon.Status = errorMsg;
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Log.Error("sender", "Play.FAILED.EXCEPTION  {0}", e);
                    }
                    finally
                    {
                        // The finally releases the handle carried by the message even if any
                        // status or toast step above throws.
                        _transportsGuard.Complete(message.Handle);
                    }
                    return;
                case SenderActionType.Pause:
                    if (_transportsGuard.TryExecute(out long pauseHandle))
                    {
                        // The Paused state is set as soon as the guard grants a handle, before
                        // PauseSender has run.
                        OnAppStatusUpdate(AppPresentationState.Paused);
                        Queue(new Action<long>(PauseSender), pauseHandle);
                    }
                    else
                    {
                        Toast.Add("toast.sender", Properties.Resources.busy);
                    }
                    return;
                case SenderActionType.Stop:
                    // The screen saver is re-enabled even when the guard refuses the stop and only
                    // the busy toast is shown.
                    ScreenSaverManager.EnableScrenSaver();
                    if (_transportsGuard.TryExecute(out long stopHandle))
                    {
                        OnAppStatusUpdate(AppPresentationState.Stopped);
                        Queue(new Action<long>(StopSender), stopHandle);
                    }
                    else
                    {
                        Toast.Add("toast.sender", Properties.Resources.busy);
                    }
                    return;
            }
            // Every listed case returns before this point, so only an action type without a case
            // reaches the throw.
            throw new ArgumentOutOfRangeException();
        }

        public void Handle(CanvasStatusEvent message)
        {
            // EventType is a flag set, and each bit is checked independently. One event can update
            // the user count, open or cancel the request view, and change mute together.
            if (message.EventType.HasFlag(CanvasStatusEventType.SessionUserCount))
            {
                StatusBar.UserCount = message.SessionUserCount;
            }

            if (message.EventType.HasFlag(CanvasStatusEventType.IsInProgress))
            {
                // The request view is activated only if it is not already active, so repeated
                // IsInProgress events do not reactivate it.
                if (!IoC.Get<PresentationRequestViewModel>().IsActive)
                {
                    ActivatePresentationRequestView();
                }
            }

            if (message.EventType.HasFlag(CanvasStatusEventType.CancelPresentationRequest))
            {
                var presentVM = IoC.Get<PresentationRequestViewModel>();
                if (presentVM.IsActive)
                {
                    presentVM.Cancel();
                }
            }

            if (message.EventType.HasFlag(CanvasStatusEventType.MuteIsSelected))
            {
                // The mute button state is always updated. The audio event is published only when
                // logged in, and the null-conditional call skips publishing when the aggregator is
                // null.
                Presenter.SetSelectState(PresentingViewModel.ButtonVMTypes.MuteToggle, message.MuteIsSelected);
                // _eventAggregator can be null..this line caused a crash during startup
                if (IsLoggedIn)
                    _eventAggregator?.Publish(new AudioDeviceEvent(message.MuteIsSelected));
            }
        }

        public static bool GetUriPathAndCode(string input, out string scheme, out string path, out string code,
            out string show, out string close)
        {
            string scheme1, path1;
            // All outputs start as null. On any failure they stay null, except that an exception
            // after parsing can leave scheme and path already set.
            scheme = path = code = show = close = null;
            try
            {
                if (!ParseUriScheme(input, out scheme1, out path1, out var queryCollection))
                {
                    return false;
                }

                path = path1;
                scheme = scheme1;
                // A URI with no query still returns true, with code, show and close left null.
                if (queryCollection != null && queryCollection.Count > 0)
                {
                    string[] allKeys = queryCollection.AllKeys;
                    for (var i = 0; i < allKeys.Length; i++)
                    {
                        // Keys are trimmed and lower-cased before comparison, and blank or null
                        // keys are skipped. Get(i) returns the value at the same index as the key
                        // in AllKeys.
                        var key = allKeys[i]?.Trim();
                        if (!string.IsNullOrWhiteSpace(key))
                        {
                            key = key.ToLower();
                            if (key == UpdaterViewModel.ParamCode)
                            {
                                code = queryCollection.Get(i);
                            }
                            else if (key == UpdaterViewModel.ParamShow)
                            {
                                show = queryCollection.Get(i);
                            }
                            else if (key == UpdaterViewModel.ParamClose)
                            {
                                close = queryCollection.Get(i);
                                // The close parameter counts as present even with no value. For a
                                // query such as ?close= the blank value is replaced by a fixed
                                // non-blank string, so callers only need a non-null test.
                                if (string.IsNullOrWhiteSpace(close))
                                {
                                    close = "123";
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log.Info("view", "GetSchemeUriPathAndCode timestamp = {0}  exception= {1}",
                    Time.ToUsEnglish(DateTime.Now), e);
                return false;
            }

            return true;
        }

        private static bool ParseUriScheme(string input, out string uriScheme, out string uriPath,
            out System.Collections.Specialized.NameValueCollection queryCollection)
        {
            Logger.Log.Info("view", "ParseUriScheme  input = {0}", input);
            // Unlike GetUriPathAndCode, this starts its string outputs as empty strings rather
            // than null.
            uriScheme = uriPath = string.Empty;
            queryCollection = null;

            try
            {
                // Three gates apply: non-blank input, a well-formed relative or absolute URI, and
                // a trimmed, lower-cased input that starts with one of the accepted scheme
                // prefixes. The prefix test is a plain StartsWith, not an exact scheme match.
                if (string.IsNullOrWhiteSpace(input) ||
                    !Uri.IsWellFormedUriString(input, UriKind.RelativeOrAbsolute) ||
                    !UpdaterViewModel.UriSchemes.Any(input.Trim().ToLower().StartsWith))
                {
                    return false;
                }

                // If parsing yields a relative Uri, reading uri.Scheme below throws
                // InvalidOperationException, and the catch turns that into false.
                if (!Uri.TryCreate(input, UriKind.RelativeOrAbsolute, out Uri uri))
                {
                    return false;
                }

                uriScheme = uri.Scheme;
                uriPath = uri.Host;
                // if no host path is present, use the absolute path. 
                if (string.IsNullOrEmpty(uriPath))
                {
                    uriPath = uri.AbsolutePath;
                }

                Logger.Log.Info("view", "ParseUriScheme  uri scheme = {0}, uriPath = {1}", uriScheme, uriPath);

                string q = uri.Query;
                if (!string.IsNullOrEmpty(q))
                {
                    // ParseQueryString accepts the leading question mark in Query, so ?code=7
                    // yields the key code with the value 7.
                    queryCollection = System.Web.HttpUtility.ParseQueryString(q);
                }
            }
            catch (Exception e)
            {
                Logger.Log.Info("view", "ParseUriScheme timestamp= {0}, input= {1}, exception= {2}",
                    Time.ToUsEnglish(DateTime.Now), input, e);
                return false;
            }

            return true;
        }

        #endregion

        #region VDisplay

        private void CleanupVD()
        {
            // Unplugging finishes first, including its wait of up to ten seconds. Only then is the
            // named shutdown event signalled.
            UnplugVDisplay();
            // A named EventWaitHandle opens the system-wide event of that name or creates it. With
            // AutoReset, Set releases a single waiter, in this process or another.
            EventWaitHandle shutdownVirtDispEvent = new EventWaitHandle(false, EventResetMode.AutoReset,
                "CresVDispSdwn");
            shutdownVirtDispEvent.Set();
        }

        private void UnplugVDisplay()
        {
            Logger.Log.Info("sender", "UnplugVDisplay -- ENTRY");
            // Calling this when nothing is plugged is a logged no-op. The flag is cleared before
            // signalling, so a second call returns here.
            if (!_virtDisplayPlugged)
            {
                Logger.Log.Info("sender", "UnplugVD -- Virtual display was not plugged");
                return;
            }

            ExtendedDisplayMgr.ExtendDisplay = false;

            _virtDisplayPlugged = false;

            EventWaitHandle unplugCompletevent = new EventWaitHandle(false, EventResetMode.AutoReset,
                VIRT_DISPLAY_UPLUG_COMPLT_EVT);
            EventWaitHandle unplugCmdevent = new EventWaitHandle(false, EventResetMode.AutoReset, VIRT_DISPLAY_UNPLG_CMD);
            // Signals the unplug-complete event, then blocks the calling thread for up to 10000 ms
            // (ten seconds) waiting on the command event. A timeout and a signal are both only
            // logged; the method finishes either way.
            unplugCompletevent.Set();
            if (unplugCmdevent.WaitOne(10000) == false)
            {
                Logger.Log.Info("sender", "UnplugVD -- Timeout event close wait");
            }
            else
            {
                Logger.Log.Info("sender", "UnplugVD -- event close wait received");
            }

            Logger.Log.Info("sender", "UnplugVDisplay -- EXIT");
        }

        private void PlugVDisplay()
        {
            Logger.Log.Info("video", "PlugVDisplay");
            // Turns on display extension and then signals the named plug event. The plugged flag
            // is not set here.
            ExtendedDisplayMgr.ExtendDisplay = true;
            EventWaitHandle plugVirtDispEvent = new EventWaitHandle(false, EventResetMode.AutoReset,
                "CresVDispPlug");
            plugVirtDispEvent.Set();
        }

        #endregion

        public void ActivateVDisplay()
        {
            // When not logged in, video sources are refreshed immediately. When logged in, the
            // refresh is deferred by recording true in the nullable field, which Disconnect later
            // checks.
            if (!IsLoggedIn)
            {
                UpdateVideoSources(true);
                return;
            }

            _updateVideoSourcesDeferredPerSettingOnOff = true;
        }

        public void DeActivateVDisplay()
        {
            // Mirrors ActivateVDisplay with false. The logged-out path also moves the selection to
            // an available display.
            if (!IsLoggedIn)
            {
                UpdateVideoSources(true);
                SetSelectedDisplayToAvailable();
                return;
            }

            _updateVideoSourcesDeferredPerSettingOnOff = false;
        }

        private void Disconnect(bool activateConnectViewNoParams = true)
        {
            Logger.Log.Info("sender", "Disconnect");
            // The lock serializes concurrent Disconnect calls around the checks and handle
            // acquisition below.
            lock (tempLockObject)
            {
                try
                {
                    _disconnecting = true;
                    // Disconnect tests only HasValue, so a deferred true or false both trigger the
                    // refresh here.
                    if (_updateVideoSourcesDeferredPerSettingOnOff.HasValue)
                    {
                        UpdateVideoSources(true);
                    }

                    if (Presenter != null)
                    {
                        // wireless cast stop command check
                        if (Presenter.StopWCBeforeDisonnectOrExit())
                        {
                            Logger.Log.Info("sender", "Disconnect  Waiting For WC starting");
                            //continue waiting for the wireless cast stop
                            return;
                        }

                        if (Presenter.StoppingWCBeforeClose)
                        {
                            Logger.Log.Info("sender", "Disconnect  STARTED.Waiting For WC in progess");
                            //continue waiting for the wireless cast stop
                            return;
                        }
                    }

                    Presenter?.Clear();
                    Sessions?.Clear();

                    // A nonzero handle means another disconnect is pending. Presenter and sessions
                    // have already been cleared at this point, but no new disconnect is queued.
                    if (_disconnectHandle != 0)
                    {
                        Logger.Log.Info("view", "this is bad...disconnecthandle in use");
                        Toast.Add("toast.sender", Properties.Resources.busy);
                        return;
                    }

                    // The handle is taken inside the lock, so two callers cannot both pass the
                    // zero check and both start a disconnect.
                    if (_transportsGuard.TryExecute(out _disconnectHandle))
                    {
                        Presenter?.ResetButtonControlStates(true);
                        Queue(new Action<long>(DisconnectFromSender), _disconnectHandle);
                        if (activateConnectViewNoParams)
                        {
                            Queue(new Action(ActivateConnectViewNoParams));
                        }
                    }
                    else
                    {
                        Toast.Add("toast.sender", Properties.Resources.busy);
                    }
                }
                catch (Exception e)
                {
                    Logger.Log.Error("view", "Disconnect Exp: {0}", e.ToString());
                }
            }
    }

        #region Conferencing App Setup

        private void OnConferencingAppSetupStarting()
        {
            // The setup timer runs from Starting until stopped, completed or timed out. Every exit
            // path stops it before changing the state, so no timeout fires afterwards.
            _conferencingAppSetupTimer.Start();
            OnAppConferencingSetupUpdate(AppConferencingSetupState.Starting);
        }

        private void OnConferencingAppSetupStopped()
        {
            _conferencingAppSetupTimer.Stop();
            OnAppConferencingSetupUpdate(AppConferencingSetupState.Idle);
        }

        private void OnConferencingAppSetupComplete()
        {
            _conferencingAppSetupTimer.Stop();
            OnAppConferencingSetupUpdate(AppConferencingSetupState.Complete);
        }

        /// <summary>
        /// This has event-handler arguments and marks the setup as TimedOut after stopping the
        /// timer.
        /// </summary>
        private void OnConferencingSetupTimedOut(object sender, EventArgs e)
        {
            _conferencingAppSetupTimer.Stop();
            OnAppConferencingSetupUpdate(AppConferencingSetupState.TimedOut);
        }

        #endregion

        #region Device State Machine

        void IHandle<SessionEvent>.Handle(SessionEvent message)
        {
            switch (message.Status)
            {
                // Paused sessions map to Stopped, not Paused. Statuses without a case are ignored
                // here, unlike the SenderEvent handler, which throws.
                case SessionState.PresentationStopped:
                case SessionState.PresentationPaused:
                    OnAppStatusUpdate(AppPresentationState.Stopped);
                    break;
                case SessionState.PresentationStarting:
                    OnAppStatusUpdate(AppPresentationState.Starting);
                    break;
                case SessionState.PresentationPlaying:
                    OnAppStatusUpdate(AppPresentationState.Presenting);
                    break;
                case SessionState.ConferencingAcquiring:
                    OnAppStatusUpdate(AppConferencingState.Acquiring);
                    break;
                case SessionState.ConferencingInUse:
                    OnAppStatusUpdate(AppConferencingState.InUse);
                    break;
                case SessionState.ConferencingReleasing:
                    OnAppStatusUpdate(AppConferencingState.Releasing);
                    break;
                case SessionState.ConferencingReleased:
                    OnAppStatusUpdate(AppConferencingState.Released);
                    break;
            }
        }
        #endregion

        #region All States

        private void OnAppConferencingSetupUpdate(AppConferencingSetupState conferencingSetup)
        {
            // The read of the current state and the write happen under one lock, so no other
            // update can slip in between. The nested lock taken by the four-part overload is
            // re-entered on the same thread.
            lock (_appStateSync)
            {
                var prior = _appState;
                OnAppStatusUpdate(prior.Connection, prior.Presentation, prior.Conferencing, conferencingSetup);
            }
        }

        private void OnAppStatusUpdate(AppConnectionState connection)
        {
            lock (_appStateSync)
            {
                var prior = _appState;
                OnAppStatusUpdate(connection, prior.Presentation, prior.Conferencing, prior.ConferencingSetupState);
            }
        }

        private void OnAppStatusUpdate(AppPresentationState presentation)
        {
            lock (_appStateSync)
            {
                var prior = _appState;
                OnAppStatusUpdate(prior.Connection, presentation, prior.Conferencing, prior.ConferencingSetupState);
            }
        }

        private void OnAppStatusUpdate(AppConferencingState conferencing)
        {
            lock (_appStateSync)
            {
                var prior = _appState;
                OnAppStatusUpdate(prior.Connection, prior.Presentation, conferencing, prior.ConferencingSetupState);
            }
        }

        private void OnAppStatusUpdate(AppConnectionState connection, AppPresentationState presentation,
            AppConferencingState conferencing, AppConferencingSetupState conferencingSetup)
        {
            lock (_appStateSync)
            {
                var prior = _appState;

                // An update that changes nothing returns without replacing the state or queuing a
                // change notification.
                if (prior.Connection == connection &&
                    prior.Presentation == presentation &&
                    prior.Conferencing == conferencing &&
                    prior.ConferencingSetupState == conferencingSetup)
                {
                    // no changes
                    return;
                }

                // update on change
                var updated = _appState = new AppState(connection, presentation, conferencing, conferencingSetup);

                // flag starting presentation
                if (prior.Connection == AppConnectionState.Connected &&
                    prior.Presentation == AppPresentationState.Starting &&
                    updated.Presentation == AppPresentationState.Presenting)
                {
                    _startPresentationPending = true;
                }

                // Queued while still holding the lock, so change notifications are queued in the
                // same order as the state updates.
                Queue(new Action<AppState, AppState>(OnAppStatusChanged), prior, updated);
            }
        }

        #endregion

        #region Logic

        private void OnAppStatusChanged(AppState from, AppState to)
        {
            // Only parts that changed show their old value. For example, a move from Starting to
            // Presenting logs presentation: Starting ==> Presenting, while an unchanged connection
            // logs just Connected.
            Logger.Log.Highlight("view", "app.state  { " +
                $"connection: {(from.Connection != to.Connection ? $"{from.Connection} ==> " : "")}{to.Connection} , " +
                $"presentation: {(from.Presentation != to.Presentation ? $"{from.Presentation} ==> " : "")}{to.Presentation} , " +
                $"conferencing: {(from.Conferencing != to.Conferencing ? $"{from.Conferencing} ==> " : "")}{to.Conferencing} , " +
                $"conferencing-setup: {(from.ConferencingSetupState != to.ConferencingSetupState ? $"{from.ConferencingSetupState} ==> " : "")}{to.ConferencingSetupState}" +
                " }");

            // The timestamp is taken only when conferencing enters Acquiring from some other
            // state. It is local time expressed as a TimeSpan of ticks.
            if (from.Conferencing != to.Conferencing && to.Conferencing == AppConferencingState.Acquiring)
            {
                // keep track of when the virtual speaker got plugged in from unplug
                _speakerPluginTimestamp = TimeSpan.FromTicks(DateTime.Now.Ticks);
            }

            // The presentation-audio check runs before the conferencing-setup check on every state
            // change, using the current playback device.
            CheckToStartPresentationAudio(to, _playbackAudioDevice);
            CheckConferencingAppSetup(from, to);
        }

        private void OnPlaybackSpeakerChanged(MMDevice device)
        {
            Logger.Log.Info("view", "OnPlaybackSpeakerChanged: " + device.DeviceFriendlyName);

            // Reads the current state under the lock and queues the audio check with that state
            // and the new device.
            lock (_appStateSync)
            {
                var prior = _appState;
                Queue(new Action<AppState, MMDevice>(CheckToStartPresentationAudio), prior, device);
            }
        }

        #endregion

    }
}
