/*
 * Shows the sessions on a canvas receiver and relays user actions on them. A map keyed by source
 * session id holds one view model per session, and every LayoutStatesChanged event from the canvas
 * service singleton rebuilds that map. Click handlers find the clicked row's view model from the
 * routed event. For the local user's own row they forward the action to the presenter; for any
 * other row they send a canvas request with a fresh transaction id, and the completion and failure
 * callbacks look the session up again and publish a toast on failure. Configure must run before
 * layout events arrive, because it sets the Dispatcher that new session view models receive and it
 * creates the sorted view. Receiver details and feature flags come from
 * GetZalbeRaReceiverInformation, and UpdatePeripheralInfo decides which row shows its device
 * icons.
 */
using zalbera.app;
using zalbera.Events;
using zalbera.Navigation;
using zalbera.Properties;
using zalbera.utilities;
using zalbera.utilities.controls.buttons;
using Caliburn.Micro;
using Caliburn.Micro.Toolkit.ComponentModel;
using Crestron.Zalbera.Canvas;
using Crestron.Zalbera.Canvas.messaging.data;
using Crestron.Zalbera.Common.Impl;
using Crestron.Zalbera.Common.Impl.Canvas;
using Crestron.Zalbera.Common.Impl.Logger;
using Crestron.Zalbera.Common.Interfaces.Canvas;
using Crestron.Zalbera.Common.Interfaces.Peripheral;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Logger = Crestron.Zalbera.Common.Impl.Logger;

namespace zalbera.ViewModels
{
    /// <summary>
    /// Marked for MEF export so that a composition container can create and supply this view model.
    /// </summary>
    [Export]
    public class SessionsViewModel : ConductedViewModelBase
    {
        #region data members
        /// <summary>
        /// Passed as the log category to every Logger call in this class.
        /// </summary>
        private static string _tag = "zalbera.ViewModels.SessionsViewModel";
        /// <summary>
        /// Last peripheral state given to UpdatePeripheralInfo. It is null until the first call,
        /// and while it is null SynchPeripheralInfo changes nothing. It is kept so the same state
        /// can be applied again after each layout change.
        /// </summary>
        private LastConferenceState _lastWCState;
        /// <summary>
        /// Paired with _moderationEnabledText; the ModerationEnabled setter keeps the text in step
        /// with the flag.
        /// </summary>
        private bool _moderationEnabled;
        private string _moderationEnabledText;
        /// <summary>
        /// Written only through the SessionId property; no other code in this class reads it.
        /// </summary>
        private string _sessionId = string.Empty;
        /// <summary>
        /// Overwritten by every LayoutStatesChanged event and sent with each canvas request except
        /// full screen, which uses the canvas service's own receiver state id. It starts empty.
        /// </summary>
        private string _receiverStateId = string.Empty;
        /// <summary>
        /// Collapsed until a layout event reports a Swap capability; after that it only switches
        /// between Visible and Hidden.
        /// </summary>
        private Visibility _isSwapButtonVisible = Visibility.Collapsed;
        private bool _isSwapButtonEnabled;
        /// <summary>
        /// The collection the UI binds to. It is only a snapshot: each read of SessionUsersList
        /// clears it and fills it again from _sessionUsersViewModels.
        /// </summary>
        private readonly BindableUiCollectionEx<ScreenEx> _sessionUsersList;
        /// <summary>
        /// Default collection view over _sessionUsersList, created in Configure and sorted by
        /// SessionsListSort so the self row comes first.
        /// </summary>
        private ListCollectionView _sessionUsersView;
        /// <summary>
        /// Set in Configure. Actions on the local user's own row go through it; while it is null,
        /// the own row uses the same canvas requests as any other row.
        /// </summary>
        private PresentingViewModel _presenter;
        /// <summary>
        /// The set of sessions this class works from, keyed by
        /// SourceUserCanvasPosition.SessionPosition.SourceSessionId. Every callback looks rows up
        /// by that key, and the layout handler adds and removes entries here.
        /// </summary>
        private readonly ConcurrentDictionary<string, SessionUserViewModel> _sessionUsersViewModels;
        /// <summary>
        /// Kept here so it can be copied onto the self view model whenever one is updated or
        /// created, including before the self row exists.
        /// </summary>
        private bool _wcExclusion;
        /// <summary>
        /// Starts true; only the swap callbacks change it.
        /// </summary>
        private bool _swapCallSuccess = true;
        #endregion

        #region public properties

        /// <summary>
        /// Handed to every SessionUserViewModel constructor in the layout handler; null until
        /// Configure runs.
        /// </summary>
        public Dispatcher Dispatcher { get; private set; }

        public string SessionId
        {
            get
            {
                return _sessionId;
            }
            set
            {
                UpdateProperty(ref _sessionId, value);
            }
        }

        /// <summary>
        /// Set only by the layout handler. Visible when the local user is not in the capability's
        /// NotSupportedForUsers list, otherwise Hidden, which keeps the button's layout space.
        /// </summary>
        public Visibility IsSwapButtonVisible
        {
            get
            {
                return _isSwapButtonVisible;
            }
            private set
            {
                _isSwapButtonVisible = value;
                NotifyOfPropertyChange(nameof(IsSwapButtonVisible));
            }
        }

        /// <summary>
        /// True when the local user is not in the Swap capability's DisabledForUsers list.
        /// OnSwapClicked sets it false after sending, and only the next layout event that carries a
        /// Swap capability can set it true again.
        /// </summary>
        public bool IsSwapButtonEnabled
        {
            get
            {
                return _isSwapButtonEnabled;
            }

            private set
            {
                _isSwapButtonEnabled = value;
                NotifyOfPropertyChange(nameof(IsSwapButtonEnabled));
            }
        }

        /// <summary>
        /// The setter always stores the value, then pushes it onto the first
        /// SessionUserViewModelYou it finds. If no self row exists yet, only a warning is logged,
        /// and the layout handler applies the stored value once the self row appears.
        /// </summary>
        public bool WCExclusion
        {
            get
            {
                return this._wcExclusion;
            }
            set
            {
                _wcExclusion = value;
                bool updated = false;
                // The loop stops at the first self entry, so at most one view model is updated.
                foreach (var vm in _sessionUsersViewModels)
                {
                    if (vm.Value is SessionUserViewModelYou)
                    {
                        Logger.Log.Info(_tag, string.Format("{0}: found self session, WCExclusion= {1}", nameof(WCExclusion), value));
                        ((_sessionUsersViewModels[vm.Key]) as SessionUserViewModelYou).WCExclusion = this.WCExclusion;
                        updated = true;
                        // Reading SessionUsersList rebuilds the snapshot from the dictionary
                        // before the change notification is raised, so bindings pick up the
                        // updated self row.
                        this.SessionUsersList.NotifyOfPropertyChange("SessionUsersList");
                        break;
                    }
                }

                // Reached when the setter runs before any layout event has produced a self
                // session, or after the map has been cleared.
                if (!updated)
                {
                    Logger.Log.Warn(_tag, string.Format("{0}: UNABLE to found self session, WCExclusion= {1}", nameof(WCExclusion), value));
                }
            }

        }
        /// <summary>
        /// Result of the most recent swap request: true at start and after a success, false after a
        /// failure.
        /// </summary>
        public bool SwapCallSuccess
        {
            private set { _swapCallSuccess = value; NotifyOfPropertyChange(nameof(SwapCallSuccess)); }
            get { return _swapCallSuccess; }
        }

