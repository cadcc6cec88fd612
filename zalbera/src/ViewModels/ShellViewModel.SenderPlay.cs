/*
 * Handles what happens after a sender tries to log in, play or pause, and plugs or unplugs the
 * peripheral AV and speaker drivers that go with a session. A successful login sets the connection
 * flags, plugs drivers, may prepare a virtual display, and then either connects to canvas first or
 * plays at once; both canvas callbacks also end in PlaySender(sender). PlaySender(sender) picks a
 * screen position, takes a handle from _transportsGuard.Execute and queues PlaySender(handle,
 * position), which hands the play to Presenter or puts it off until the virtual display is
 * plugged. Play, pause and login-failure paths hand their handle back through
 * _transportsGuard.Complete. Driver plugging is gated on shared flags such as _disconnecting,
 * _inRestartSequence and _shuttingDown, and is serialized by _avDriversPluggedLockObject and
 * _plugSpeakerLock.
 */
using zalbera.app;
using zalbera.app.Settings;
using zalbera.Events;
using zalbera.Navigation;
using zalbera.Properties;
using zalbera.services;
using zalbera.utilities;
using zalbera.utilities.controls;
using zalbera.ViewModels;
using Caliburn.Micro;
using Caliburn.Micro.Toolkit.ComponentModel;
using Crestron.Zalbera.Canvas;
using Crestron.Zalbera.Canvas.messaging.data;
using Crestron.Zalbera.Common;
using Crestron.Zalbera.Common.Impl;
using Crestron.Zalbera.Common.Impl.Logger;
using Crestron.Zalbera.Common.Interfaces;
using Crestron.Zalbera.Common.Interfaces.Canvas;
using Crestron.Zalbera.Common.Interfaces.Peripheral;
using Crestron.Zalbera.Presentation.Core;
using Crestron.Zalbera.Presentation.Core.Enums;
using Crestron.Zalbera.Presentation.Core.Interfaces;
using Crestron.Zalbera.Service;
using NAudio.CoreAudioApi.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using Drawing = System.Drawing;
using System.Threading;
using System.ComponentModel;
using CSharp.Toolkit.Extensions;
using System.Security;
using Threading = System.Threading.Tasks;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using Microsoft.Win32;
using Crestron.Zalbera.Common.Impl.Canvas.messaging.data;
using System.Management;
using System.Windows.Forms;
using Screen = System.Windows.Forms.Screen;
using Wpf.Toolkit;
using Task = System.Threading.Tasks.Task;
using System.Windows.Threading;
using Timer = System.Timers.Timer;
using Window = System.Windows.Window;
using System.IO.MemoryMappedFiles;
using System.IO.Pipes;
using Settings = zalbera.app.Settings.Settings;
using SWF = System.Windows.Forms;
using System.Net.Http;
using System.IO.Compression;

