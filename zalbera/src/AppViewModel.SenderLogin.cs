/*
 * Drives the sender side of a session: it turns a typed address into a receiver endpoint, logs in
 * (asking for a code when needed), then starts, stops, pauses and disconnects, and reflects each
 * outcome in bindable status properties, toggles, toasts and the taskbar icon. A request enters at
 * OnPresent(name, address, code), is queued to the string OnPresentTask, goes through
 * ResolveHostname or QueryEndpoint, and comes back through OnPresent(endpoint, ...) to the
 * endpoint OnPresentTask. That method picks one of three paths: PlaySender, LoginToSender, or
 * RequestEndpointCode, whose answer re-enters OnPresent. Each _sender operation takes a success
 * and a failure callback, and many of those callbacks are handed back through Queue before they
 * touch state. A handle from _transportsGuard is threaded through each login, play, stop and
 * disconnect and passed to Complete on their exit paths; the OnSender methods that take only the
 * service set the UI for each sender state.
 */
using System;
using System.ComponentModel.Composition;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using Caliburn.Micro;
using Caliburn.Micro.Toolkit;
using Caliburn.Micro.Toolkit.ComponentModel;

using zalbera.app;
using zalbera.app.index;
using zalbera.services;
using zalbera.services.definitions;
using zalbera.utilities;
using zalbera.utilities.controls;
using zalbera.ViewModels;

using CSToolkitLog = CSharp.Toolkit.Logging.Log;
using IMMNotificationClient = NAudio.CoreAudioApi.Interfaces.IMMNotificationClient;
using PresentationError = zalbera.services.definitions.ErrorCode;
using QualityType = zalbera.utilities.controls.ConnectionQualityBehavior.QualityType;

namespace zalbera
{
    public partial class AppViewModel : ScreenEx, IMMNotificationClient
    {

        #region IZalbeRaSenderClient

        /// <summary>
        /// Failure callback given to QueryEndpoint. It clears the in-progress flag, marks the link
        /// as disconnected and shows the unreachable address in the status line. The toast text is
        /// chosen from the error code, and the same text goes to the in-app toast, the taskbar
        /// balloon and the taskbar status.
        /// </summary>
        private void OnQueryFailed(string address, zalbera.services.definitions.ErrorCode code, string message)
        {
            CSToolkitLog.Error("sender", "OnQueryFailed: address: {0}  error code: {1}  message: {2}", address, code, message);

            IsConnectionInProgress = false;
            Quality = QualityType.Disconnected;
            ConnectionStatus = string.Format(zalbera.Properties.Resources.connection_status_failed_to_reach, address);
            ConnectionStatusIcon = AppResources.GetAppResource("IconStatusDisconnectedClosed", Geometry.Empty);

            string toast = string.Empty;
            // UnSecureChannel gets the secure-channel-required text, and any other code gets the
            // generic failed-to-reach text.
            if (code == PresentationError.UnSecureChannel)
            {
                toast = zalbera.Properties.Resources.connection_status_secure_channel_required;
            }
            else
            {
                toast = zalbera.Properties.Resources.msg_failed_to_reach;
            }

            Toast.Add("toast.sender", toast);
            TaskbarIcon.Toast(toast);
            TaskbarIcon.Status = toast;
        }

        /// <summary>
        /// Entry point for a raw address string. The second argument becomes the address parameter
        /// of the queued OnPresentTask overload.
        /// </summary>
        private void OnPresent(string name, string endpoint, string code)
        {
            Queue(new Action<string, string, string>(OnPresentTask), name, endpoint, code);
        }

        /// <summary>
        /// Entry point once a receiver endpoint is known. It is also the re-entry point after a
        /// code prompt, and it queues the endpoint overload of OnPresentTask.
        /// </summary>
        private void OnPresent(zalbera.services.IZalbeRaReceiverEndpoint endpoint, string name, string address, string code)
        {
            Queue(new Action<zalbera.services.IZalbeRaReceiverEndpoint, string, string, string>(OnPresentTask), endpoint, name, address, code);
        }