        /// <summary>
        /// The public setter writes the same field that the layout handler overwrites, so a value
        /// set here lasts only until the next layout event.
        /// </summary>
        public string ReceiverStateId
        {
            get
            {
                return _receiverStateId;
            }
            set
            {
                UpdateProperty(ref _receiverStateId, value);
            }
        }

        /// <summary>
        /// The getter has a side effect: every read clears the list and adds all current dictionary
        /// values in enumeration order. Ordering comes from the sorted view, not from this list.
        /// Bound controls therefore see a full clear and refill on each read.
        /// </summary>
        public BindableUiCollectionEx<ScreenEx> SessionUsersList
        {
            get
            {
                _sessionUsersList.Clear();
                _sessionUsersList.AddRange(_sessionUsersViewModels.Values);
                return _sessionUsersList;
            }
        }

        /// <summary>
        /// Holds the localized On or Off label shown next to the moderation setting.
        /// </summary>
        public string ModerationEnabledText
        {
            get { return _moderationEnabledText; }
            set { _moderationEnabledText = value;
                NotifyOfPropertyChange(nameof(ModerationEnabledText)); }
        }
        public bool ModerationEnabled
        {
            get { return _moderationEnabled; }
            set
            {
                _moderationEnabled = value;
                // The label is chosen from resources before ModerationEnabled raises its own
                // change notification, so both values agree when bindings read them.
                ModerationEnabledText = value ? Resources.AM22_On : Resources.AM22_Off;
                NotifyOfPropertyChange(nameof(ModerationEnabled));
            }
        }

        /// <summary>
        /// Read straight from the canvas service each time; this class raises no change
        /// notification for it.
        /// </summary>
        public bool IsCanvasSupported
        {
            get { return CanvasService.Instance.IsCanvasSupported; }
        }

        #region Zalbera Receiver capabilities

        /// <summary>
        /// zalbera receiver Hostname
        /// </summary>
        public string Hostname
        {
            // Filled from the receiver info reply. Hostname and SystemName are the only receiver
            // properties whose change is announced there.
            get;
            private set;
        }

        /// <summary>
        /// zalbera receiver Uuid
        /// </summary>
        public string Uuid
        {
            // Set from the receiver info reply without raising a change notification.
            get;
            private set;
        }

        /// <summary>
        /// zalbera receiver System Name
        /// </summary>
        public string SystemName
        {
            // Filled together with Hostname from the same reply, and announced right after it.
            get;
            private set;
        }

        /// <summary>
        /// zalbera receiver Passcode Required
        /// </summary>
        public bool PasscodeRequired
        {
            // Reset to false before each reply is applied, then copied from it; no change
            // notification is raised.
            get;
            private set;
        }

        /// <summary>
        /// Whether or not the zalbera receiver supports connections.
        /// </summary>
        public bool IsConnectionFeatureSupported
        {
            // This feature flag and the five below it are reset to false for each reply, then set
            // true only for the feature types the reply lists. None of them raises a change
            // notification.
            get;
            private set;
        }

        /// <summary>
        /// Whether or not the zalbera receiver supports streaming.
        /// </summary>
        public bool IsStreamingFeatureSupported
        {
            get;
            private set;
        }

        /// <summary>
        /// Whether or not the zalbera receiver supports the rename feature.
        /// </summary>
        public bool IsRenameFeatureSupported
        {
            get;
            private set;
        }

        /// <summary>
        /// Whether or not the zalbera receiver supports Moderation feature.
        /// </summary>
        public bool IsModerationFeatureSupported
        {
            get;
            private set;
        }

        /// <summary>
        /// Whether or not the zalbera receiver supports Move feature.
        /// </summary>
        public bool IsMoveFeatureSupported
        {
            get;
            private set;
        }

        /// <summary>
        /// Whether or not the zalbera receiver supports Mute feature.
        /// </summary>
        public bool IsMuteFeatureSupported
        {
            get;
            private set;
        }

        #endregion
        #endregion

        #region constructor

        /// <summary>
        /// Only allocates the two collections. Configure must still supply the dispatcher, the
        /// presenter, the event subscriptions and the sorted view.
        /// </summary>
        public SessionsViewModel()
        {
            _sessionUsersList = new BindableUiCollectionEx<ScreenEx>();
            _sessionUsersViewModels = new ConcurrentDictionary<string, SessionUserViewModel>();
        }

        #endregion

        #region public methods

        /// <summary>
        /// Removing each handler before adding it means repeated calls leave exactly one
        /// subscription per event. A new delegate for the same method and target compares equal, so
        /// -= removes the earlier one.
        /// </summary>
        public void Configure(Dispatcher dispatcher, PresentingViewModel presenter)
        {
            _presenter = presenter;
            Dispatcher = dispatcher;
            CanvasService.Instance.LayoutStatesChanged -= new Action<StatesChangedEventArgs>(_canvasService_LayoutStatesChanged);
            CanvasService.Instance.LayoutStatesChanged += new Action<StatesChangedEventArgs>(_canvasService_LayoutStatesChanged);
            CanvasService.Instance.CanvasStatus -= new Action<CanvasStatusEventArgs>(_canvasService_CanvasStatus);
            CanvasService.Instance.CanvasStatus += new Action<CanvasStatusEventArgs>(_canvasService_CanvasStatus);

            // GetDefaultView runs through dispatcher.Invoke, which waits and returns the view. WPF
            // returns the same default view for a given source collection, so bindings to
            // _sessionUsersList use this sorted view.
            _sessionUsersView = dispatcher.Invoke(() => (ListCollectionView)CollectionViewSource.GetDefaultView(_sessionUsersList));
            // The custom sort puts the row whose IsSelf is true ahead of the others.
            _sessionUsersView.CustomSort = new SessionsListSort();
        }

        /// <summary>
        /// Adds nothing to the base behaviour.
        /// </summary>
        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
        }

        /// <summary>
        /// Each activation asks for the back button to be shown.
        /// </summary>
        protected override void OnActivate()
        {
            base.OnActivate();
            PublishBackButtonVisibleEvent(true);
        }

        /// <summary>
        /// Reads the stop toggle's state at click time: not selected means stop, selected means
        /// play. For another user's row, deselecting sends StopPresentation for that row's session
        /// id. For the local user's own row, when a presenter exists, the presenter gets
        /// SenderActionType.Stop or Play instead of a direct canvas request.
        /// </summary>
        public void OnStopToggleClicked(ActionExecutionContext context)
        {
            var vm = ContextToSessionUserVM(context);

            if (vm == null)
                return;

            // Both conditions are needed: without a presenter, the own row falls back to the
            // canvas request path.
            var selfUI = vm is SessionUserViewModelYou && _presenter != null;

            if (!vm.StopToggle.IsSelected)
            {
                // The session id path is read here for logging, so a row missing its position data
                // throws before any request is sent.
                Logger.Log.Info(_tag, "OnStopToggleClicked stopping. Session Id: ['" + vm.SourceSource.SourceUserCanvasPosition.SessionPosition.SourceSessionId + "']");

                if (!selfUI)
                    StopPresentation(vm);
                else
                    _presenter.OnDockPresentClicked(SenderActionType.Stop);
            }
            else
            {
                Logger.Log.Info(_tag, "OnStopToggleClicked playing. Session Id: ['" + vm.SourceSource.SourceUserCanvasPosition.SessionPosition.SourceSessionId + "']");

                if (!selfUI)
                    PlayPresentation(vm);
                else
                    _presenter.OnDockPresentClicked(SenderActionType.Play);
            }
        }