namespace zalbera.ViewModels
{
    public partial class ShellViewModel : ConductorEx<ScreenEx>, NAudio.CoreAudioApi.Interfaces.IMMNotificationClient,
        IHandle<Navigation.INavigationEvent>, IHandle<ToastEvent>, IHandle<AudioDeviceEvent>,
        IHandle<ConnectionStatusEvent>,
        IHandle<SenderEvent>, IHandle<CanvasStatusEvent>, IHandle<SessionEvent>
    {
        private void OnSenderLoginFailed(long handle, IZalbeRaReceiverEndpoint endpoint, string name, string address, ZalbeRaService sender, ErrorCode code, string message)
        {
            // Passes the arguments unchanged to OnSenderLoginFailedTask through Queue, so the
            // status bar and toast updates run wherever Queue schedules its work, not on the
            // thread that raised the failure.
            Queue(new Action<long, IZalbeRaReceiverEndpoint, string, string, ZalbeRaService, ErrorCode, string>(OnSenderLoginFailedTask), handle, endpoint, name, address, sender, code, message);
        }

        private void OnSenderLoginFailedTask(long handle, IZalbeRaReceiverEndpoint endpoint, string name, string address, ZalbeRaService sender, ErrorCode code, string message)
        {
            try
            {
                // The flags are cleared and the spinner hidden before branching, so every error
                // code leaves the shell in a not-logged-in state.
                Log.Error("sender", "Log-In.FAILED  code= {0}  message= {1}", code, message);
                IsConnectionInProgress = false;
                IsLoggedIn = false;
                StatusBar.ErrorMessage = message;
                HideSpinner();

                // A missing or wrong security code keeps the user on the current view and asks for
                // the code again. The other branches navigate back instead.
                if (code == ErrorCode.InvalidSecurityCode || code == ErrorCode.SecurityCodeRequired)
                {
                    StatusBar.ConnectionStatus = Properties.Resources.connection_status_login_required;
                    StatusBar.ConnectionStatusIcon = AppResources.GetAppResource<Geometry>("IconStatusDisconnectedClosed", Geometry.Empty);

                    // SecurityCodeRequired is the first prompt, so only InvalidSecurityCode gets
                    // the "incorrect code" toast.
                    if (code == ErrorCode.InvalidSecurityCode)
                        Toast.Add("toast.sender", Properties.Resources.incorrect_code_entered);

                    // The success callback retries the connection through OnPresent with the same
                    // endpoint and the name, address and code the prompt returns. The final true
                    // argument is passed as given to RequestEndpointCode.
                    RequestEndpointCode(name, address,
                        (n, a, c) => OnPresent(endpoint, n, a, c),
                        OnRequestEndpointCodeFailed, true);
                }
                else if (code == ErrorCode.HttpsCertificatesValidationFailed)
                {
                    // Certificate validation failures get their own status text, toast and taskbar
                    // message, so the user can tell them apart from a general login failure.
                    NavigateBack();
                    StatusBar.Quality = ConnectionQualityBehavior.QualityType.Disconnected;
                    StatusBar.ConnectionStatus = Properties.Resources.connection_status_failed_to_connect;
                    StatusBar.ConnectionStatusIcon = AppResources.GetAppResource<Geometry>("IconStatusDisconnectedClosed", Geometry.Empty);
                    var status = Properties.Resources.connection_status_invalid_certificate;
                    Toast.Add("toast.sender", status);
                    TaskbarIcon.Toast(status);
                    TaskbarIcon.Status = status;
                }
                else
                {
                    // Any other code, including ones not listed here, ends up in this generic
                    // login-failed handling.
                    NavigateBack();
                    StatusBar.Quality = ConnectionQualityBehavior.QualityType.Disconnected;
                    StatusBar.ConnectionStatus = Properties.Resources.msg_login_failed;
                    StatusBar.ConnectionStatusIcon = AppResources.GetAppResource<Geometry>("IconStatusDisconnectedClosed", Geometry.Empty);
                    var status = Properties.Resources.AM22_CheckConnectionText;

                    Toast.Add("toast.sender", status);
                    TaskbarIcon.Toast(status);
                    TaskbarIcon.Status = status;
                }
            }
            catch (Exception ex)
            {
                // The exception is only logged. The finally block still releases the handle and
                // re-enables the menu.
                Log.Error("sender", "Log-In.FAILED.EXCEPTION  {0}", ex);
            }
            finally
            {
                IsConnectionInProgress = false;
                // Runs even when the handling above throws, so the handle taken for this login
                // attempt goes back to the guard and the main menu becomes usable again.
                _transportsGuard.Complete(handle);
                MainMenuEnabled = true;
            }
        }
        private void OnFailedCanvasConnection(CanvasService servce, ErrorCode errCode, string message, ZalbeRaService sender)
        {
            // A failed canvas connection does not end the session. The status shows why, and
            // presenting goes on without wireless conferencing.
            if (errCode == ErrorCode.HttpsCertificatesValidationFailed)
            {
                Toast.Add("toast.canvas.connect", Properties.Resources.connection_status_invalid_certificate);
                StatusBar.ConnectionStatus = Properties.Resources.connection_status_invalid_certificate;
                StatusBar.ErrorMessage = Properties.Resources.connection_status_invalid_certificate;
            }
            else
            {
                StatusBar.ConnectionStatus = Properties.Resources.connection_status_failed_to_connect;
                StatusBar.ErrorMessage = Properties.Resources.AM22_Canvas_Error_Connect;
            }
            Presenter.ShowWirelessConferencing = Visibility.Collapsed;
            Presenter.Clear();
            // The sender is still played after a canvas failure, the same as after a canvas
            // success.
            PlaySender(sender);
        }
        private void PlaySender(ZalbeRaService sender)
        {
            // The session can drop between login and this call. If either flag is false, the user
            // goes back to the connect view in search mode and no play is queued.
            if (!IsConnected || !IsLoggedIn)
            {
                HideSpinner();
                Log.Warn("sender", "PlaySender. Session has been disconnected. Aborting Play. Endpoint is now null: " + (sender.Endpoint == null ? "true" : "false"));
                ActivateConnectView(null, ConnectViewModel.Option.Search, null);
                return;
            }

            // When projection is locked, no play is attempted and only the single screen position
            // is selected.
            if (!sender.IsProjectionLocked)
            {
                // SelectScreenPosition returns None when no position can be used. The position the
                // receiver reports as occupied is passed in, along with whether multiple positions
                // are supported.
                ScreenPosition pos = SelectScreenPosition(IsScreenPositionsSupported, sender.OccupiedScreenPosition);
                if (pos != ScreenPosition.None)
                {
                    if (!sender.IsAutoPresentDisabled)
                    {
                        // The handle from Execute is carried through Queue into PlaySender(handle,
                        // position). That method, or Presenter.PlaySender, must later pass it to
                        // Complete.
                        var handle = _transportsGuard.Execute();
                        Queue(new Action<long, ScreenPosition>(PlaySender), handle, pos);
                    }
                }
                else
                {
                    // Falls back to the single position when none could be chosen. No play is
                    // queued in this case.
                    SelectScreenPosition(ScreenPosition.Single);
                }
                // The presenter view is activated for an unlocked sender, even when auto-present
                // is disabled and nothing was queued.
                ActivatePresenter(false);
            }
            else
            {
                SelectScreenPosition(ScreenPosition.Single);
            }
        }

        private void OnSuccesfulCanvasConnection(ZalbeRaService sender)
        {
            // Canvas support is shown before playing. InitiateWCConnect is called only after the
            // play request has been issued.
            Presenter.ShowCanvasSupport = Visibility.Visible;
            PlaySender(sender);
            Presenter.InitiateWCConnect();
        }
        private void OnSenderLoggedIn(ZalbeRaService sender)
        {
            Log.Info("sender", "OnSenderLoggedIn: " + sender.LoggedInProductId);
          
            // Devices whose product id contains PRODUCT_AM100 or PRODUCT_AM101 are treated as
            // lacking virtual display support. With no product id the flag keeps whatever value it
            // had before.
            if (!string.IsNullOrEmpty(sender.LoggedInProductId))
            {
                _isVirtDisplaySupportedByDevice = !sender.LoggedInProductId.Contains(PRODUCT_AM100, true) &&
                    !sender.LoggedInProductId.Contains(PRODUCT_AM101, true);
            }
            else
            {
                Log.Error("sender", "LoggedInProductId is null or empty. Can't determine device type ");
            }
            Log.Info("sender", String.Format("Virtual display is supported by device: {0}", _isVirtDisplaySupportedByDevice));

            // On such devices the virtual video source is removed and the virtual display
            // unplugged, so they can't be selected or left active.
            if (!_isVirtDisplaySupportedByDevice)
            {
                RemoveCrestronVirtualVideoSource();
                UnplugVDisplay();
            }

            // CanPlugAvDrivers, reached through PlugAvDrivers below, refuses while _disconnecting
            // is true, so the flag must be cleared before that call.
            _disconnecting = false;

            OnAppStatusUpdate(AppConnectionState.Connected);

            var status = Properties.Resources.msg_connected;
            Toast.Add("toast.sender", status);

            // A projection lock is reported both as a toast and on the taskbar, and the taskbar
            // status shows the lock instead of the plain connected text.
            if (sender.IsProjectionLocked)
            {
                var msg = Resources.msg_projection_locked;
                Toast.Add("toast.projection-lock", msg);
                TaskbarIcon.Toast(msg);
            }
            TaskbarIcon.Status = sender.IsProjectionLocked ? Properties.Resources.connection_status_projection_locked : status;
            TaskbarIcon.Blink = true;
            IsConnectionInProgress = false;
            IsConnected = true;
            // PlaySender checks IsConnected and IsLoggedIn, so both must be true before any of the
            // PlaySender calls further down.
            IsLoggedIn = true;

            if (IsForceCrestronAudioDriverEnabled())
            {
                PlugSpeakerDriver();
            }
            
            // isConnecting=true makes PlugAvDrivers plug at once with the sender's peripheral
            // formats instead of starting the debounce.
            PlugAvDrivers(true);

            if (SelectedVideoSource.IsCrestronVirtualDisplay)
            {
                Log.Info("sender", "OnSenderLoggedIn: Calling SetUpVirtualDisplay for: " + SelectedVideoSource.DeviceName);
                // This flag makes PlaySender(handle, position) hold off playing until the virtual
                // display reports plugged. playDeferred stops SetUpVirtualDisplay from starting
                // its own monitoring, because PlaySender starts it when needed.
                _playVirtualDisplayDeferredUntilPlugged = true;
                SetUpVirtualDisplay(playDeferred: true);
            }

            Connecter.ReportSuccessfulConnection(sender.Endpoint);

            // The transport state starts as stopped after login, whatever state the previous
            // session left.
            Presenter.IsStopped = true;
            Presenter.IsPlaying = false;
            Presenter.IsPaused = false;
            IsModeratorMode = false;

            StatusBar.UpdateConnectionStatus(sender, IsConnectionInProgress, IsModeratorMode);

            var endpoint = sender.Endpoint;
            Log.Info("sender", "LoggedIn  endpoint= {0}  occupied= {1}", endpoint, sender.OccupiedScreenPosition);
            Presenter.IsVolumeControlSupported = sender.IsAudioVolumeSupported;
            // Multiple screen positions are offered only when the receiver reports a Multiple
            // layout. PlaySender(sender) reads this through SelectScreenPosition.
            IsScreenPositionsSupported = sender.ScreenLayout == ScreenLayout.Multiple;

            StatusBar.ResetClock();
            StatusBar.AverageResponseTime.Reset();

            LoginToggle.IsSelected = true;
            LoginToggle.IsEnabled = false;
            Presenter.SetSelectState(PresentingViewModel.ButtonVMTypes.StopToggle, false);
            Log.Debug("PresDockSync", "OnSenderLoggedIn (ShellViewModel): Stop select = false");
            Presenter.SetSelectState(PresentingViewModel.ButtonVMTypes.PlayPauseToggle, false);
            // The play/pause button stays disabled while projection is locked.
            Presenter.SetEnableState(PresentingViewModel.ButtonVMTypes.PlayPauseToggle, !sender.IsProjectionLocked);

            MutePlaybackAudioDevice(Presenter.MuteToggle.IsSelected);
            IsRemoteViewSettable = sender.IsRemoteViewSupported;

            // When the receiver can't change remote view, the local setting mirrors the receiver.
            // Otherwise the local preference is pushed to the receiver, and the success and
            // failure callbacks are ignored.
            if (!IsRemoteViewSettable)
            {
                IsRemoteViewEnabled = sender.IsRemoteViewEnabled;
            }
            else
            {
                sender.SetIsRemoteViewEnabled(IsRemoteViewEnabled, (s, o, n) => { }, (s, c, m, d) => { });
                StatusBar.RemoteView = RemoteView;
            }

            Presenter.Clear();

            // Canvas-capable endpoints connect to canvas first, and playing starts from its
            // success or failure callback. Other endpoints play at once with wireless conferencing
            // hidden.
            if (sender.Endpoint.IsCanvasSupported)
            {
                var settings = IoC.Get<Settings>();

                // Session delegation option. Default to Participant for none.
                var delegationOption = SessionDelegationOption.DelegateAsParticipant;
                // A stored option is cast straight to SessionDelegationOption. With no stored
                // value, the participant default above is kept.
                if (settings.SessionDelegationOption.HasValue)
                {
                    delegationOption = (SessionDelegationOption)settings.SessionDelegationOption.Value;
                }

                // Wait for the username to be set before continuing
                for (var retries = _splashFramesTotal; !_userNameFilled && !_eventUserNameReady.WaitOne(1000); retries--)
                {
                    if (retries == 0)
                    {
                        break;
                    }
                    Log.Info("sender", "Awaiting User name");
                }

                // Both callbacks capture this sender, so OnFailedCanvasConnection and
                // OnSuccesfulCanvasConnection play the sender that logged in here.
                CanvasService.Instance.ConnectCanvas(sender, settings.EncryptMessageChannel, settings.ValidateTrustedCertificate, settings.UserName, settings.LocalCulture, delegationOption,
                    (source, code, message) => OnFailedCanvasConnection(source, code, message, sender),
                                 source => OnSuccesfulCanvasConnection(sender));

                // The presenter's tool is offered only in the NONE and QE modes. The endpoint and
                // passcode are given to PresentersTool in either case.
                Presenter.ShowPresentersToolSupport = settings.Mode == Settings.ModeType.NONE || settings.Mode == Settings.ModeType.QE;
                PresentersTool.Endpoint = sender.Endpoint;
                PresentersTool.Pincode = sender.Passcode;
            }
            else
            {
                Presenter.ShowWirelessConferencing = Visibility.Collapsed;
                PlaySender(sender);
                Presenter.ShowPresentersToolSupport = false;
            }
            ShowPersistentBorderWindow();
        }

        /// <summary>
        /// Returns true only when wireless conferencing is supported and the setting holds true. A
        /// missing value counts as false.
        /// </summary>
        private bool IsForceCrestronAudioDriverEnabled()
        {
            if (Settings.IsWcSupported)
            {
                var forceAudioDriver = Settings.IsForceCrestronAudioDriverEnabled;
                if (forceAudioDriver.HasValue)
                {
                    return forceAudioDriver.Value;
                }
            }
            return false;
        }

        /// <summary>
        /// Marks the transport as connected only. IsLoggedIn stays as it was until
        /// OnSenderLoggedIn, so PlaySender still refuses to play.
        /// </summary>
        private void OnSenderConnected(ZalbeRaService sender)
        {
            Log.Info("sender", "OnSenderConnected: Connected. Active Sender: " + sender.Active.Name);
            WCManager?.UpdateCommState(true);

            IsConnected = true;
        }

        private void PlugSpeakerDriver()
        {
            // Shares _plugSpeakerLock with UnplugSpeakerDriver, so plugging and unplugging the
            // speaker driver can't overlap.
            lock (_plugSpeakerLock)
            {
                Log.Info("sender", "PlugSpeakerDriver");
                WCManager?.PlugSpeakerDriver();
            }
        }

        private void UnplugSpeakerDriver()
        {
            lock (_plugSpeakerLock)
            {
                // The unplug request is sent only while _speakerIsPlugged is true.
                if (_speakerIsPlugged)
                {
                    Log.Info("sender", "UnplugSpeakerDriver");
                    WCManager?.UnplugSpeakerDriver();
                }
            }
        }

        internal void PlugAvDrivers(bool isConnecting = false)
        {
            // The gate is checked before taking the lock. The debounced action below checks it
            // again, since the state can change during the five-second delay.
            if (CanPlugAvDrivers())
            {
                lock (_avDriversPluggedLockObject)
                {
                    // The peripheral formats come only from the sender named "selrono" (the m360 sender).
                    // SingleOrDefault throws if more than one sender has that name.
                    var sender = _sender.Senders.SingleOrDefault((IZalbeRaSender s) => s.Name == "selrono");
                    if (sender != null)
                    {
                        // On connect the drivers are plugged right away with the sender's audio
                        // and video peripheral formats. Lock re-entry on the same thread is
                        // allowed by Monitor, so the inner lock does not block.
                        if (isConnecting)
                        {
                            lock (_avDriversPluggedLockObject)
                            {
                                Log.Info("sender", "PlugAvDrivers: Plugging upon connect/login");
                                WCManager.PlugAvDrivers(sender.PeripheralAudioFormat, sender.PeripheralVideoFormat,
                                                        IsForceCrestronAudioDriverEnabled());
                            }
                        }
                        else
                        {
                            Log.Info("sender", "PlugAvDrivers: Starting debouncing for plugging or unplugging as necessary upon status update...");
                            // One PropertyDebounce is created on first use and reused afterwards.
                            // Later status updates call Reset and Update on it, so bursts of
                            // updates collapse into one plug/unplug pass five seconds after the
                            // last one.
                            if (_startPlugAvDrivers == null)
                            {
                                _startPlugAvDrivers = new PropertyDebounce(Dispatcher, () =>
                                {
                                    Queue(new Action(() =>
                                    {
                                        lock (_avDriversPluggedLockObject)
                                        {
                                            if (CanPlugAvDrivers())
                                            {
                                                Log.Info("sender",
                                                        "PlugAvDrivers: Plugging or unplugging as necessary upon status update...");
                                                // The parameterless overload is left to decide
                                                // whether to plug or unplug for the current state.
                                                WCManager.PlugAvDrivers();
                                            }
                                        }
                                    }));
                                }, TimeSpan.FromSeconds(5), true);
                            }
                            else
                            {
                                _startPlugAvDrivers.Reset();
                                _startPlugAvDrivers.Update();
                            }
                        }

                        // Posted to the dispatcher whenever the "selrono" sender exists, whether
                        // the drivers were plugged now or only debounced.
                        Dispatcher.BeginInvoke(new Action(OnConferencingAppSetupStarting));
                    }
                }
            }
        }

        /// <summary>
        /// Update checks are allowed only when no WCManager exists.
        /// </summary>
        public bool CanCheckForUpdates
        {
            get { return WCManager == null; }
        }

        private bool CanPlugAvDrivers()
        {
            // All conditions must hold: a WCManager exists, the peripheral host minimum version is
            // met, the conferencing app is not waiting to close, no restart is in progress, the
            // user is logged in, and the app is neither disconnecting nor shutting down.
            bool canPlugAvDrivers = WCManager != null && PeripheralWrapper.PHostMinVerMet
                                    && (WaitForWCClosingState == WaitForClosingState.Idle) && !_inRestartSequence && _isLoggedIn && !_disconnecting
                                    && !_shuttingDown;

            if (!canPlugAvDrivers)
            {
                Log.Warn("sender", $"{nameof(CanPlugAvDrivers)}: Cannot plug AV drivers at this time. WCManager is null?: {WCManager == null} "
                                    + $"PHostMinVerMet: {PeripheralWrapper.PHostMinVerMet}. "
                                    + $"WaitForWCClosingState: {WaitForWCClosingState}. In restart sequence: {_inRestartSequence} "
                                    + $"Is logged in: {_isLoggedIn} Is diconnecting: {_disconnecting} Is shutting down: {_shuttingDown}");
            }

            return canPlugAvDrivers;
        }

        internal void UnplugAvDrivers()
        {
            // Requires fewer conditions than CanPlugAvDrivers. Login, disconnecting and shutdown
            // state are not checked, so unplugging can still run while a session is being torn
            // down.
            if (WCManager != null && PeripheralWrapper.PHostMinVerMet && !_inRestartSequence)
            {
                lock (_avDriversPluggedLockObject)
                {
                    // Unplugging happens only when _avDriversPlugged says the drivers are in, and
                    // only if the "selrono" sender is present. OnConferencingAppSetupStopped is
                    // posted only after an actual unplug.
                    if (_avDriversPlugged)
                    {
                        var sender = _sender.Senders.SingleOrDefault((IZalbeRaSender s) => s.Name == "selrono");
                        if (sender != null)
                        {
                            WCManager.UnplugAvDrivers();

                            Dispatcher.BeginInvoke(new Action(OnConferencingAppSetupStopped));
                        }
                    }
                    else
                    {
                        Log.Warn("sender", "UnplugAvDrivers: AV drivers were not plugged. Skipping.");
                    }
                }
            }
            else
            {
                Log.Warn("sender", $"{nameof(PlugAvDrivers)}: Cannot unplug AV drivers at this time. WCManager is null?: {WCManager == null} "
                                    + $"PHostMinVerMet: {PeripheralWrapper.PHostMinVerMet}. "
                                    + $"In restart sequence: {_inRestartSequence}");
            }
        }

        public void ForcePeripheralHostRestart()
        {
            Log.Warn("sender", "ForcePeripheralHostRestart");
            // While this flag is set, both CanPlugAvDrivers and UnplugAvDrivers refuse to act, so
            // no driver changes run during the reset.
            _inRestartSequence = true;
            WCManager?.PeripheralOperation(null, PeripheralOp.Reset);
        }

        public string Code
        {
            get { return _code; }
            // UpdateProperty calls OnCodeChanged with the old and new values.
            set { UpdateProperty(ref _code, value, OnCodeChanged); }
        }

        private void OnCodeChanged(string old, string @new)
        {
            NotifyOfPropertyChange(nameof(Code));
            // ShowCode and HideCode are computed from Address, not Code. They are raised here so
            // their bindings are refreshed whenever the code changes.
            NotifyOfPropertyChange(nameof(ShowCode));
            NotifyOfPropertyChange(nameof(HideCode));
            StatusBar.Code = @new;
        }

        public bool ShowCode
        {
            // True when Address has any non-whitespace text. HideCode is always its opposite.
            get { return !string.IsNullOrWhiteSpace(Address); }
        }

        public bool HideCode
        {
            get { return !ShowCode; }
        }

        private void SetSenderProperties(ZalbeRaService sender, Settings settings)
        {
            sender.SetVideoCodec(settings.PreferredCodec, (s, o, n) => { }, (s, c, m, d) => { });
            // Quality and frame rate are rounded to whole numbers with Math.Round's default
            // midpoint rule. For example 29.5 becomes 30 and 72.5 becomes 72.
            sender.SetVideoQuality((int) Math.Round(settings.Quality), (s, o, n) => { }, (s, c, m, d) => { });
            sender.SetVideoMaxFps((int) Math.Round(settings.Fps), (s, o, n) => { }, (s, c, m, d) => { });
            // Realtime mode asks for low latency. Otherwise the sender chooses automatically.
            sender.SetLatency(settings.IsRealtime ? Latency.Low : Latency.Auto, (s, o, n) => { }, (s, c, m, d) => { });
            SetSenderVideoSource(sender, SelectedVideoSource);
        }

        private void PlaySender(long handle, ScreenPosition position)
        {
            // The same disconnect check as PlaySender(sender), repeated because the queued call
            // can run after the session dropped. Here the handle is also released before
            // returning.
            if (!IsConnected || !IsLoggedIn)
            {
                HideSpinner();
                Log.Warn("sender", "PlaySender. Session has been disconnected. Aborting Play. Endpoint is now null: " + (Presenter.Sender.Endpoint == null ? "true" : "false"));
                ActivateConnectView(null, ConnectViewModel.Option.Search, null);
                _transportsGuard.Complete(handle);
                return;
            }
            try
            {
                // The presenter view is activated with the sessions panel only when a sessions
                // object exists and is active.
                ActivatePresenter(Sessions != null && Sessions.IsActive);

                // Play is put off only for a virtual display source, while a play is waiting for
                // it to be plugged, and unless _playVirtualDisplayNowIfApplicable asks to play
                // now.
                if (SelectedVideoSource.IsCrestronVirtualDisplay &&
                    _playVirtualDisplayDeferredUntilPlugged &&
                    !_playVirtualDisplayNowIfApplicable)
                {
                    // The handle is released right away because the deferred play starts later,
                    // either from PlaySenderDelayed or after monitoring sees the display plugged.
                    _transportsGuard.Complete(handle);

                    if (_virtDisplayPlugged)
                    {
                        Log.Info("sender", "PlaySender: Display is plugged. Play for: " + SelectedVideoSource.DeviceName + " will be executed after a delay.");
                        PlaySenderDelayed();
                    }
                    else
                    {
                        Log.Info("sender", "PlaySender: Display is not yet plugged. Starting monitoring...");
                        MonitorForVirtualDisplayPlugged();
                    }
                }
                else
                {
                    // The play-now flag applies to a single play, so it is cleared once used. The
                    // handle goes on to Presenter.PlaySender instead of being completed here.
                    _playVirtualDisplayNowIfApplicable = false;
                    Log.Info("sender", "PlaySender: Selected Video Source to play: " + SelectedVideoSource.DeviceName);
                    Presenter.PlaySender(handle, position);
                }
            }
            catch (Exception ex)
            {
                Log.Error("sender", "Play.STARTED.EXCEPTION  {0}", ex);
                // If the play throws before reaching the presenter, the handle is released here so
                // the guard is not left holding it.
                _transportsGuard.Complete(handle);
            }
        }

        private void SetUpVirtualDisplay(bool playDeferred = false)
        {
            Log.Info("video", "SetUpVirtualDisplay");
            // Does nothing while the display is already plugged. Otherwise the source shows the
            // _refreshing text until the plug shows up.
            if (!_virtDisplayPlugged)
            {
                SelectedVideoSource.DisplayName = SelectedVideoSource.SourceName = _refreshing;
                PlugVDisplay();
                // Monitoring starts here only for a play that is not deferred and only when none
                // is already running. A deferred play leaves monitoring to PlaySender(handle,
                // position).
                if (!playDeferred && !_virtualPluggedMonitoringInProgress)
                {
                    MonitorForVirtualDisplayPlugged();
                }
            }
        }

        private void PauseSender(long handle)
        {
            try
            {
                Log.Info("sender", "Pause.STARTED");
                Toast.Add("toast.sender", Properties.Resources.msg_pausing);
                StatusBar.ConnectionStatus = Properties.Resources.connection_status_pausing;
                StatusBar.ErrorMessage = string.Empty;

                // The handle is passed into both callbacks, so the pause outcome, success or
                // failure, releases it there. The catch covers only an exception thrown by the
                // Pause call itself.
                _sender.Pause((s) => OnSenderPauseComplete(handle, s),
                              (s, c, m) => OnSenderPauseFailed(handle, s, c, m)
                             );
            }
            catch (Exception ex)
            {
                Log.Error("sender", "Pause.STARTED.EXCEPTION  {0}", ex);
                _transportsGuard.Complete(handle);
            }
        }

        private void OnSenderPauseComplete(long handle, ZalbeRaService sender)
        {
            try
            {
                // Releasing the handle in finally keeps the guard from staying busy even if the
                // logging throws.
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

        private void OnSenderPauseFailed(long handle, ZalbeRaService sender, ErrorCode code, string message)
        {
            try
            {
                Log.Error("sender", "Pause.FAILED  code= {0}  message= {1}", code, message);
                // The status bar is rebuilt from the sender's current state, which undoes the
                // "pausing" text set by PauseSender.
                StatusBar.UpdateConnectionStatus(sender, IsConnectionInProgress, IsModeratorMode);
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

        /// <summary>
        /// Handles the paused state reported by the sender, separate from the completion callback
        /// of a pause request, so it also covers pauses started elsewhere, such as by a moderator.
        /// </summary>
        private void OnSenderPaused(ZalbeRaService sender)
        {
            Log.Info("sender", "Paused");

            OnAppStatusUpdate(AppPresentationState.Paused);

            // The message depends on moderator mode, so the user can tell a moderator pause from
            // their own.
            var status = IsModeratorMode ? Properties.Resources.msg_sender_on_paused_moderator_control : Properties.Resources.msg_sender_on_paused;
            Toast.Add("toast.sender", status);
            TaskbarIcon.Status = status;

            Presenter.IsStopped = false;
            Presenter.IsPlaying = false;
            Presenter.IsPaused = true;
            StatusBar.UpdateConnectionStatus(sender, IsConnectionInProgress, IsModeratorMode);
            // The session clock stops while paused. OnSenderLoggedIn resets it on the next login.
            StatusBar.StopClock();
            Presenter.SetSelectState(PresentingViewModel.ButtonVMTypes.StopToggle, false);
            Presenter.SetEnableState(PresentingViewModel.ButtonVMTypes.StopToggle, true);
            Log.Debug("PresDockSync", "OnSenderPaused: (ShellViewModel): Stop select = false, Stop enable = true");
            Presenter.SetSelectState(PresentingViewModel.ButtonVMTypes.PlayPauseToggle, false);
            // Play/pause stays disabled under a projection lock. Its unselected label changes to
            // "resume" so the next press continues the paused presentation.
            Presenter.SetEnableState(PresentingViewModel.ButtonVMTypes.PlayPauseToggle, !sender.IsProjectionLocked);
            Presenter.PlayPauseToggle.UnselectedText = Properties.Resources.play_status_resume;
        }
    }
}
