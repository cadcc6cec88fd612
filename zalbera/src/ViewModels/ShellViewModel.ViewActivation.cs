/*
 * Drives which child screen the shell conductor shows, and runs the connect-and-present flow,
 * remote-view state, display-change debouncing and audio device reactions. Most Activate methods
 * set the back button and main menu, push the screen being left onto a stack of previously active
 * views, and then activate the target view model. A present request is queued and its address
 * resolved to an IP if needed. The endpoint is then queried, and the flow either reuses an
 * existing login, logs in, or opens the enter-code view, whose completion re-enters the same path.
 * Audio notifications are narrowed to virtual devices becoming active, and those are handed to
 * WCManager to become the default device.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using zalbera.app.configs;
using zalbera.app.Settings;
using zalbera.dialogs;
using zalbera.Events;
using zalbera.Navigation;
using zalbera.utilities;
using Caliburn.Micro;
using Caliburn.Micro.Toolkit.ComponentModel;
using Crestron.Zalbera.Canvas;
using Crestron.Zalbera.Common.Impl.Logger;
using Crestron.Zalbera.Common.Interfaces.Canvas;
using Crestron.Zalbera.Common.Interfaces.Peripheral;
using Crestron.Zalbera.Presentation.Core.Enums;
using Crestron.Zalbera.Presentation.Core.Interfaces;
using Crestron.Zalbera.Presentation.Core.Utilities;
using Crestron.Zalbera.Presentation.Core.Utilities.Threading;
using Crestron.Zalbera.Service;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;

namespace zalbera.ViewModels
{
    public partial class ShellViewModel :
        ConductorEx<ScreenEx>,
        IMMNotificationClient,
        IHandle<INavigationEvent>,
        IHandle<ToastEvent>,
        IHandle<AudioDeviceEvent>,
        IHandle<ConnectionStatusEvent>,
        IHandle<SenderEvent>,
        IHandle<CanvasStatusEvent>,
        IHandle<SessionEvent>
    {
        #region Remote View

        /// <summary>
        /// Runs when IsRemoteViewEnabled changes. It raises change notifications for the flag and
        /// for both texts derived from it, so bindings re-read them. It then copies the new status
        /// text to the status bar, so the status bar never shows the old state.
        /// </summary>
        private void OnIsRemoteViewEnabledChanged(bool old, bool @new)
        {
            NotifyOfPropertyChange("IsRemoteViewEnabled");
            NotifyOfPropertyChange("RemoteView");
            NotifyOfPropertyChange("RemoteViewMenu");
            StatusBar.RemoteView = RemoteView;
            
            // Set the icon
            RemoteViewIcon = zalbera.utilities.AppResources.GetAppResource(@new ? "IconEye" : "IconEyeOff", Geometry.Empty);
            // Both the icon and the menu image are chosen from the new value. True selects the eye
            // resources and false selects the off variants.
            RemoteViewImage = zalbera.utilities.AppResources.GetAppResource<Path>(@new ? "MenuIconRemoteView" : "MenuIconRemoteViewOff");

            // Show a toast if remote view disabled from sender
            if (IsRemoteViewSettable)
            {
                // The toast text follows the new state, and the same toast key is used for both on
                // and off.
                Toast.Add("toast.remote.view", !@new ? zalbera.Properties.Resources.remote_view_is_off : zalbera.Properties.Resources.remote_view_is_on);
            }

            // The new state is also pushed to the sender when one exists; a null _sender skips the
            // call. Its result and error callbacks are empty, so nothing here reacts to success or
            // failure.
            _sender?.SetIsRemoteViewEnabled(@new,
                (s, o, n) => { },
                (s, c, m, v) => { });
        }

        /// <summary>
        /// This is the status text, and it names the current state. For example, when enabled it
        /// reads remote_view followed by remote_view_on.
        /// </summary>
        public string RemoteView => Properties.Resources.remote_view + " " + (!IsRemoteViewEnabled ? Properties.Resources.remote_view_off : Properties.Resources.remote_view_on);

        /// <summary>
        /// This is the menu text, and it names the opposite of the current state, which is the
        /// state the menu item would switch to. When enabled it ends with remote_view_off.
        /// </summary>
        public string RemoteViewMenu => Properties.Resources.remote_view + " " + (!IsRemoteViewEnabled ? Properties.Resources.remote_view_on : Properties.Resources.remote_view_off);

        public Geometry RemoteViewIcon
        {
            get { return _remoteViewIcon; }
            set { UpdateReference(ref _remoteViewIcon, value); }
        }

        public Path RemoteViewImage
        {
            get { return _remoteViewImage; }
            set { UpdateReference(ref _remoteViewImage, value); }
        }

        #endregion

        #region View Management

        /// <summary>
        /// Keeps the stack used to return to earlier screens. With clearViews true the stack is
        /// emptied and nothing is pushed; root views such as connect and presenter do this.
        /// Otherwise the first child that is active and not transient is pushed. Callers invoke
        /// this before ActivateItem, so the screen being left is still the active child when it is
        /// recorded.
        /// </summary>
        private void TrackPreviousView(bool clearViews = false)
        {
            if (clearViews)
            {
                _previouslyActiveViews.Clear();
            }
            else
            {
                // The cast runs only for active children because of the && short-circuit.
                // Transient screens are never recorded, so going back skips over them.
                var previousActiveView = GetChildren().
                    FirstOrDefault(child => child.IsActive && !((ConductedViewModelBase)child).IsTransient);
                if (previousActiveView != null)
                {
                    _previouslyActiveViews.Push(previousActiveView);
                }
            }
        }

        /// <summary>
        /// Parameterless entry point that opens the connect view with its defaults: search option,
        /// no room list path and no device list.
        /// </summary>
        private void ActivateConnectViewNoParams()
        {
            ActivateConnectView();
        }

        /// <summary>
        /// The connect view is a root screen. It hides the back button, re-enables the main menu
        /// and clears the previous-view stack before activating Connecter.
        /// </summary>
        private void ActivateConnectView(
            string settingsRoomListPath = null,
            ConnectViewModel.Option option = ConnectViewModel.Option.Search,
            IList<Device> devices = null)
        {
            IsBackButtonVisible = false;
            MenuConnectionsDiscover = zalbera.Properties.Resources.AM22_menu_discover;
            MainMenuEnabled = true;
            TrackPreviousView(true);
            ActivateItem(Connecter);
            // Start is called after ActivateItem, so the connecter is already the active screen
            // when it begins the search or list option.
            Connecter.Start(settingsRoomListPath, devices, option);
        }

        /// <summary>
        /// Unpacks a presentation request event into the name, address and code overload.
        /// </summary>
        private void OnPresent(PresentationRequestEvent requestEvent)
        {
            OnPresent(requestEvent.HostName, requestEvent.Address, requestEvent.Code);
        }

        private void OnPresent(string name, string endpoint, string code)
        {
            // Queue defers the work to OnPresentTask instead of running it inline on the caller's
            // thread.
            Queue(new Action<string, string, string>(OnPresentTask), name, endpoint, code);
        }

        private void OnPresent(IZalbeRaReceiverEndpoint endpoint, string name, string address, string code)
        {
            // Second stage of presenting, reached once an endpoint has been queried; queued the
            // same way as the first stage.
            Queue(new Action<IZalbeRaReceiverEndpoint, string, string, string>(OnPresentTask), endpoint, name, address, code);
        }

        /// <summary>
        /// First stage of presenting. It closes open screens, shows connection progress and applies
        /// the encryption settings to the sender. If the address is not an IP address, it resolves
        /// the hostname and comes back here with the resolved address. It then queries the
        /// endpoint, and success continues in the endpoint overload.
        /// </summary>
        private void OnPresentTask(string name, string address, string code)
        {
            // The code is passed through Hash before logging, so the raw code value is not written
            // to the log.
            Log.Error("sender", "OnPresentTask  name: {0}  address: {1}  code: {2}", name, address, DataProtectionExtensions.Instance.Hash(code));
            try
            {
                IsConnectionInProgress = true;
                CloseAll();
                StatusBar.UpdateConnectionStatus(_sender, IsConnectionInProgress, IsModeratorMode);
                var settings = IoC.Get<Settings>();
                Log.Info("sender", "OnPresentTask: Encrypt Probe Request: {0}, Encrypt Message Channel: {1}, Validate Trusted Certificate: {2} ", settings.EncryptProbeRequest, settings.EncryptMessageChannel, settings.ValidateTrustedCertificate);
                // The three encryption flags are read from Settings on each request, so changes in
                // the settings screen apply to the next presentation.
                _sender.SetEncryptSetting(settings.EncryptProbeRequest, settings.EncryptMessageChannel, settings.ValidateTrustedCertificate);

                var isIpAddress = IpAddressHelper.IsValidIpAddress(address);

                if (!isIpAddress)
                {
                    // The resolver's callback calls OnPresent again with the resolved host as the
                    // name and the resolved address. That second pass takes the IP path, and the
                    // code is carried through unchanged.
                    ResolveHostname(
                        address,
                        (h, a) => OnPresent(h, a, code),
                        OnResolveHostnameFailed);
                    return;
                }

                // When there was no previous address, or the target differs from it ignoring case,
                // an existing connection is dropped first. The disconnect is queued, so it runs
                // after this task rather than inside it.
                if (string.IsNullOrWhiteSpace(LastConnectedIpAddress) ||
                    !string.Equals(LastConnectedIpAddress, address, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (IsConnected)
                    {
                        Queue(new Action(DisconnectNonBlocking));
                    }
                }

                // query endpoint
                QueryEndpoint(
                    address,
                    (a, e) => OnPresent(e, name, a, code),
                    OnQueryFailed);
            }
            catch (Exception exception)
            {
                // On any exception the in-progress flag is cleared, so the UI does not stay stuck
                // in a connecting state.
                IsConnectionInProgress = false;
                Log.Error("sender", "endpoint.present  EXCEPTION  {0}", exception);
            }
        }

        /// <summary>
        /// Decides how to proceed against a queried endpoint. A sender already logged in to the
        /// same address reuses its stored Code. A session on another endpoint is disconnected. The
        /// code then either starts playback, logs in, or asks the user for a code.
        /// </summary>
        private void OnPresentTask(IZalbeRaReceiverEndpoint endpoint, string name, string address, string code)
        {
            Log.Error("sender", "OnPresentTask  QUERY SUCCESS  endpoint: {0}  name: {1}  address: {2}  code: {3}",
                endpoint, name, address, DataProtectionExtensions.Instance.Hash(code));
            try
            {
                IsConnectionInProgress = true;
                CloseAll();
                StatusBar.UpdateConnectionStatus(_sender, IsConnectionInProgress, IsModeratorMode);

                var isNoCode = string.IsNullOrWhiteSpace(code);
                var isLoginRequired = endpoint.IsLoginRequired;
                // Same-endpoint means LastConnectedIpAddress is set and equals the address
                // ignoring case. An empty last address never counts as the same endpoint.
                var isSameEndpoint = !string.IsNullOrWhiteSpace(LastConnectedIpAddress) &&
                        string.Equals(LastConnectedIpAddress, address, StringComparison.InvariantCultureIgnoreCase);
                var isSenderLoggedIn = IsLoggedIn && isSameEndpoint;
                if (isSenderLoggedIn)
                {
                    // The caller's code is replaced by the stored Code, so a repeat request to the
                    // current endpoint needs no code from the caller.
                    code = Code;
                }
                else if (IsLoggedIn || IsConnected)
                {
                    // Reached when logged in or connected but to a different endpoint. The old
                    // session is disconnected, queued to run after this task.
                    Queue(new Action(DisconnectNonBlocking));
                }

                if (isSenderLoggedIn)
                {
                    IsConnectionInProgress = false;

                    // Already playing to this endpoint, so there is nothing to start; only the
                    // spinner is cleared.
                    if (Presenter.IsPlaying)
                    {
                        HideSpinner();
                        return;
                    }

                    // start PlaySender since already logged in
                    var transportId = _transportsGuard.Execute();
                    var screenPosition = _sender.ScreenPosition;
                    // Playback resumes at the sender's current screen position.
                    Queue(new Action<long, ScreenPosition>(PlaySender), transportId, screenPosition);
                }
                else if (!isLoginRequired || !isNoCode)
                {
                    // When no transport id can be obtained, the attempt is abandoned. The spinner
                    // and progress flag are cleared and a busy toast is shown.
                    if (!_transportsGuard.TryExecute(out var transportId))
                    {
                        HideSpinner();
                        IsConnectionInProgress = false;
                        Toast.Add("toast.sender", zalbera.Properties.Resources.busy);
                        return;
                    }

                    // start LoginToSender task
                    LoginToSender(transportId, endpoint, name, address, UserName, code);
                }
                else if (isNoCode)
                {
                    // navigate to EnterCodeView
                    RequestEndpointCode(
                        name,
                        address,
                        (n, a, c) => OnPresent(endpoint, n, a, c),
                        OnRequestEndpointCodeFailed);
                }
            }
            catch (Exception exception)
            {
                IsConnectionInProgress = false;
                Log.Error("sender", "endpoint.present  EXCEPTION  {0}", exception);
            }
        }

        /// <summary>
        /// With lightActivate false, the presenter becomes the root screen. The menu and back
        /// button are set, the spinner is updated, the previous-view stack is cleared and the
        /// presenter is activated if it is not already active. With lightActivate true, the only
        /// step is resetting the button states of an inactive presenter, and it is not activated.
        /// </summary>
        private void ActivatePresenter(bool lightActivate = false)
        {
            if (!lightActivate)
            {
                MainMenuEnabled = true;
                // The spinner stays up with a conferencing setup message only when WCManager
                // exists and the connected endpoint supports wireless conferencing; otherwise it
                // is hidden.
                if (WCManager != null && _sender.Endpoint.IsWirelessConferencingSupported)
                {
                    SetSpinnerMessage(zalbera.Properties.Resources.AM22_WC_ConferencingSettingUp);
                }
                else
                {
                    HideSpinner();
                }

                MenuConnectionsDiscover = zalbera.Properties.Resources.AM22_menu_connect;
                IsBackButtonVisible = false;
                TrackPreviousView(true);
            }
            if (!Presenter.IsActive)
            {
                // Button states are reset only when the presenter is not yet active, so an active
                // presenter keeps its current states.
                Presenter.ResetButtonControlStates(false);

                if (!lightActivate)
                {
                    ActivateItem(Presenter);
                }
            }
        }

        private void InitializeSettingsView()
        {
            var settingsViewModel = IoC.Get<SettingsViewModel>();
            // The settings view model is given the shell's Dispatcher before its cultures are
            // loaded.
            settingsViewModel.Dispatcher = Dispatcher;
            settingsViewModel.LoadCultures();
        }

        private void ActivateSettingsView()
        {
            IsBackButtonVisible = true;
            MainMenuEnabled = false;
            var settingsViewModel = IoC.Get<SettingsViewModel>();
            TrackPreviousView();
            ActivateItem(settingsViewModel);
        }

        /// <summary>
        /// From the splash screen, the session requests view has no back button and nothing is
        /// pushed onto the previous-view stack, so there is nothing to return to. From elsewhere,
        /// the screen being left is recorded and the back button is shown.
        /// </summary>
        private void ActivateSessionDelegationView(bool calledFromSplash = false)
        {
            MainMenuEnabled = false;
            var sessionDelegationViewModel = IoC.Get<SessionRequestsViewModel>();
            if (calledFromSplash)
            {
                IsBackButtonVisible = false;
                sessionDelegationViewModel.SetupForSplash(true);
            }
            else
            {
                IsBackButtonVisible = true;
                TrackPreviousView();
            }
            ActivateItem(sessionDelegationViewModel);
        }

        private void ActivateCheckForUpdatesView()
        {
            IsBackButtonVisible = true;
            var checkUpdateViewModel = IoC.Get<CheckForUpdateViewModel>();
            TrackPreviousView();
            ActivateItem(checkUpdateViewModel);
        }

        /// <summary>
        /// Unlike the other back-button views, no previous view is pushed here, so the stack is
        /// left as it is. The shared agreement view model is switched to the terms mode before
        /// activation.
        /// </summary>
        private void ActivateTermsOfUse()
        {
            IsBackButtonVisible = true;
            MainMenuEnabled = false;
            var agreementViewModel = IoC.Get<AgreementViewModel>();
            agreementViewModel.ViewMode = AgreementViewModel.Mode.TermsOfUse;
            ActivateItem(agreementViewModel);
        }

        /// <summary>
        /// Same as the terms view, but the shared agreement view model is set to the privacy
        /// statement mode.
        /// </summary>
        private void ActivatePrivacyStatement()
        {
            IsBackButtonVisible = true;
            MainMenuEnabled = false;
            var agreementViewModel = IoC.Get<AgreementViewModel>();
            agreementViewModel.ViewMode = AgreementViewModel.Mode.PrivacyStatement;
            ActivateItem(agreementViewModel);
        }

        /// <summary>
        /// Shows the code entry screen for an endpoint. The caller's callbacks are wrapped so that
        /// completion hides the back button and reports the original name with the address and code
        /// from the view. Failure always reports the original name and address, ignoring the values
        /// the view passes.
        /// </summary>
        private void ActivateEnterCodeView(string host, string name, string address, Action<string /*name*/, string /*address*/, string /*code*/> completed, Action<string, string> failed, bool isRetry)
        {
            IsBackButtonVisible = true;
            MainMenuEnabled = false;
            var viewModel = IoC.Get<EnterCodeViewModel>();
            viewModel.Configure(
                host,
                address,
                name,
                (d, a, c) =>
                {
                    IsBackButtonVisible = false;
                    completed(name, a, c);
                },
                (n, a) =>
                {
                    failed(name, address);
                });
            TrackPreviousView();
            if (isRetry)
            {
                // On a retry the view model is reset before activation, so it starts fresh rather
                // than showing the previous entry.
                viewModel.Reset();
            }
            ActivateItem(viewModel);
            // The spinner is hidden after activation, so the code screen is not covered.
            HideSpinner();
        }

        /// <summary>
        /// Public entry point that also disables the main menu; ActivateSessionsView itself leaves
        /// the menu unchanged.
        /// </summary>
        public void OnActivateSessions()
        {
            MainMenuEnabled = false;
            ActivateSessionsView();
        }

        private void ActivateSessionsView()
        {
            IsBackButtonVisible = true;
            TrackPreviousView();
            ActivateItem(Sessions);
        }

        public void OnActivateWCInfoView()
        {
            ActivateWCInfoView();
        }

        private void ActivateWCInfoView()
        {
            IsBackButtonVisible = true;
            TrackPreviousView();
            ActivateItem(WCInfo);
        }

        public void OnActivateWCErrorView()
        {
            ActivateWCErrorView();
        }

        private void ActivateWCErrorView()
        {
            IsBackButtonVisible = true;
            TrackPreviousView();
            ActivateItem(WCError);
        }

        public void ActivatePresentersTool()
        {
            IsBackButtonVisible = true;
            TrackPreviousView();
            ActivateItem(PresentersTool);
        }

        private void ActivateUserNameView()
        {
            IsBackButtonVisible = true;
            MainMenuEnabled = false;
            var userViewModel = IoC.Get<UserViewModel>();
            TrackPreviousView();
            ActivateItem(userViewModel);
        }

        private void ActivateAboutView()
        {
            IsBackButtonVisible = true;
            var aboutViewModel = IoC.Get<AboutViewModel>();
            TrackPreviousView();
            ActivateItem(aboutViewModel);
        }

        /// <summary>
        /// Brings the app forward and configures the request view with the requester and both
        /// actions. The current back-button visibility is passed before it is set to false, so the
        /// view model receives the value from before the request appeared.
        /// </summary>
        private void ActivatePresentationRequestView(string requester, Action denyAction, Action approveAction)
        {
            BringAppToForeground();
            var presentationRequestViewModel = IoC.Get<PresentationRequestViewModel>();
            presentationRequestViewModel.Configure(requester, denyAction, approveAction, IsBackButtonVisible);
            IsBackButtonVisible = false;
            ActivatePresentationRequestViewIfReady(presentationRequestViewModel);
        }

        /// <summary>
        /// Reactivates the request view with whatever configuration it already holds.
        /// </summary>
        private void ActivatePresentationRequestView()
        {
            var presentationRequestViewModel = IoC.Get<PresentationRequestViewModel>();
            ActivatePresentationRequestViewIfReady(presentationRequestViewModel);
        }

        private void ActivatePresentationRequestViewIfReady(PresentationRequestViewModel presentationRequestViewModel)
        {
            // The view is activated only when it reports ready; otherwise nothing changes, not
            // even the previous-view stack.
            if (presentationRequestViewModel.IsReady())
            {
                TrackPreviousView();
                ActivateItem(presentationRequestViewModel);
            }
        }

        #endregion

        #region System Settings

        /// <summary>
        /// A system display settings change refreshes the video sources through the debounced
        /// update.
        /// </summary>
        private void RequestHandleSystemDisplaySettingsChangeEvent()
        {
            UpdateVideoSources();
        }

        /// <summary>
        /// Debounces video source updates on the Dispatcher thread. Each call restarts the timer,
        /// so UpdateSelectedVideoSources runs once, 0.785 seconds after the last call in a burst.
        /// For example, calls at 0 and 0.5 seconds lead to a single update at about 1.285 seconds.
        /// </summary>
        private void UpdateVideoSources(bool setDefault = false)
        {
            Log.Info("system", "UpdateVideoSources");

            // Calls from other threads are re-posted to the Dispatcher, so the timer field is only
            // touched on that thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    UpdateVideoSources(setDefault);
                }));
                return;
            }

            if (_updateVideoSourcesTimer == null)
            {
                // The setDefault value captured here comes from the call that created the timer.
                // Later calls before it fires only restart it.
                _updateVideoSourcesTimer = new DispatcherTimer(
                    TimeSpan.FromSeconds(.785),
                    DispatcherPriority.Background,
                    (s, a) =>
                    {
                        // The timer removes itself before updating, so the next call after it
                        // fires creates a new timer.
                        _updateVideoSourcesTimer.Stop();
                        _updateVideoSourcesTimer = null;

                        UpdateSelectedVideoSources(setDefault);
                    },
                    Dispatcher);
            }
            _updateVideoSourcesTimer.Stop();
            _updateVideoSourcesTimer.Start();
        }

        /// <summary>
        /// Drops a pending debounced update. It is marshalled to the Dispatcher like the request,
        /// and does nothing when no timer is pending.
        /// </summary>
        private void CancelHandleSystemDisplaySettingsChangeEvent()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)CancelHandleSystemDisplaySettingsChangeEvent);
                return;
            }

            if (_updateVideoSourcesTimer != null)
            {
                Log.Info("system", "CancelHandleSystemDisplaySettingsChangeEvent");

                _updateVideoSourcesTimer.Stop();
                _updateVideoSourcesTimer = null;
            }
        }

        #endregion

        /// <summary>
        /// Posts the code request to the Dispatcher asynchronously, since it activates a view and
        /// must run on the UI thread.
        /// </summary>
        private void RequestEndpointCode(string name, string address, Action<string, string, string> completed, Action<string, string> failed, bool isRetry = false)
        {
            Dispatcher.BeginInvoke(new Action<string, string, Action<string, string, string>, Action<string, string>, bool>(RequestEndpointCodeTask), name, address, completed, failed, isRetry);
        }

        private void RequestEndpointCodeTask(string name, string address, Action<string, string, string> completed, Action<string, string> failed, bool isRetry)
        {
            Log.Info("view", "RequestEndpointCode  name= {0}  address= {1}", name, address);
            // The enter-code view shows the name as its host, or the address when the name is
            // blank.
            var host = !string.IsNullOrWhiteSpace(name) ? name : address;
            ActivateEnterCodeView(host, name, address, completed, failed, isRetry);
        }


        /// <summary>
        /// Runs when code entry is abandoned. It clears the progress flag and sets the status bar
        /// to playing or login-required depending on whether the presenter is playing. It then
        /// queues a disconnect in both cases.
        /// </summary>
        private void OnRequestEndpointCodeFailed(string name, string address)
        {
            Log.Info("view", "RequestEndpointCode  CANCELLED  name= {0}  address= {1}", name, address);
            IsConnectionInProgress = false;
            StatusBar.ConnectionStatus = Presenter.IsPlaying ? zalbera.Properties.Resources.connection_status_playing : zalbera.Properties.Resources.connection_status_login_required;
            StatusBar.ConnectionStatusIcon = Presenter.IsPlaying ? zalbera.utilities.AppResources.GetAppResource<Geometry>("IconStatusConnected", Geometry.Empty) : zalbera.utilities.AppResources.GetAppResource<Geometry>("IconStatusDisconnected", Geometry.Empty);
            Queue(new Action(DisconnectNonBlocking));
        }

        #region AudioSources

        private void PrintAudioSourcesAsync()
        {
            // The enumerator is passed as the work item state, so the listing runs on a thread
            // pool thread.
            ThreadPool.QueueUserWorkItem(ade => PrintAudioSources((MMDeviceEnumerator)ade), _audioDeviceEnumerator);
        }

        private static void PrintAudioSources(MMDeviceEnumerator enumerator)
        {
            Log.Highlight("audio", "audio.devices.print.enter");

            try
            {
                // The endpoints are copied with ToList and sorted by data flow, state, device name
                // and friendly name, so the log lists related devices together.
                foreach (var device in enumerator
                    .EnumerateAudioEndPoints(DataFlow.All, DeviceState.All).ToList()
                    .OrderBy(x => x.DataFlow)
                    .ThenBy(x => x.State)
                    .ThenBy(x => x.DeviceFriendlyNameSafely())
                    .ThenBy(x => x.FriendlyNameSafely()))
                {
                    // Each device is logged inside its own try, so one failing device does not
                    // stop the rest of the listing. The outer catch covers enumeration itself.
                    try
                    {
                        Log.Highlight("audio", "audio.devices.print.device  " + device.Print());
                    }
                    catch (Exception exception)
                    {
                        Log.Error("audio", string.Format("audio.devices.print.device  EXCEPTION  {0}", exception));
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error("audio", string.Format("audio.devices.print.error  EXCEPTION  {0}", exception));
            }

            Log.Highlight("audio", "audio.devices.print.exit");
        }

        private static void PrintAudioDevice(MMDevice device)
        {
            // A null device, for example an unknown id, logs nothing.
            if (device == null)
            {
                return;
            }
            try
            {
                Log.Highlight("audio", "audio.device.print  " + device.Print());
            }
            catch (Exception exception)
            {
                Log.Error("audio", string.Format("audio.device.print  EXCEPTION  {0}", exception));
            }
        }

        private void PrintAudioDeviceAsync(string id)
        {
            // Logs one device by id on a thread pool thread.
            ThreadPool.QueueUserWorkItem(i => PrintAudioDevice((string)i), id);
        }

        private void PrintAudioDevice(string id)
        {
            PrintAudioDevice(GetAudioDevice(id));
        }

        private MMDevice GetAudioDevice(string id)
        {
            // Returns null when there is no enumerator; otherwise the lookup goes through
            // GetDeviceSafely.
            return _audioDeviceEnumerator?.GetDeviceSafely(id);
        }

        #endregion

        #region DeviceListener

        /// <summary>
        /// Device state notification from the audio endpoint callback. An empty or null id is
        /// ignored; other ids are looked up, logged and passed to the virtual device check.
        /// </summary>
        public void OnAudioDeviceStateChanged(string id, DeviceState state)
        {
            if (string.IsNullOrEmpty(id))
            {
                return;
            }

            var device = GetAudioDevice(id);
            Log.Info("audio", $"audio.device.state.changed  {{ id: {id} , state: {state} , device: {device.Print()} }}");

            CheckVirtualAudioDeviceStateChanged(id, state, device);
        }

        public void CheckVirtualAudioDeviceStateChanged(string id, DeviceState state, MMDevice device)
        {
            // Only virtual audio devices are acted on. Render and capture are checked separately,
            // so a device that reports both gets both handlers.
            if (device == null || !device.IsVirtualAudioDevice())
            {
                return;
            }

            if (device.IsRenderDevice())
            {
                OnVirtualSpeakerStateChanged(id, state, device);
            }
            if (device.IsCaptureDevice())
            {
                OnVirtualMicrophoneStateChanged(id, state, device);
            }
        }

        public void OnVirtualSpeakerStateChanged(string id, DeviceState state, MMDevice device)
        {
            Log.Highlight("audio", $"audio.devices.virtual.speaker.state  {{ id: {id} , state: {state} , device: {device.Print()} }}");

            // set default audio device
            if (state == DeviceState.Active)
            {
                OnVirtualSpeakerActivated(id, device);
            }
        }

        public void OnVirtualMicrophoneStateChanged(string id, DeviceState state, MMDevice device)
        {
            Log.Highlight("audio", $"audio.devices.virtual.microphone.state  {{ id: {id} , state: {state} , device: {device.Print()} }}");

            // set default audio device
            if (state == DeviceState.Active)
            {
                OnVirtualMicrophoneActivated(id, device);
            }
        }

        /// <summary>
        /// Records when the virtual speaker became active and logs the time since
        /// _speakerPluginTimestamp. For example, with a plugin timestamp of 10.0 s and activation
        /// at 12.5 s, the logged duration is 2.5 s.
        /// </summary>
        private void OnVirtualSpeakerActivated(string id, MMDevice device)
        {
            // Both timestamps come from local clock ticks wrapped as TimeSpan, so their difference
            // is elapsed wall-clock time.
            var timestamp = TimeSpan.FromTicks(DateTime.Now.Ticks);
            _speakerActivatedTimestamp = timestamp;

            var duration = _speakerActivatedTimestamp - _speakerPluginTimestamp;
            Log.Highlight("view", $"conferencing.speaker.timestamp  {{ activation: {duration} }}");

            // The default is changed only when the device differs from _playbackAudioDevice. A
            // match just logs a warning.
            if (device.IsNotEqual(_playbackAudioDevice))
            {
                var success = WCManager.SetVirtualDeviceAsDefaultDevice(id);

                Log.Highlight(
                    "audio",
                    string.Format(
                        "OnVirtualSpeakerStateChanged -- Status of Default Device with id {0}: {1}",
                        id,
                        success));
            }
            else
            {
                Log.Warn("audio", "OnVirtualSpeakerStateChanged -- ALREADY DEFAULT");
            }
        }

        private void OnVirtualMicrophoneActivated(string id, MMDevice device)
        {
            // Unlike the speaker path, the microphone is set as default without comparing it to a
            // current device.
            var success = WCManager.SetVirtualDeviceAsDefaultDevice(id);

            Log.Highlight(
                "audio",
                string.Format(
                    "OnVirtualMicrophoneStateChanged -- Status of Default Device with id {0}: {1}",
                    id,
                    success));
        }


        #endregion
    }
}