        /// <summary>
        /// Always asks for full screen with the flag set to true; the min/max toggle's state is not
        /// read.
        /// </summary>
        public void OnMinMaxToggleClicked(ActionExecutionContext context)
        {
            var vm = ContextToSessionUserVM(context);

            if (vm == null)
                return;

            SetFullScreenPresentation(vm);
        }

        /// <summary>
        /// Same shape as the stop toggle. Both branches call the presenter's OnMuteClicked with no
        /// argument for the own row, so the presenter decides the direction itself.
        /// </summary>
        public void OnMuteClicked(ActionExecutionContext context)
        {
            var vm = ContextToSessionUserVM(context);

            if (vm == null)
                return;

            var selfUI = vm is SessionUserViewModelYou && _presenter != null;

            if (!vm.MuteToggle.IsSelected)
            {
                Logger.Log.Info(_tag, "OnMuteClicked muting. Session Id: ['" + vm.SourceSource.SourceUserCanvasPosition.SessionPosition.SourceSessionId + "']");

                if (!selfUI)
                    MutePresentation(vm);
                else
                    _presenter.OnMuteClicked();
            }
            else
            {
                Logger.Log.Info(_tag, "OnMuteClicked unmuting. Session Id: ['" + vm.SourceSource.SourceUserCanvasPosition.SessionPosition.SourceSessionId + "']");

                if (!selfUI)
                    UnmutePresentation(vm);
                else
                    _presenter.OnMuteClicked();
            }
        }

        /// <summary>
        /// Called with mouseConvert set to true because the mute icon's event source is the
        /// ContentControl itself, not a button inside it.
        /// </summary>
        public void OnMuteIconMouseExited(ActionExecutionContext context)
        {
            SessionUserViewModel vm = ContextToSessionUserVM(context, true);

            if (vm == null)
                return;

            Logger.Log.Info(_tag, "OnMuteIconMouseExited started. Session Id: ['" + vm.SourceSource.SourceUserCanvasPosition.SessionPosition.SourceSessionId + "']");
            // Hides the volume control on exit whatever the mute state is.
            vm.ShowVolumeControl = false;
        }

        public void OnMuteIconMouseEntered(ActionExecutionContext context)
        {
            var vm = ContextToSessionUserVM(context, true);

            if (vm == null)
                return;

            // The volume control opens only while the mute toggle is not selected; on a muted row,
            // hovering shows nothing.
            if (!vm.MuteToggle.IsSelected)
            {
                Logger.Log.Info(_tag, "OnMuteIconMouseEntered started. Session Id: ['" + vm.SourceSource.SourceUserCanvasPosition.SessionPosition.SourceSessionId + "']");
                vm.ShowVolumeControl = true;
            }
        }

        /// <summary>
        /// Disconnecting your own row publishes a BackAndDisconnect navigation event instead of a
        /// canvas disconnect request. Any other row goes through DisconnectPresentation.
        /// </summary>
        public void OnDisconnectClicked(ActionExecutionContext context)
        {
            var vm = ContextToSessionUserVM(context);

            if (vm == null)
                return;

            if (vm is SessionUserViewModelYou)
            {
                Logger.Log.Info(_tag, "OnDisconnectClicked started(you). Session Id: ['" + vm.SourceSource.SourceUserCanvasPosition.SessionPosition.SourceSessionId+"']");
                EventAggregator.Publish(new NavigationEvent(NavigationType.BackAndDisconnect));
            }
            else
            {
                Logger.Log.Info(_tag, "OnDisconnectClicked started. Session Id: ['" + vm.SourceSource.SourceUserCanvasPosition.SessionPosition.SourceSessionId + "']");
                DisconnectPresentation(vm);
            }
        }

        #region private methods

        /// <summary>
        /// Finds the row's view model in two ways. For buttons, the event source must be a
        /// SelectButtonView whose Parent is a ContentControl; for mouse events, the source must be
        /// the ContentControl. In both cases the view model is that control's DataContext. Any
        /// failed step logs an error and returns null, and every caller returns early on null.
        /// </summary>
        private SessionUserViewModel ContextToSessionUserVM(ActionExecutionContext context, bool mouseConvert = false)
        {
            // A null context, or event args that aren't RoutedEventArgs, end the lookup here.
            var args = context == null ? null : context.EventArgs as RoutedEventArgs;

            if (args is null)
            {
                Logger.Log.Error(_tag, "ContextToSessionUserVM -- Unable to cast RoutedEventArgs");
                return null;
            }

            ContentControl cc = null;
            SessionUserViewModel vm;

            if (!mouseConvert)
            {
                //Handle the context based of the buttons in the UserDetailsView
                var sb = args?.Source as SelectButtonView;
                if (sb == null)
                {
                    Logger.Log.Error(_tag, "ContextToSessionUserVM -- Unable to cast SelectButtonView");
                    return null;
                }

                if (!(sb?.Parent is ContentControl))
                {
                    Logger.Log.Error(_tag, "ContextToSessionUserVM -- Unable to cast button to ContentControl");
                    return null;
                }

                cc = sb.Parent as ContentControl;
            }
            else
            {
                //Handle the context based of the mouse events for the mute icon
                if (!(args?.Source is ContentControl))
                {
                    Logger.Log.Error(_tag, "ContextToSessionUserVM -- Unable to cast mouse to ContentControl");
                    return null;
                }

                cc = args.Source as ContentControl;
            }

            // A DataContext of any other type gives null.
            vm = cc?.DataContext as SessionUserViewModel;
            if (vm == null)
            {
                Logger.Log.Error(_tag, "ContextToSessionUserVM -- Unable to cast SessionUserViewModel");
                return null;
            }

            return vm;
        }

        /// <summary>
        /// Update the peripheral state
        /// </summary>
        /// <param name="state">the last state</param>
        public void UpdatePeripheralInfo(LastConferenceState state)
        {
            // Stored so that SynchPeripheralInfo can apply it again after every layout change.
            _lastWCState = state;

            // Applied at once to the rows that exist now.
            SynchPeripheralInfo();
        }