        public static bool IsValidIpAddress(string address)
        {
            IPAddress ip;
            if (!IPAddress.TryParse(address, out ip) ||
                ip == null ||
                ip.AddressFamily != AddressFamily.InterNetwork)
            {
                return false;
            }

            byte[] bytes = ip.GetAddressBytes();

            if (bytes.Length != 4)
            {
                return false;
            }

            // e.g. 0.x.x.x
            if (bytes[0] == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// First stage of presenting. It marks the connection as in progress, calls CloseAll,
        /// refreshes the status and pushes the three encryption settings to _sender before any
        /// network step, so resolve and query run with them. A non-IPv4 address is resolved, and
        /// the result comes back here through OnPresent as a literal. A literal address is queried,
        /// and success continues in the endpoint overload below.
        /// </summary>
        private void OnPresentTask(string name, string address, string code)
        {
            CSToolkitLog.Error("sender", "OnPresentTask  name: {0}  address: {1}  code: {2}", name, address, code.Hash());

            try
            {
                IsConnectionInProgress = true;

                CloseAll();

                UpdateConnectionStatus(_sender);

                var settings = IoC.Get<SettingsViewModel>();

                CSToolkitLog.Info("sender",
                    "OnPresentTask: Encrypt Probe Request: {0}, Encrypt Message Channel: {1}, Validate Trusted Certificate: {2} ",
                    settings.EncryptProbeRequest, settings.EncryptMessageChannel, settings.ValidateTrustedCertificate);
                // Set before ResolveHostname and QueryEndpoint, so the settings in force for the
                // probe are the ones the user currently has.
                _sender.SetEncryptSetting(settings.EncryptProbeRequest, settings.EncryptMessageChannel, settings.ValidateTrustedCertificate);

                // Host names stop here. The resolver's callback sends the resolved address back
                // through OnPresent, so this method runs a second time with an IP literal.
                if (!IsValidIpAddress(address))
                {
                    ResolveHostname(
                        address,
                        (h, a) =>
                        {
                            // The callback's first value takes the place of name, and the code
                            // entered by the user is carried through unchanged.
                            OnPresent(h, a, code);
                        },
                        OnResolveHostnameFailed
                    );
                    return;
                }

                if (!(!string.IsNullOrWhiteSpace(LastConnectedIPAddress) &&
                    string.Equals(LastConnectedIPAddress, address, StringComparison.InvariantCultureIgnoreCase)))
                {
                    if (IsLoggedIn)
                    {
                        Queue(new Action(DisconnectNonBlocking));
                    }
                }

                // On success, execution continues at OnPresent with the endpoint, the address and
                // the original name and code. On failure it goes to OnQueryFailed.
                QueryEndpoint(
                    address,
                    (a, e) =>
                    {
                        OnPresent(e, name, a, code);
                    },
                    OnQueryFailed
                );
                return;
            }
            catch (Exception ex)
            {
                // Clears the in-progress flag so the UI is not left waiting. The exception is
                // logged and not rethrown.
                IsConnectionInProgress = false;
                CSToolkitLog.Error("sender", "enpoint.present  EXCEPTION  {0}", ex);
            }
        }

        /// <summary>
        /// Second stage, run with a queried endpoint. If the app is already logged in to this same
        /// address, it reuses the stored Code and starts playing unless already playing. If the
        /// receiver needs no login or a code was supplied, it logs in under a guard handle.
        /// Otherwise it prompts for a code, and the entered code re-enters through OnPresent.
        /// </summary>
        private void OnPresentTask(zalbera.services.IZalbeRaReceiverEndpoint endpoint, string name, string address, string code)
        {
            CSToolkitLog.Error("sender",
                "OnPresentTask  QUERY SUCCESS  endpoint: {0}  name: {1}  address: {2}  code: {3}",
                endpoint, name, address, code.Hash());

            try
            {
                IsConnectionInProgress = true;

                CloseAll();

                UpdateConnectionStatus(_sender);

                // Null, empty and whitespace-only codes all count as missing.
                bool needsCode = string.IsNullOrWhiteSpace(code);
                bool receiverRequiresLogin = endpoint.IsLoginRequired;
                string user = Username;

                bool isSamePresentationTarget =
                    !string.IsNullOrWhiteSpace(LastConnectedIPAddress) &&
                    string.Equals(LastConnectedIPAddress, address, StringComparison.InvariantCultureIgnoreCase);

                bool isConnectedToPresentationTarget = IsLoggedIn && isSamePresentationTarget;
                // Only a live login to the same address reuses the stored Code. This replaces
                // whatever code arrived with the request.
                if (isConnectedToPresentationTarget)
                {
                    code = Code;
                }
                else
                {
                    // Any other target tears down an existing session first. Unlike the first
                    // stage, this check also looks at IsConnected, not just IsLoggedIn.
                    if (IsLoggedIn || IsConnected)
                    {
                        Queue(new Action(DisconnectNonBlocking));
                    }
                }

                if (isConnectedToPresentationTarget)
                {
                    // Cleared here because this branch does not go through a login callback, and
                    // those callbacks are what clear the flag on the other paths.
                    IsConnectionInProgress = false;

                    // Already streaming to this target, so no new play request is made and no
                    // handle is taken.
                    if (_isPlaying)
                    {
                        return;
                    }

                    // Execute is called without a check here, unlike TryExecute in the login
                    // branch. The play target is the screen position the sender already holds.
                    long handle = _transportsGuard.Execute();
                    var target = _sender.ScreenPosition;
                    Queue(new Action<long, ScreenPosition>(PlaySender), handle, target);
                }
                else if (!receiverRequiresLogin || !needsCode)
                {
                    long handle;
                    // When TryExecute yields no handle, no login is attempted. The user sees the
                    // busy toast and the in-progress flag is cleared.
                    if (_transportsGuard.TryExecute(out handle))
                    {
                        LoginToSender(handle, endpoint, name, address, user, code);
                    }
                    else
                    {
                        IsConnectionInProgress = false;
                        Toast.Add("toast.sender", zalbera.Properties.Resources.busy);
                    }
                }
                else
                {
                    // Opens the prompt with no error text. An accepted code re-enters through
                    // OnPresent(endpoint, ...), so this method runs again with a non-blank code
                    // and takes the login branch.
                    RequestEndpointCode(name, address, string.Empty,
                        (n, a, c) =>
                        {
                            OnPresent(endpoint, n, a, c);
                        },
                        OnRequestEndpointCodeFailed
                    );
                    return;
                }
            }
            catch (Exception ex)
            {
                IsConnectionInProgress = false;
                CSToolkitLog.Error("sender", "enpoint.present  EXCEPTION  {0}", ex);
            }
        }

        /// <summary>
        /// Pushes the user's video settings to the service: codec, quality, frame rate, latency and
        /// video source, and also volume when the sender supports it. Every setter is passed empty
        /// success and failure callbacks, so their outcome is not acted on here.
        /// </summary>
        private void SetSenderProperties(zalbera.services.ZalbeRaService sender, SettingsViewModel settings)
        {
            sender.SetVideoCodec(settings.PreferredCodec,
                (s, o, n) =>
                {
                }
            ,
                (s, c, m, d) =>
                {
                }
             );

            // Math.Round uses round-half-to-even by default, so 72.5 becomes 72 and 73.5 becomes
            // 74. Frame rate is rounded the same way.
            sender.SetVideoQuality((int)System.Math.Round(settings.Quality),
                (s, o, n) =>
                {
                }
            ,
                (s, c, m, d) =>
                {
                }
             );

            sender.SetVideoMaxFps((int)System.Math.Round(settings.Fps),
                (s, o, n) =>
                {
                }
            ,
                (s, c, m, d) =>
                {
                }
             );

            // Realtime mode selects Latency.Low, and anything else selects Latency.Normal.
            sender.SetLatency(
                settings.IsRealtime ? Latency.Low : Latency.Normal,
                (s, o, n) =>
                {
                }
            ,
                (s, c, m, d) =>
                {
                }
             );

            SetSenderVideoSource(sender, SelectedVideoSource);

            if (sender.IsAudioVolumeSupported)
            {
                SetSenderVolume(VolumeControlLevel);
            }
        }

        /// <summary>
        /// Queues the login. The handle taken by TryExecute must be completed by the task or by one
        /// of its callbacks.
        /// </summary>
        private void LoginToSender(long handle, zalbera.services.IZalbeRaReceiverEndpoint endpoint, string name, string address, string username, string code)
        {
            Queue(new Action<long, zalbera.services.IZalbeRaReceiverEndpoint, string, string, string, string>(LoginToSenderTask), handle, endpoint, name, address, username, code);
        }

        /// <summary>
        /// Logs hashed credentials, clears ErrorMessage and starts Login. Success goes to
        /// OnSenderLoginCompleted with the address and code to remember. Failure goes to
        /// OnSenderLoginFailed with the endpoint, name and address, which a new code prompt needs.
        /// If Login throws, the catch is the place here that releases the handle.
        /// </summary>
        private void LoginToSenderTask(long handle, zalbera.services.IZalbeRaReceiverEndpoint endpoint, string name, string address, string username, string code)
        {
            try
            {
                CSToolkitLog.Info("sender", "Log-In.STARTED  address= {0}  username= {1}  code= {2}", address, username.Hash(), code.Hash());

                var sender = _sender;

                ErrorMessage = string.Empty;

                // Reset for the new login. OnSenderLoggedIn sets it again from
                // sender.IsAudioVolumeSupported.
                IsVolumeControlSupported = false;

                sender.Login(endpoint, username, code,
                    (s, e) =>
                    {
                        // The callback's endpoint value fills the endpoint parameter. The address
                        // and code come from this call's arguments.
                        OnSenderLoginCompleted(handle, s, e, address, code);
                    },
                    (s, c, m) =>
                    {
                        OnSenderLoginFailed(handle, endpoint, name, address, s, c, m);
                    }
                 );

            }
            catch (Exception e)
            {
                IsConnectionInProgress = false;
                CSToolkitLog.Info("sender", "Log-In.STARTED.EXCEPTION  {0}", e);
                _transportsGuard.Complete(handle);
            }
        }

        /// <summary>
        /// Hands the success result to Queue instead of running the task inline.
        /// </summary>
        private void OnSenderLoginCompleted(long handle, zalbera.services.ZalbeRaService sender, zalbera.services.IZalbeRaReceiverEndpoint endpoint, string address, string code)
        {
            Queue(new Action<long, zalbera.services.ZalbeRaService, zalbera.services.IZalbeRaReceiverEndpoint, string, string>(OnSenderLoginCompletedTask), handle, sender, endpoint, address, code);
        }

        /// <summary>
        /// Runs after a successful login. It applies the audio projection choice (on when the mute
        /// toggle is not selected), the volume and the video settings, then records the address and
        /// code. There is no catch, but the finally still clears the in-progress flag and completes
        /// the handle before any exception leaves the method.
        /// </summary>
        private void OnSenderLoginCompletedTask(long handle, zalbera.services.ZalbeRaService sender, zalbera.services.IZalbeRaReceiverEndpoint endpoint, string address, string code)
        {
            try
            {
                CSToolkitLog.Info("sender", "Log-In.COMPLETE");

                SetAudioProjection(!MuteToggle.IsSelected);
                SetSenderVolume(_volumeControlLevel);

                SettingsViewModel settings = IoC.Get<SettingsViewModel>();

                SetSenderProperties(sender, settings);

                // Both OnPresentTask overloads compare against this value to tell a repeat of the
                // same target from a new one.
                LastConnectedIPAddress = address;
                Address = address;
                Code = code;

                IoC.Get<ZalbeRaIndex>().Storage.Clear();
            }
            finally
            {
                IsConnectionInProgress = false;
                _transportsGuard.Complete(handle);
            }
        }

        /// <summary>
        /// Hands the failure result to Queue together with everything needed to prompt again.
        /// </summary>
        private void OnSenderLoginFailed(long handle, zalbera.services.IZalbeRaReceiverEndpoint endpoint, string name, string address, zalbera.services.ZalbeRaService sender, zalbera.services.definitions.ErrorCode code, string message)
        {
            Queue(new Action<long, zalbera.services.IZalbeRaReceiverEndpoint, string, string, zalbera.services.ZalbeRaService, zalbera.services.definitions.ErrorCode, string>(OnSenderLoginFailedTask), handle, endpoint, name, address, sender, code, message);
        }

        /// <summary>
        /// Handles a failed login by error code. LoginRejected and LoginRequired reopen the code
        /// prompt, CertificateFailed shows the invalid-certificate toast, and any other code shows
        /// the generic login-failed toast. The finally releases this handle in every branch,
        /// including the prompt branch, which takes a new handle when it re-enters.
        /// </summary>
        private void OnSenderLoginFailedTask(long handle, zalbera.services.IZalbeRaReceiverEndpoint endpoint, string name, string address, zalbera.services.ZalbeRaService sender, zalbera.services.definitions.ErrorCode code, string message)
        {
            try
            {
                CSToolkitLog.Error("sender", "Log-In.FAILED  code= {0}  message= {1}", code, message);

                IsConnectionInProgress = false;
                IsLoggedIn = false;

                ErrorMessage = message;

                if (code == PresentationError.LoginRejected || code == PresentationError.LoginRequired)
                {
                    ConnectionStatus = zalbera.Properties.Resources.connection_status_login_required;
                    ConnectionStatusIcon = AppResources.GetAppResource("IconStatusDisconnectedClosed", Geometry.Empty);
                    // A rejected code shows the incorrect-code text in the prompt, while
                    // LoginRequired opens it with empty error text. The entered code goes back
                    // through OnPresent(endpoint, ...).
                    RequestEndpointCode(name, address, code == PresentationError.LoginRejected ? zalbera.Properties.Resources.incorrect_code_entered : string.Empty,
                        (n, a, c) =>
                        {
                            OnPresent(endpoint, n, a, c);
                        },
                        OnRequestEndpointCodeFailed
                    );
                }
                else if (code == PresentationError.CertificateFailed)
                {
                    Quality = QualityType.Disconnected;
                    ConnectionStatus = zalbera.Properties.Resources.connection_status_failed_to_connect;
                    ConnectionStatusIcon = AppResources.GetAppResource("IconStatusDisconnectedClosed", Geometry.Empty);

                    string toast = zalbera.Properties.Resources.connection_status_invalid_certificate;
                    Toast.Add("toast.sender", toast);
                    TaskbarIcon.Toast(toast);
                    TaskbarIcon.Status = toast;
                }
                else
                {
                    Quality = QualityType.Disconnected;
                    ConnectionStatus = zalbera.Properties.Resources.connection_status_failed_to_connect;
                    ConnectionStatusIcon = AppResources.GetAppResource("IconStatusDisconnectedClosed", Geometry.Empty);

                    string toast = zalbera.Properties.Resources.msg_login_failed;
                    Toast.Add("toast.sender", toast);
                    TaskbarIcon.Toast(toast);
                    TaskbarIcon.Status = toast;
                }
            }
            catch (Exception ex)
            {
                // Logged only, so the finally below still runs and the exception goes no further.
                CSToolkitLog.Error("sender", "Log-In.FAILED.EXCEPTION  {0}", ex);
            }
            finally
            {
                IsConnectionInProgress = false;
                _transportsGuard.Complete(handle);
            }
        }

        /// <summary>
        /// Sets only the connected flag. Login-related UI is set in OnSenderLoggedIn.
        /// </summary>
        private void OnSenderConnected(zalbera.services.ZalbeRaService sender)
        {
            CSToolkitLog.Info("sender", "Connected");
            IsConnected = true;
        }

        /// <summary>
        /// Puts the UI into the logged-in but stopped state. It sets the toasts and taskbar text,
        /// resets the clocks, locks the login toggle, and enables play unless projection is locked.
        /// It copies the capability flags from the sender, syncs remote view, and auto-starts play
        /// at a chosen position when projection is not locked.
        /// </summary>
        private void OnSenderLoggedIn(zalbera.services.ZalbeRaService sender)
        {
            CSToolkitLog.Info("sender", "LoggedIn");

            string toast = zalbera.Properties.Resources.msg_connected;
            Toast.Add("toast.sender", toast);

            // A locked projection also gets its own toast key and a taskbar balloon. The general
            // connected toast has no balloon.
            if (sender.IsProjectionLocked)
            {
                string lockedNotification = zalbera.Properties.Resources.msg_projection_locked;
                Toast.Add("toast.projection-lock", lockedNotification);
                TaskbarIcon.Toast(lockedNotification);
            }

            TaskbarIcon.Status = sender.IsProjectionLocked ? zalbera.Properties.Resources.connection_status_projection_locked : toast;
            TaskbarIcon.Blink = true;

            IsConnectionInProgress = false;
            IsConnected = true;
            IsLoggedIn = true;
            IsStopped = true;
            IsPlaying = false;
            IsPaused = false;
            IsModeratorMode = false;

            UpdateConnectionStatus(sender);

            var endpoint = sender.Endpoint;
            CSToolkitLog.Info("sender", "LoggedIn  endpoint= {0}  occupied= {1}", endpoint, sender.OccupiedScreenPosition);

            IsVolumeControlSupported = sender.IsAudioVolumeSupported;

            // Positions can be chosen only when the receiver uses the FourScreen layout.
            IsScreenPositionsSupported = sender.ScreenLayout == ScreenLayout.FourScreen;

            _clock.Reset();
            _averageResponseTime.Reset();

            LoginToggle.IsSelected = true;
            LoginToggle.IsEnabled = false;

            StopToggle.IsSelected = false;
            StopToggle.IsEnabled = false;

            PlayPauseToggle.IsSelected = false;
            PlayPauseToggle.IsEnabled = !sender.IsProjectionLocked;
            PlayPauseToggle.UnselectedText = zalbera.Properties.Resources.play_status_start;

            // Uses the same condition as SetAudioProjection(!MuteToggle.IsSelected) in the login
            // completion: both act when the mute toggle is not selected.
            if (!MuteToggle.IsSelected)
            {
                MuteDefaultAudioDevice(true);
            }

            IsRemoteViewSettable = sender.IsRemoteViewSupported;
            // When the receiver cannot set remote view, the local flag takes the receiver's value.
            // Otherwise the local preference is pushed to the receiver with empty callbacks.
            if (!IsRemoteViewSettable)
            {
                IsRemoteViewEnabled = sender.IsRemoteViewEnabled;
            }
            else
            {
                sender.SetIsRemoteViewEnabled(IsRemoteViewEnabled,
                    (s, o, n) =>
                    {
                    }
                ,
                    (s, c, m, d) =>
                    {
                    }
                 );
            }

            if (!sender.IsProjectionLocked)
            {
                // Chooses a position from layout support and the positions already occupied.
                // ScreenPosition.None means no play is started, and only the fullscreen selection
                // is made.
                var position = SelectScreenPosition(IsScreenPositionsSupported, sender.OccupiedScreenPosition);
                if (position != ScreenPosition.None)
                {
                    long handle = _transportsGuard.Execute();
                    Queue(new Action<long, ScreenPosition>(PlaySender), handle, position);
                }
                else
                {
                    SelectScreenPosition(ScreenPosition.Fullscreen);
                }
            }

            ShowPersistentBorderWindow();
        }

        /// <summary>
        /// Passes handle 0 instead of one from _transportsGuard. That 0 is what the disconnect
        /// callbacks compare with _disconnectHandle and pass to Complete.
        /// </summary>
        private void DisconnectNonBlocking()
        {
            CSToolkitLog.Info("sender", "Disconnect.non-blocking.STARTED");
            long handle = 0;
            DisconnectFromSender(handle);
        }

        /// <summary>
        /// Starts the disconnect and, without waiting for either callback, clears Address and Code
        /// and closes the border window. LastConnectedIPAddress is not cleared here. On an
        /// exception it clears _disconnectHandle if it matches and completes the handle itself.
        /// </summary>
        private void DisconnectFromSender(long handle)
        {
            try
            {
                CSToolkitLog.Info("sender", "Disconnect.STARTED");

                ErrorMessage = string.Empty;

                _sender.Disconnect(
                    s =>
                    {
                        OnSenderDisconnectComplete(handle, s);
                    },
                    (s, c, m) =>
                    {
                        OnSenderDisconnectFailed(handle, s, c, m);
                    }
                 );

                // These run right after Disconnect is issued, before either callback has reported.
                Address = string.Empty;
                Code = string.Empty;

                ClosePersistentBorderWindow();
            }
            catch (Exception e)
            {
                CSToolkitLog.Error("sender", "Disconnect.STARTED.EXCEPTION  {0}", e);
                if (_disconnectHandle == handle)
                {
                    _disconnectHandle = 0;
                }
                _transportsGuard.Complete(handle);
            }
        }

        /// <summary>
        /// Clears _disconnectHandle only while it still equals this handle, and leaves any other
        /// stored value alone. The finally completes the handle even if logging throws.
        /// </summary>
        private void OnSenderDisconnectComplete(long handle, zalbera.services.ZalbeRaService sender)
        {
            try
            {
                CSToolkitLog.Info("sender", "Disconnect.COMPLETE");
            }
            catch (Exception e)
            {
                CSToolkitLog.Error("sender", "Disconnect.COMPLETE.EXCEPTION  {0}", e);
            }
            finally
            {
                if (_disconnectHandle == handle)
                {
                    _disconnectHandle = 0;
                }
                _transportsGuard.Complete(handle);
            }
        }

        /// <summary>
        /// Same bookkeeping as the success callback. The failure is only logged, and UI state is
        /// left to OnSenderDisconnected.
        /// </summary>
        private void OnSenderDisconnectFailed(long handle, zalbera.services.ZalbeRaService sender, zalbera.services.definitions.ErrorCode code, string message)
        {
            try
            {
                CSToolkitLog.Error("sender", "Disconnect.FAILED  code= {0}  message= {1}", code, message);
            }
            catch (Exception e)
            {
                CSToolkitLog.Error("sender", "Disconnect.FAILED.EXCEPTION  {0}", e);
            }
            finally
            {
                if (_disconnectHandle == handle)
                {
                    _disconnectHandle = 0;
                }
                _transportsGuard.Complete(handle);
            }
        }

        /// <summary>
        /// Only logs. The logged-out UI reset is done in OnSenderDisconnected.
        /// </summary>
        private void OnSenderLoggedOut(zalbera.services.ZalbeRaService sender)
        {
            CSToolkitLog.Info("sender", "LoggedOut");
        }

        /// <summary>
        /// Returns the UI to the disconnected state. It clears the connection and playback flags
        /// and capabilities, stops both clocks, re-enables the login toggle and disables stop and
        /// play.
        /// </summary>
        private void OnSenderDisconnected(zalbera.services.ZalbeRaService sender)
        {
            CSToolkitLog.Info("sender", "Disconnected");

            _disconnectHandle = 0;

            Quality = QualityType.Disconnected;

            string toast = zalbera.Properties.Resources.msg_logged_out;
            // IsLoggedIn is read here before it is cleared further down, so the logged-out toast
            // and balloon appear only when a login was active. The taskbar status is set either
            // way.
            if (IsLoggedIn)
            {
                Toast.Add("toast.sender", toast);
                TaskbarIcon.Toast(toast);
            }
            TaskbarIcon.Status = toast;
            TaskbarIcon.Blink = false;

            IsConnected = false;
            IsLoggedIn = false;

            IsStopped = true;
            IsPlaying = false;
            IsPaused = false;
            IsModeratorMode = false;

            IsScreenPositionsSupported = false;
            IsVolumeControlSupported = false;

            UpdateConnectionStatus(sender);

            // Reset and then Stop leaves the clock at zero and not running.
            _clock.Reset();
            _clock.Stop();
            _updateClock.Stop();

            LoginToggle.IsSelected = false;
            LoginToggle.IsEnabled = true;

            StopToggle.IsSelected = false;
            StopToggle.IsEnabled = false;

            PlayPauseToggle.IsSelected = false;
            PlayPauseToggle.IsEnabled = false;
            PlayPauseToggle.UnselectedText = zalbera.Properties.Resources.play_status_start;

            HasSenderStarted = false;
        }

        /// <summary>
        /// Shows the stopping status and calls Stop. The handle is released by
        /// OnSenderStopComplete, OnSenderStopFailed or the catch.
        /// </summary>
        private void StopSender(long handle)
        {
            try
            {
                CSToolkitLog.Info("sender", "Stop.STARTED");

                Toast.Add("toast.sender", zalbera.Properties.Resources.msg_stopping);
                ConnectionStatus = zalbera.Properties.Resources.connection_status_stopping;

                ErrorMessage = string.Empty;

                _sender.Stop(
                    s =>
                    {
                        OnSenderStopComplete(handle, s);
                    },
                    (s, c, m) =>
                    {
                        OnSenderStopFailed(handle, s, c, m);
                    }
                 );
            }
            catch (Exception e)
            {
                CSToolkitLog.Error("sender", "Stop.STARTED.EXCEPTION  {0}", e);
                _transportsGuard.Complete(handle);
            }
        }

        /// <summary>
        /// Only clears the in-progress flag and releases the handle. The stopped UI state is set by
        /// OnSenderStopped.
        /// </summary>
        private void OnSenderStopComplete(long handle, zalbera.services.ZalbeRaService sender)
        {
            try
            {
                IsConnectionInProgress = false;

                CSToolkitLog.Info("sender", "Stop.COMPLETE");
            }
            catch (Exception e)
            {
                CSToolkitLog.Error("sender", "Stop.COMPLETE.EXCEPTION  {0}", e);
            }
            finally
            {
                _transportsGuard.Complete(handle);
            }
        }

        /// <summary>
        /// Refreshes the status from the sender's current state so the UI does not stay on the
        /// stopping text, then releases the handle.
        /// </summary>
        private void OnSenderStopFailed(long handle, zalbera.services.ZalbeRaService sender, zalbera.services.definitions.ErrorCode code, string message)
        {
            try
            {
                CSToolkitLog.Error("sender", "Stop.FAILED  code= {0}  message= {1}", code, message);

                UpdateConnectionStatus(sender);
            }
            catch (Exception e)
            {
                CSToolkitLog.Error("sender", "Stop.FAILED.EXCEPTION  {0}", e);
            }
            finally
            {
                _transportsGuard.Complete(handle);
            }
        }

        /// <summary>
        /// Moves the UI to stopped. It keeps the session but stops both clocks without resetting
        /// them, marks the stop toggle as selected, enables play unless projection is locked, and
        /// closes the border window.
        /// </summary>
        private void OnSenderStopped(zalbera.services.ZalbeRaService sender)
        {
            CSToolkitLog.Info("sender", "Stopped");

            IsStopped = true;
            IsPlaying = false;
            IsPaused = false;

            UpdateConnectionStatus(sender);

            // IsModeratorMode is set by OnSenderPlayFailed and cleared on login and disconnect, so
            // it chooses the moderator wording here.
            string toast = IsModeratorMode ? zalbera.Properties.Resources.msg_sender_on_stopped_moderator_mode : zalbera.Properties.Resources.msg_sender_on_stopped;
            Toast.Add("toast.sender", toast);
            TaskbarIcon.Status = toast;

            _clock.Stop();
            _updateClock.Stop();

            StopToggle.IsSelected = true;
            StopToggle.IsEnabled = false;

            PlayPauseToggle.IsSelected = false;
            PlayPauseToggle.IsEnabled = !sender.IsProjectionLocked;
            PlayPauseToggle.UnselectedText = zalbera.Properties.Resources.play_status_start;

            ClosePersistentBorderWindow();
        }

        /// <summary>
        /// Requests the screen position, with empty callbacks and without waiting, then calls Play.
        /// The handle is released by the play callbacks or by the catch.
        /// </summary>
        private void PlaySender(long handle, ScreenPosition position)
        {
            try
            {
                CSToolkitLog.Info("sender", "Play.STARTED");

                Toast.Add("toast.sender", zalbera.Properties.Resources.msg_starting);
                ConnectionStatus = zalbera.Properties.Resources.connection_status_starting;

                ErrorMessage = string.Empty;

                _sender.SetScreenPosition(position,
                    (s, o, n) =>
                    {
                    }
                ,
                    (s, c, m, d) =>
                    {
                    }
                 );

                _sender.Play(
                    s =>
                    {
                        OnSenderPlayComplete(handle, s);
                    },
                    (s, c, m) =>
                    {
                        OnSenderPlayFailed(handle, s, c, m);
                    }
                 );
            }
            catch (Exception e)
            {
                CSToolkitLog.Error("sender", "Play.STARTED.EXCEPTION  {0}", e);
                _transportsGuard.Complete(handle);
            }
        }

        private void OnSenderPlayComplete(long handle, zalbera.services.ZalbeRaService sender)
        {
            try
            {
                CSToolkitLog.Info("sender", "Play.COMPLETE");
            }
            catch (Exception e)
            {
                CSToolkitLog.Error("sender", "Play.COMPLETE.EXCEPTION  {0}", e);
            }
            finally
            {
                _transportsGuard.Complete(handle);
            }
        }

        /// <summary>
        /// Records moderator mode from the error code. The status text is chosen in priority order:
        /// projection locked, then moderator mode, then a generic play failure. It uses the
        /// connected icon, unlike the disconnected icon used on login and query failures.
        /// </summary>
        private void OnSenderPlayFailed(long handle, zalbera.services.ZalbeRaService sender, zalbera.services.definitions.ErrorCode code, string message)
        {
            try
            {
                CSToolkitLog.Error("sender", "Play.FAILED  code= {0}  message= {1}", code, message);

                IsModeratorMode = code == ErrorCode.ModeratorMode;

                ErrorMessage = message;

                ConnectionStatus = sender.IsProjectionLocked
                    ? zalbera.Properties.Resources.connection_status_projection_locked
                    : IsModeratorMode
                        ? zalbera.Properties.Resources.connection_status_stopped_in_moderator_mode
                        : zalbera.Properties.Resources.connection_status_failed_to_play;

                ConnectionStatusIcon = AppResources.GetAppResource("IconStatusConnected", Geometry.Empty);

                if (IsModeratorMode)
                {
                    string toast = zalbera.Properties.Resources.msg_system_in_moderator_mode;
                    Toast.Add("toast.sender", toast);
                    TaskbarIcon.Toast(toast);
                    TaskbarIcon.Status = toast;
                }
                else
                {
                    string toast = zalbera.Properties.Resources.msg_play_failed;
                    Toast.Add("toast.sender", toast);
                    TaskbarIcon.Toast(toast);
                    TaskbarIcon.Status = toast;
                }
            }
            catch (Exception e)
            {
                CSToolkitLog.Error("sender", "Play.FAILED.EXCEPTION  {0}", e);
            }
            finally
            {
                _transportsGuard.Complete(handle);
            }
        }

        /// <summary>
        /// Moves the UI to playing and starts both clocks. The clock is reset only when Address
        /// differs from _previousAddress, so stopping and replaying the same address adds to the
        /// elapsed time. For example, play to A, stop, and play A again continues the count, while
        /// play to B restarts it. OnSenderLoggedIn also resets it on each login.
        /// </summary>
        private void OnSenderStarted(zalbera.services.ZalbeRaService sender)
        {
            CSToolkitLog.Info("sender", "Playing");

            HasSenderStarted = true;

            string toast = zalbera.Properties.Resources.msg_playing;
            Toast.Add("toast.sender", toast);
            TaskbarIcon.Toast(toast);
            TaskbarIcon.Status = toast;

            IsStopped = false;
            IsPlaying = true;
            IsPaused = false;

            UpdateConnectionStatus(sender);

            if (!string.Equals(_previousAddress, Address))
            {
                _clock.Reset();
                _previousAddress = Address;
            }
            _clock.Start();
            _updateClock.Start();

            StopToggle.IsSelected = false;
            StopToggle.IsEnabled = true;

            PlayPauseToggle.IsSelected = true;
            PlayPauseToggle.IsEnabled = !sender.IsProjectionLocked;
            PlayPauseToggle.UnselectedText = zalbera.Properties.Resources.play_status_start;

            ShowPersistentBorderWindow();
        }

        /// <summary>
        /// Shows the pausing status and calls Pause, passing the handle to both callbacks. The
        /// catch releases the handle if Pause throws.
        /// </summary>
        private void PauseSender(long handle)
        {
            try
            {
                CSToolkitLog.Info("sender", "Pause.STARTED");

                Toast.Add("toast.sender", zalbera.Properties.Resources.msg_pausing);
                ConnectionStatus = zalbera.Properties.Resources.connection_status_pausing;

                ErrorMessage = string.Empty;

                _sender.Pause(
                    s =>
                    {
                        OnSenderPauseComplete(handle, s);
                    },
                    (s, c, m) =>
                    {
                        OnSenderPauseFailed(handle, s, c, m);
                    }
                 );
            }
            catch (Exception e)
            {
                CSToolkitLog.Error("sender", "Pause.STARTED.EXCEPTION  {0}", e);
                _transportsGuard.Complete(handle);
            }
        }

        #endregion

    }

}