        /// <summary>
        /// Synch the UI with the peripheral state
        /// </summary>
        private void SynchPeripheralInfo()
        {
            // Without a stored state, device visibility stays as each view model set it.
            if (_lastWCState != null)
            {
                foreach (var vm in _sessionUsersViewModels.Values)
                {
                    // When WCIsAvailable is true, every row hides its mic, webcam and speaker.
                    // Otherwise only the row whose UUID equals the state's UUID shows them. For
                    // example, with state UUID A and rows A and B, row A shows its devices and row
                    // B hides them. A row with a null or empty UUID never matches.
                    if (_lastWCState.WCIsAvailable)
                    {
                        Logger.Log.Info(_tag, $"SynchPeripheralInfo: hiding uuid={vm.SourceSource.UUID}");
                        vm.DevicesStackPanel.MicVisibility = Visibility.Collapsed;
                        vm.DevicesStackPanel.WebcamVisibility = Visibility.Collapsed;
                        vm.DevicesStackPanel.SpeakerVisibility = Visibility.Collapsed;
                    }
                    else if (!string.IsNullOrEmpty(vm.SourceSource.UUID) && vm.SourceSource.UUID.Equals(_lastWCState.UUID))
                    {

                        Logger.Log.Info(_tag, $"SynchPeripheralInfo: visible uuid={vm.SourceSource.UUID}");
                        vm.DevicesStackPanel.MicVisibility = Visibility.Visible;
                        vm.DevicesStackPanel.WebcamVisibility = Visibility.Visible;
                        vm.DevicesStackPanel.SpeakerVisibility = Visibility.Visible;
                    }
                    else
                    {
                        Logger.Log.Info(_tag, $"SynchPeripheralInfo: hiding(1) uuid={vm.SourceSource.UUID}");
                        vm.DevicesStackPanel.MicVisibility = Visibility.Collapsed;
                        vm.DevicesStackPanel.WebcamVisibility = Visibility.Collapsed;
                        vm.DevicesStackPanel.SpeakerVisibility = Visibility.Collapsed;
                    }


                    // Raises a change notification named "DeviceStackPanel" on the panel so its
                    // bindings refresh.
                    vm.DevicesStackPanel.NotifyOfPropertyChange("DeviceStackPanel");
                }
                // Reading the property rebuilds the snapshot, so both membership and device
                // changes reach the bound list.
                SessionUsersList.NotifyOfPropertyChange("SessionUsersList");

            }
        }
        /// <summary>
        /// Asks the canvas service for the details of the receiver named by the current
        /// _receiverStateId. A reply goes to OnZalbeRaReceiverInfoCompleted and an error code to
        /// OnZalbeRaReceiverInfoFailed. The catch covers exceptions thrown out of the call itself.
        /// </summary>
        public void GetZalbeRaReceiverInformation()
        {
            try
            {
                Logger.Log.Info(_tag, "GetZalbeRaReceiverInformation -- Receiver Id: {0} ", _receiverStateId);
                CanvasService.Instance.GetZalbeRaReceiverInfo(_receiverStateId, (object s, CanvasZalbeRaReceiverConfig r) =>
                {
                    OnZalbeRaReceiverInfoCompleted(r);
                }, (object s, ErrorCode c, string m) =>
                {
                    OnZalbeRaReceiverInfoFailed(c, m);
                }
               );
            }
            catch (Exception ex)
            {
                Logger.Log.Error(_tag, "GetZalbeRaReceiverInformation -- Error: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Play, pause, mute, unmute, stop and disconnect share one pattern. Each takes the row's
        /// source session id, gets a new transaction id for that session, and sends the request
        /// with _receiverStateId. Each callback captures the session id so it can find the row
        /// again when the result arrives.
        /// </summary>
        public void PlayPresentation(SessionUserViewModel vm)
        {
            try
            {
                // A null vm or missing position data throws NullReferenceException here, and the
                // catch below logs it.
                var sourceSessionId = vm.SourceSource.SourceUserCanvasPosition.SessionPosition.SourceSessionId;
                // Every request gets its own transaction id, which the task result echoes back as
                // TransactionId.
                var newTransactionId = CanvasService.Instance.GetNewTransactionId(sourceSessionId);

                Logger.Log.Info(_tag, "PlayPresentation -- Transaction Id: {0} | Session Id: {1}", newTransactionId, sourceSessionId);

                CanvasService.Instance.StartPresentation(_receiverStateId, newTransactionId, sourceSessionId,
                    (CanvasTaskResult result) =>
                    {
                        OnPlayPresentationCompleted(result, sourceSessionId);
                    },
                    (CanvasTaskResult result) =>
                    {
                        OnPlayPresentationFailed(result, sourceSessionId);
                    }
               );
            }
            catch (Exception ex)
            {
                Logger.Log.Error(_tag, "PausePresentation -- Error: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Same flow as PlayPresentation but sends a pause request. Its failure callback is the
        /// only place that posts a pause toast.
        /// </summary>
        public void PausePresentation(SessionUserViewModel vm)
        {
            try
            {
                var sourceSessionId = vm.SourceSource.SourceUserCanvasPosition.SessionPosition.SourceSessionId;
                var newTransactionId = CanvasService.Instance.GetNewTransactionId(sourceSessionId);

                Logger.Log.Info(_tag, "PausePresentation -- Transaction Id: {0} | Session Id: {1}", newTransactionId, sourceSessionId);

                CanvasService.Instance.PausePresentation(_receiverStateId, newTransactionId, sourceSessionId,
                    (CanvasTaskResult result) =>
                    {
                        OnPausePresentationCompleted(result, sourceSessionId);
                    },
                    (CanvasTaskResult result) =>
                    {
                        OnPausePresentationFailed(result, sourceSessionId);
                    }
               );
            }
            catch (Exception ex)
            {
                Logger.Log.Error(_tag, "PausePresentation -- Error: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Sends a mute request for another user's row; the local user's own row is muted through
        /// the presenter instead.
        /// </summary>
        public void MutePresentation(SessionUserViewModel vm)
        {
            try
            {
                var sourceSessionId = vm.SourceSource.SourceUserCanvasPosition.SessionPosition.SourceSessionId;
                var newTransactionId = CanvasService.Instance.GetNewTransactionId(sourceSessionId);

                Logger.Log.Info(_tag, "MutePresentation -- Transaction Id: {0} | Session Id: {1}", newTransactionId, sourceSessionId);

                CanvasService.Instance.MutePresentation(_receiverStateId, newTransactionId, sourceSessionId,
                    (CanvasTaskResult result) =>
                    {
                        OnMutePresentationCompleted(result, sourceSessionId);
                    },
                    (CanvasTaskResult result) =>
                    {
                        OnMutePresentationFailed(result, sourceSessionId);
                    }
               );
            }
            catch (Exception ex)
            {
                Logger.Log.Error(_tag, "MutePresentation -- Error: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Unlike the other requests, this one uses
        /// CanvasService.Instance.CanvasUserReceiverStateId rather than _receiverStateId, and it
        /// always passes true for the full-screen flag.
        /// </summary>
        public void SetFullScreenPresentation(SessionUserViewModel vm)
        {
            try
            {
                var sourceSessionId = vm.SourceSource.SourceUserCanvasPosition.SessionPosition.SourceSessionId;
                var newTransactionId = CanvasService.Instance.GetNewTransactionId(sourceSessionId);

                Logger.Log.Info(_tag, "SetFullScreenPresentation -- Transaction Id: {0} | Source Session Id: {1}", newTransactionId, sourceSessionId);
                CanvasService.Instance.SetFullScreenPresentation(CanvasService.Instance.CanvasUserReceiverStateId, newTransactionId, sourceSessionId, true,
                    (CanvasTaskResult result) =>
                    {
                        OnSetFullScreenRequestCompleted(result, sourceSessionId);
                    },
                    (CanvasTaskResult result) =>
                    {
                        OnSetFullScreenRequestFailed(result, sourceSessionId);
                    }
               );
            }
            catch (Exception ex)
            {
                Logger.Log.Error(_tag, "{0} -- Error: {1}", nameof(SetFullScreenPresentation), ex.ToString());
            }
        }

        /// <summary>
        /// Mirror of MutePresentation; it calls UnMutePresentation on the canvas service and uses
        /// the unmute callbacks.
        /// </summary>
        public void UnmutePresentation(SessionUserViewModel vm)
        {
            try
            {
                var sourceSessionId = vm.SourceSource.SourceUserCanvasPosition.SessionPosition.SourceSessionId;
                var newTransactionId = CanvasService.Instance.GetNewTransactionId(sourceSessionId);

                Logger.Log.Info(_tag, "UnmutePresentation -- Transaction Id: {0} | Session Id: {1}", newTransactionId, sourceSessionId);

                CanvasService.Instance.UnMutePresentation(_receiverStateId, newTransactionId, sourceSessionId,
                    (CanvasTaskResult result) =>
                    {
                        OnUnmutePresentationCompleted(result, sourceSessionId);
                    },
                    (CanvasTaskResult result) =>
                    {
                        OnUnmutePresentationFailed(result, sourceSessionId);
                    }
               );
            }
            catch (Exception ex)
            {
                Logger.Log.Error(_tag, "UnmutePresentation -- Error: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Swap requires at least one session: the transaction id comes from the first entry in
        /// dictionary enumeration order, so with an empty map the click does nothing. This method
        /// has no try/catch.
        /// </summary>
        public void OnSwapClicked()
        {
            // A snapshot, so the first entry stays fixed even if the map changes during the call.
            var vmArray = _sessionUsersViewModels.ToArray();
            if (vmArray.Length == 0)
                return;

            // The first entry's session id is used only to get a transaction id and for the
            // callbacks' log lines; the swap request itself carries no session id.
            var sourceSessionId = _sessionUsersViewModels[vmArray[0].Key].SourceSource.SourceUserCanvasPosition.SessionPosition.SourceSessionId;
            var newTransactionId = CanvasService.Instance.GetNewTransactionId(sourceSessionId);

            CanvasService.Instance.SwapPresentation(_receiverStateId, newTransactionId,
            (CanvasTaskResult result) =>
            {
                OnSwapPresentationCompleted(result, sourceSessionId);
            },
            (CanvasTaskResult result) =>
            {
                OnSwapPresentationFailed(result, sourceSessionId);
            }
           );

            // Disabled as soon as the request is issued; a later layout event with a Swap
            // capability decides whether it comes back.
            IsSwapButtonEnabled = false;
        }

        /// <summary>
        /// Sends a stop for another user's row. This is the path OnStopToggleClicked takes when the
        /// toggle is deselected on a row that doesn't go through the presenter.
        /// </summary>
        public void StopPresentation(SessionUserViewModel vm)
        {
            try
            {
                var sourceSessionId = vm.SourceSource.SourceUserCanvasPosition.SessionPosition.SourceSessionId;
                var newTransactionId = CanvasService.Instance.GetNewTransactionId(sourceSessionId);

                Logger.Log.Info(_tag, "StopPresentation -- Transaction Id: {0} | Session Id: {1}", newTransactionId, sourceSessionId);

                CanvasService.Instance.StopPresentation(_receiverStateId, newTransactionId, sourceSessionId,
                    (CanvasTaskResult result) =>
                    {
                        OnStopPresentationCompleted(result, sourceSessionId);
                    },
                    (CanvasTaskResult result) =>
                    {
                        OnStopPresentationFailed(result, sourceSessionId);
                    }
               );
            }
            catch (Exception ex)
            {
                Logger.Log.Error(_tag, "StopPresentation -- Error: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Sends a disconnect for the given session. When the row is your own, the local lists are
        /// also cleared straight after the request is issued, without waiting for its result.
        /// </summary>
        public void DisconnectPresentation(SessionUserViewModel vm)
        {
            try
            {
                var sourceSessionId = vm.SourceSource.SourceUserCanvasPosition.SessionPosition.SourceSessionId;
                var newTransactionId = CanvasService.Instance.GetNewTransactionId(sourceSessionId);

                Logger.Log.Info(_tag, "DisconnectPresentation -- Session Id: " + sourceSessionId);

                CanvasService.Instance.DisconnectCanvasUser(_receiverStateId, newTransactionId, sourceSessionId,
                    (CanvasTaskResult result) =>
                    {
                        DisconnectPresentationCompleted(result, sourceSessionId);
                    },
                    (CanvasTaskResult result) =>
                    {
                        DisconnectPresentationFailed(result, sourceSessionId);
                    }
               );

                // self? we clear all
                if (vm.IsSelf)
                {
                    PrivateClear();
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error(_tag, "DisconnectPresentation -- Error: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Both collections are cleared only when the bindable list holds items. That list is
        /// filled only when SessionUsersList is read, so an empty snapshot leaves the dictionary as
        /// it is.
        /// </summary>
        private void PrivateClear()
        {
            if (_sessionUsersList != null && _sessionUsersList.Count > 0)
            {
                _sessionUsersList.Clear();
                _sessionUsersViewModels.Clear();
            }
        }

        /// <summary>
        /// Lets the base class trigger the same clearing as a self disconnect.
        /// </summary>
        protected internal override void Clear()
        {
            PrivateClear();
        }

        /// <summary>
        /// Each completion callback confirms that the session is still in the map and logs the
        /// result. A missing session gives an error log instead. These callbacks change no state.
        /// </summary>
        private void OnPausePresentationCompleted(CanvasTaskResult taskResult, string sessionId)
        {
            SessionUserViewModel vm;

            if (!_sessionUsersViewModels.TryGetValue(sessionId, out vm))
            {
                Logger.Log.Error(_tag, "OnPausePresentationCompleted -- Error: Incorrect Session Id returned ['" + sessionId + "'] ");
                return;
            }

            Logger.Log.Info(_tag, "OnPausePresentationCompleted -- Success. Session Id: ['" + sessionId + "'], ['" + taskResult.TransactionId + "'] ");
        }

        /// <summary>
        /// Failure callbacks publish a ToastEvent under the "toast.sessions" key, using the message
        /// ZalbeRaStatus.UserMessage builds from the task result. No toast is sent when the session
        /// has already left the map.
        /// </summary>
        private void OnPausePresentationFailed(CanvasTaskResult taskResult, string sessionId)
        {
            SessionUserViewModel vm;

            if (!_sessionUsersViewModels.TryGetValue(sessionId, out vm))
            {
                Logger.Log.Error(_tag, "OnPausePresentationFailed -- Error: Incorrect Session Id returned ['" + sessionId + "'] ");
                return;
            }

            Logger.Log.Info(_tag, $"OnPausePresentationFailed. Session Id: ['{sessionId}'], CanvasTaskResult: {taskResult}");

            // notify toast
            EventAggregator.Publish(new ToastEvent("toast.sessions", ZalbeRaStatus.UserMessage(taskResult)));
        }

        /// <summary>
        /// A null result is logged and the earlier receiver details are kept. Otherwise every field
        /// is reset first, so features the receiver no longer lists go back to false. For example,
        /// features [Mute, Rename] leave only IsMuteFeatureSupported and IsRenameFeatureSupported
        /// true.
        /// </summary>
        private void OnZalbeRaReceiverInfoCompleted(CanvasZalbeRaReceiverConfig result)
        {
            if (result == null)
            {
                Logger.Log.Error(_tag, "Error: OnZalbeRaReceiverInfoCompleted.  No result found");
                return;
            }

            // Resetting before filling means the flags below only ever switch from false to true.
            ResetReceiverInfo();

            Hostname = result.HostName;
            Uuid = result.Uuid;
            SystemName = result.SystemName;
            NotifyOfPropertyChange(nameof(Hostname));
            NotifyOfPropertyChange(nameof(SystemName));
            PasscodeRequired = result.PasscodeRequired;

            // Feature types without a branch here are ignored, and a type listed twice just sets
            // the same flag again.
            foreach (var feature in result.Features)
            {
                if (feature.FeatureType == FeatureType.Mute)
                {
                    IsMuteFeatureSupported = true;
                }
                else if (feature.FeatureType == FeatureType.Move)
                {
                    IsMoveFeatureSupported = true;
                }
                else if (feature.FeatureType == FeatureType.Connection)
                {
                    IsConnectionFeatureSupported = true;    
                }
                else if (feature.FeatureType == FeatureType.Moderation)
                {
                    IsModerationFeatureSupported = true;
                }
                else if (feature.FeatureType == FeatureType.Rename)
                {
                    IsRenameFeatureSupported = true;
                }
                else if (feature.FeatureType == FeatureType.Streaming)
                {
                    IsStreamingFeatureSupported = true;
                }
            }

        }

        /// <summary>
        /// Only logs; the receiver details from any earlier reply stay in place.
        /// </summary>
        private void OnZalbeRaReceiverInfoFailed(ErrorCode code, string message)
        {
            Logger.Log.Error(_tag, $"Error: OnZalbeRaReceiverInfoFailed.  Error Code: {code}, Error Message: {message}");
        }

        /// <summary>
        /// Logs a successful mute for a session that is still listed.
        /// </summary>
        private void OnMutePresentationCompleted(CanvasTaskResult taskResult, string sessionId)
        {
            SessionUserViewModel vm;

            if (!_sessionUsersViewModels.TryGetValue(sessionId, out vm))
            {
                Logger.Log.Error(_tag, "OnMutePresentationCompleted -- Error: Incorrect Session Id returned ['" + sessionId + "'] ");
                return;
            }

            Logger.Log.Info(_tag, $"OnMutePresentationCompleted -- Success. Session Id: ['{sessionId}'], CanvasTaskResult: {taskResult}");
        }


        /// <summary>
        /// Publishes the sessions toast when a mute fails for a session still in the map.
        /// </summary>
        private void OnMutePresentationFailed(CanvasTaskResult taskResult, string sessionId)
        {
            SessionUserViewModel vm;

            if (!_sessionUsersViewModels.TryGetValue(sessionId, out vm))
            {
                Logger.Log.Error(_tag, "OnMutePresentationFailed -- Error: Incorrect Session Id returned ['" + sessionId + "'] ");
                return;
            }

            Logger.Log.Info(_tag, $"OnPausePresentationFailed. Session Id: ['{sessionId}']. CanvasTaskResult: {taskResult}");

            // notify toast
            EventAggregator.Publish(new ToastEvent("toast.sessions", ZalbeRaStatus.UserMessage(taskResult)));
        }

        /// <summary>
        /// Logs a successful unmute; nothing in the view model changes.
        /// </summary>
        private void OnUnmutePresentationCompleted(CanvasTaskResult taskResult, string sessionId)
        {
            SessionUserViewModel vm;

            if (!_sessionUsersViewModels.TryGetValue(sessionId, out vm))
            {
                Logger.Log.Error(_tag, "OnUnmutePresentationCompleted -- Error: Incorrect Session Id returned ['" + sessionId + "'] ");
                return;
            }

            Logger.Log.Info(_tag, $"OnUnmutePresentationCompleted -- Success. Session Id: ['{sessionId}'], CanvasTaskResult: {taskResult}");
        }

        /// <summary>
        /// Toasts an unmute failure, but only while the session is still known.
        /// </summary>
        private void OnUnmutePresentationFailed(CanvasTaskResult taskResult, string sessionId)
        {
            SessionUserViewModel vm;

            if (!_sessionUsersViewModels.TryGetValue(sessionId, out vm))
            {
                Logger.Log.Error(_tag, "OnUnmutePresentationFailed -- Error: Incorrect Session Id returned ['" + sessionId + "'] ");
                return;
            }

            Logger.Log.Info(_tag, $"OnUnmutePresentationFailed. Session Id: ['{sessionId}'], CanvasTaskResult: {taskResult}");

            // notify toast
            EventAggregator.Publish(new ToastEvent("toast.sessions", ZalbeRaStatus.UserMessage(taskResult)));
        }

        /// <summary>
        /// Toasts a play failure for a known session.
        /// </summary>
        private void OnPlayPresentationFailed(CanvasTaskResult taskResult, string sessionId)
        {
            SessionUserViewModel vm;

            if (!_sessionUsersViewModels.TryGetValue(sessionId, out vm))
            {
                Logger.Log.Error(_tag, "OnUnmutePresentationFailed -- Error: Incorrect Session Id returned ['" + sessionId + "'] ");
                return;
            }

            Logger.Log.Info(_tag, $"OnPlayPresentationFailed. Session Id: ['{sessionId}'], CanvasTaskResult: {taskResult}");

            // notify toast
            EventAggregator.Publish(new ToastEvent("toast.sessions", ZalbeRaStatus.UserMessage(taskResult)));
        }

        /// <summary>
        /// Logs a successful play for a known session.
        /// </summary>
        private void OnPlayPresentationCompleted(CanvasTaskResult taskResult, string sessionId)
        {
            SessionUserViewModel vm;

            if (!_sessionUsersViewModels.TryGetValue(sessionId, out vm))
            {
                Logger.Log.Error(_tag, "OnUnmutePresentationCompleted -- Error: Incorrect Session Id returned ['" + sessionId + "'] ");
                return;
            }

            Logger.Log.Info(_tag, $"OnPlayPresentationCompleted -- Success. Session Id: ['{sessionId}'], CanvasTaskResult: {taskResult}");
        }

        /// <summary>
        /// Toasts a stop failure for a known session.
        /// </summary>
        private void OnStopPresentationFailed(CanvasTaskResult taskResult, string sessionId)
        {
            SessionUserViewModel vm;

            if (!_sessionUsersViewModels.TryGetValue(sessionId, out vm))
            {
                Logger.Log.Error(_tag, "OnUnmutePresentationFailed -- Error: Incorrect Session Id returned ['" + sessionId + "'] ");
                return;
            }

            Logger.Log.Info(_tag, $"OnStopPresentationFailed. Session Id: ['{sessionId}'], Message: {taskResult}");

            // notify toast
            EventAggregator.Publish(new ToastEvent("toast.sessions", ZalbeRaStatus.UserMessage(taskResult)));
        }

        /// <summary>
        /// Logs a successful stop for a known session.
        /// </summary>
        private void OnStopPresentationCompleted(CanvasTaskResult taskResult, string sessionId)
        {
            SessionUserViewModel vm;

            if (!_sessionUsersViewModels.TryGetValue(sessionId, out vm))
            {
                Logger.Log.Error(_tag, "OnUnmutePresentationCompleted -- Error: Incorrect Session Id returned ['" + sessionId + "'] ");
                return;
            }

            Logger.Log.Info(_tag, $"OnStopPresentationCompleted -- Success. Session Id: ['{sessionId}'], CanvasTaskResult: {taskResult}");
        }

        /// <summary>
        /// Swap callbacks do no session lookup, so a failure always clears SwapCallSuccess and
        /// always publishes the toast.
        /// </summary>
        private void OnSwapPresentationFailed(CanvasTaskResult taskResult, string sessionId)
        {
            // notify toast
            SwapCallSuccess = false;

            Logger.Log.Info(_tag, $"OnSwapPresentationFailed. Session Id: ['{sessionId}'], CanvasTaskResult: {taskResult}");
            EventAggregator.Publish(new ToastEvent("toast.sessions", ZalbeRaStatus.UserMessage(taskResult)));
        }

        /// <summary>
        /// Sets SwapCallSuccess back to true so anything bound to it sees the success.
        /// </summary>
        private void OnSwapPresentationCompleted(CanvasTaskResult taskResult, string sessionId)
        {
            SwapCallSuccess = true;

            Logger.Log.Info(_tag, $"OnSwapPresentationCompleted -- Success. Session Id: ['{sessionId}'], CanvasTaskResult: {taskResult}");
        }

        /// <summary>
        /// Toasts a disconnect failure while the session is still listed.
        /// </summary>
        private void DisconnectPresentationFailed(CanvasTaskResult taskResult, string sessionId)
        {
            SessionUserViewModel vm;

            if (!_sessionUsersViewModels.TryGetValue(sessionId, out vm))
            {
                Logger.Log.Error(_tag, "OnUnmutePresentationFailed -- Error: Incorrect Session Id returned ['" + sessionId + "'] ");
                return;
            }

            Logger.Log.Info(_tag, $"DisconnectPresentationFailed. Session Id: ['{sessionId}'], CanvasTaskResult: {taskResult}");

            // notify toast
            EventAggregator.Publish(new ToastEvent("toast.sessions", ZalbeRaStatus.UserMessage(taskResult)));
        }

        /// <summary>
        /// The CanvasStatusEvent with SessionUserCount 0 is published before the lookup, so it goes
        /// out even when the session has already been removed.
        /// </summary>
        private void DisconnectPresentationCompleted(CanvasTaskResult taskResult, string sessionId)
        {
            // notify the interested parties
            EventAggregator.Publish(new CanvasStatusEvent() { SessionUserCount = 0 });

            SessionUserViewModel vm;

            if (!_sessionUsersViewModels.TryGetValue(sessionId, out vm))
            {
                Logger.Log.Error(_tag, "DisconnectPresentationCompleted -- Error: Incorrect Session Id returned ['" + sessionId + "'] ");
                return;
            }

            Logger.Log.Info(_tag, $"{nameof(DisconnectPresentationCompleted)} -- Success. Session Id: ['{sessionId}'], ['{taskResult}'] ");
        }

        private void OnSetFullScreenRequestFailed(CanvasTaskResult taskResult, string sessionId)
        {
            SessionUserViewModel vm;

            if (!_sessionUsersViewModels.TryGetValue(sessionId, out vm))
            {
                Logger.Log.Error(_tag, "OnSetFullScreenRequestFailed -- Error: Incorrect Session Id returned ['" + sessionId + "'] ");
                return;
            }

            Logger.Log.Info(_tag, $"OnSetFullScreenRequestFailed. Session Id: ['{sessionId}'], CanvasTaskResult: {taskResult}");

            // notify toast
            EventAggregator.Publish(new ToastEvent("toast.sessions", ZalbeRaStatus.UserMessage(taskResult)));
        }

        private void OnSetFullScreenRequestCompleted(CanvasTaskResult taskResult, string sessionId)
        {
            SessionUserViewModel vm;

            if (!_sessionUsersViewModels.TryGetValue(sessionId, out vm))
            {
                Logger.Log.Error(_tag, "OnSetFullScreenRequestCompleted -- Error: Incorrect Session Id returned ['" + sessionId + "'] ");
                return;
            }

            Logger.Log.Info(_tag, $"OnSetFullScreenRequestCompleted -- Success. Session Id: ['{sessionId}'], ['CanvasTaskResult: {taskResult}");
        }

        /// <summary>
        /// Subscribed in Configure but does nothing; the layout event carries the state this view
        /// model uses.
        /// </summary>
        private void _canvasService_CanvasStatus(CanvasStatusEventArgs args)
        {
            // can be handled in the LayoutStatesChanged event
        }

        /// <summary>
        /// Brings the session map in line with the receiver's reported layout. It stores the
        /// receiver state id and reads the Swap capability. It then marks every existing key for
        /// removal, updates or creates a row for each reported user, drops the keys still marked,
        /// and applies the peripheral state again.
        /// </summary>
        private void _canvasService_LayoutStatesChanged(StatesChangedEventArgs args)
        {
            _receiverStateId = args.ReceiverStateId;

            Logger.Log.Info(_tag, $"_canvasService_LayoutStatesChanged -- Started.  new sessions ['{args.SourceUserStates.Count}'] ");

            // SingleOrDefault returns null when there is no Swap entry and throws
            // InvalidOperationException when there are several.
            var swapCapability = args.CanvasCapabilities.SingleOrDefault((arg) => { return arg.Capability == CanvasCapabilityType.Swap; });
            // With no Swap capability, both swap button properties keep their previous values.
            if (swapCapability == null)
            {
                Logger.Log.Info(_tag, $"_canvasService_LayoutStatesChanged -- Unable to find swap capability");
            }
            else
            {
                // Both lists are searched for the local user's UUID; a null result means that user
                // is not listed.
                var disabled = swapCapability.DisabledForUsers.SingleOrDefault((arg) => { return arg.Uuid == CanvasService.Instance.CanvasSourceUserId; });
                var notSupported = swapCapability.NotSupportedForUsers.SingleOrDefault((arg) => { return arg.Uuid == CanvasService.Instance.CanvasSourceUserId; });

                IsSwapButtonEnabled = disabled == null;
                IsSwapButtonVisible = notSupported == null ? Visibility.Visible : Visibility.Hidden;
            }

            // Every current key starts out as a removal candidate, and keys seen in this event are
            // taken off the list. For example, existing {s1, s2} and an event with s2 and s3
            // update s2, add s3 and remove s1.
            List<string> vmToRemove = new List<string>();
            foreach (var sessionKv in _sessionUsersViewModels)
            {
                vmToRemove.Add(sessionKv.Key);
                Logger.Log.Info(_tag, $"_canvasService_LayoutStatesChanged -- Existing session ['" + sessionKv.Key + "'] ");
            }

            // check for changes
            foreach (SourceUserState tempUserState in args.SourceUserStates)
            {
                // A user state is your own when its UUID equals the canvas service's source user
                // id.
                bool isSelf = (CanvasService.Instance.CanvasSourceUserId == tempUserState.UUID);

                Logger.Log.Info(_tag, "LayoutChanged.AddingModifySource csID = {0} UUID= {1}", CanvasService.Instance.CanvasSourceUserId, tempUserState.UUID);
                Logger.Log.Info(_tag, "LayoutChanged.AddingModifySource isSelf= {0} source= {1}", isSelf.ToString(), tempUserState.ToString());

                // check for validity and if we need to replace the concrete instance
                var sourceId = tempUserState.SourceUserCanvasPosition.SessionPosition.SourceSessionId;

                bool exist = false;
                if (_sessionUsersViewModels.ContainsKey(sourceId))
                {
                    // A session that is now self but is held by a plain SessionUserViewModel is
                    // removed, so it can be created again below as SessionUserViewModelYou. If the
                    // removal fails, the old view model is updated instead.
                    if (isSelf && _sessionUsersViewModels[sourceId] != null && !(_sessionUsersViewModels[sourceId] is SessionUserViewModelYou))
                    {
                        Logger.Log.Info(_tag, $"LayoutChanged.regenerating self session ['" + sourceId + "']");
                        SessionUserViewModel temp;
                        if (!_sessionUsersViewModels.TryRemove(sourceId, out temp))
                        {
                            Logger.Log.Error(_tag, $"LayoutChanged.Updating problem removing  erroneous self session ['" + sourceId + "']");
                            exist = true; // just update for now
                        }
                        else
                            vmToRemove.Remove(sourceId);
                    }
                    else
                    {
                        // Existing sessions keep their view model instance and only receive the
                        // new state.
                        Logger.Log.Info(_tag, "LayoutChanged.Updating session ['" + sourceId + "']");
                        vmToRemove.Remove(sourceId);
                        if (_sessionUsersViewModels[sourceId] is SessionUserViewModelYou)
                        {
                            ((_sessionUsersViewModels[sourceId]) as SessionUserViewModelYou).WCExclusion = this.WCExclusion;
                        }
                        // UpdateStates applies the new layout state, then ReportStatus passes on
                        // the request status from the same state.
                        _sessionUsersViewModels[sourceId].UpdateStates(tempUserState);
                        _sessionUsersViewModels[sourceId].ReportStatus(tempUserState.SourceRequestStatus);
                        exist = true;
                    }
                }

                // Reached for new sessions and for self sessions whose old view model was just
                // removed; only these go through validation.
                if (!exist)
                {
                    // validate source
                    if (!SessionUserViewModel.IsValidSession(tempUserState))
                    {
                        // An invalid new session is skipped. It was never in the removal list, so
                        // nothing else changes for it.
                        Logger.Log.Error(_tag, "_canvasService_LayoutStatesChanged -- Error: Validating Session Id failed ['" + tempUserState.SourceUserSessionId + "'] ");
                        continue;
                    }

                    // The view model type follows isSelf; a self row gets the stored WCExclusion
                    // before its first update.
                    SessionUserViewModel vm = isSelf ? new SessionUserViewModelYou(Dispatcher, tempUserState) : new SessionUserViewModel(Dispatcher, tempUserState);
                    if (vm is SessionUserViewModelYou)
                    {
                        (vm as SessionUserViewModelYou).WCExclusion = this.WCExclusion;
                    }
                    // Same update and status calls as for existing rows, so new and existing rows
                    // end up in the same state.
                    vm.UpdateStates(tempUserState);
                    vm.ReportStatus(tempUserState.SourceRequestStatus);

                    // add session
                    if (!_sessionUsersViewModels.TryAdd(tempUserState.SourceUserCanvasPosition.SessionPosition.SourceSessionId, vm))
                    {
                        // TryAdd fails when the key is already present, for example when two
                        // reported states share a session id; the later one is then dropped.
                        Logger.Log.Error(_tag, "_canvasService_LayoutStatesChanged -- Error: Adding Session Id failed ['" + tempUserState.SourceUserSessionId + "'] ");
                        continue;
                    }
                    else
                        Logger.Log.Info(_tag, "LayoutChanged.Added session ['" + tempUserState.SourceUserSessionId + "'] ");
                }
            }

            // Any keys still listed were not in this event, so their sessions are removed.
            SessionUserViewModel sessionUserViewModel = null;
            foreach (var sKey in vmToRemove)
            {
                // source key = session id
                if (!_sessionUsersViewModels.TryRemove(sKey, out sessionUserViewModel))
                {
                    // A failed removal means the key had already gone, for example through a
                    // clear.
                    Logger.Log.Error(_tag, "_canvasService_LayoutStatesChanged -- Error: Unable to remove session ['" + sKey + "'] ");
                }
                else
                    Logger.Log.Info(_tag, "_canvasService_LayoutStatesChanged -- removing session ['" + sKey + "'] ");

            }

            // Device visibility is applied again to the new set of rows, and the bound list is
            // rebuilt.
            SynchPeripheralInfo();
        }

        /// <summary>
        /// Empties the strings and sets every flag to false without raising change notifications.
        /// OnZalbeRaReceiverInfoCompleted then fills them in.
        /// </summary>
        private void ResetReceiverInfo()
        {
            Hostname = string.Empty;
            Uuid = string.Empty;
            SystemName = string.Empty;
            PasscodeRequired = false;
            IsConnectionFeatureSupported = false;
            IsStreamingFeatureSupported = false;
            IsRenameFeatureSupported = false;
            IsModerationFeatureSupported = false;
            IsMoveFeatureSupported = false;
            IsMoveFeatureSupported = false;
            IsMuteFeatureSupported = false;
        }
        #endregion
        #endregion

        #region Inner Classes
        /// <summary>
        /// Sort the users so that the host (you in this case) is first
        /// </summary>
        private class SessionsListSort : IComparer<SessionUserViewModel>, IComparer
        {
            /// <summary>
            /// Returns -1 when x is self and 1 otherwise, whatever y is, so self rows sort first.
            /// Example: x self and y another user gives -1; x another user and y self gives 1. A
            /// null on either side counts as equal.
            /// </summary>
            public int Compare(SessionUserViewModel x, SessionUserViewModel y)
            {
                if (x == null || y == null)
                    return 0;
                return x.IsSelf ? -1 : 1;
            }

            /// <summary>
            /// ListCollectionView.CustomSort takes the non-generic IComparer, so the view calls
            /// this overload. An item that isn't a SessionUserViewModel makes the cast throw
            /// InvalidCastException.
            /// </summary>
            public int Compare(object x, object y)
            {
                if (x == null || y == null)
                    return 0;
                return ((SessionUserViewModel)x).IsSelf ? -1 : 1;
            }
        }
        #endregion
    }
}
