/*
 * Backs the presenting toolbar. It builds the button models for dock or present, play or pause,
 * mute, disconnect and volume, and it drives the wireless conferencing join button through a state
 * machine for the peripheral host. Dock, play or pause and disconnect clicks publish SenderEvent
 * messages through the event aggregator. Sender callbacks and audio changes run on a background
 * work queue. A lock-guarded flags field joins two independent signals, a button reset and the
 * sender's playing notification, so the buttons switch to playing only after both have arrived, in
 * either order. Conferencing requests move WCFSMState forward, and WCManager_Event_Peripherals
 * advances it on each host reply, with WCButtonSet showing the result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using zalbera.app;
using zalbera.app.Settings;
using zalbera.Events;
using zalbera.services.properties;
using zalbera.utilities;
using zalbera.utilities.controls.buttons;
using AMPerformanceAnalyzerLib;
using Caliburn.Micro;
using Crestron.Zalbera.Canvas;
using Crestron.Zalbera.Canvas.messaging.data;
using Crestron.Zalbera.Common.Impl.Canvas;
using Crestron.Zalbera.Common.Impl.Canvas.messaging.data;
using Crestron.Zalbera.Common.Impl.Logger;
using Crestron.Zalbera.Common.Impl.Peripheral;
using Crestron.Zalbera.Common.Interfaces.Canvas;
using Crestron.Zalbera.Common.Interfaces.Peripheral;
using Crestron.Zalbera.Presentation.Core.Enums;
using Crestron.Zalbera.Service;
using CSharp.Toolkit.Tasks;
using Wpf.Toolkit.Extensions;
using Log = Crestron.Zalbera.Common.Impl.Logger.Log;

namespace zalbera.ViewModels
{
    /// <summary>
    /// Exported so other code can resolve this view model through IoC.Get. OnKeyUp reads the
    /// conferencing state through IoC.Get&lt;PresentingViewModel&gt;() rather than through this.
    /// </summary>
    [Export]
    public class PresentingViewModel : ConductedViewModelBase
    {
        /// <summary>
        /// Queue hands work to this queue: the sender's Playing and remote-mute callbacks, audio
        /// projection changes and volume updates. None of them run on the thread that raised or
        /// requested them.
        /// </summary>
        private readonly BackgroundTaskQueue _work = new BackgroundTaskQueue("presenting.work");
        private static readonly string Tag = "zalbera.ViewModels.PresentingViewModel";
        /// <summary>
        /// A separate log tag, so the handshake between ResetButtonControlStates, OnSenderPlaying
        /// and SetPlayingState can be filtered on its own.
        /// </summary>
        private static readonly string TagPlayState = "Presenter.Play";
        /// <summary>
        /// Checked by SetEnableState and SetSelectState. The constructor's call to
        /// ResetButtonControlStates(true) sets it to true, so the first setup of the buttons can
        /// apply.
        /// </summary>
        private bool _canChangeStates = true;
        /// <summary>
        /// Set as the last step of OnInitialize. Both mute handlers log and return until then.
        /// </summary>
        private bool _isInitialized;
        private bool _isStopped = true;
        /// <summary>
        /// Guards _playState. ResetButtonControlStates, OnSenderPlaying and SetPlayingState take
        /// it, and so do the two click handlers that clear the Playing bit.
        /// </summary>
        private readonly object _playingStateLock = new object();
        /// <summary>
        /// Bits only accumulate until an init or disconnect reset assigns Init again. For example,
        /// Init is 1; a non-final reset makes it 1|2 = 3; the sender's Playing callback makes it
        /// 3|4 = 7; and SetPlayingState finishes at 7|8 = 15.
        /// </summary>
        private PlayState _playState = PlayState.Init;
        // ReSharper disable once NotAccessedField.Local

        private bool _isPlaying, _isPaused;
        /// <summary>
        /// Starts as Visibility.Visible, the enum's zero value. It stays that way until Clear hides
        /// it or a layout update sets it.
        /// </summary>
        private Visibility _showCanvasSupport;
        private SelectButtonViewModel _stopToggle;
        private SelectButtonViewModel _playPauseToggle;
        private SelectButtonViewModel _clearToggle;
        private SelectButtonViewModel _muteToggle;
        private SelectButtonViewModel _disconnectToggle;
        /// <summary>
        /// Assigned in OnInitialize. VideoSourcesView, SelectedVideoSource and every conferencing
        /// method dereference it, so they all need OnInitialize to have run first.
        /// </summary>
        private ShellViewModel _shellViewModel;
        /// <summary>
        /// Taken from the local user's canvas position whenever a layout update lists that user. It
        /// keeps its last value when the user is missing from an update.
        /// </summary>
        private string _sourceSessionId;
        /// <summary>
        /// Null until OnViewLoaded stores the view's dispatcher. Until then the Dispatcher property
        /// returns the application dispatcher.
        /// </summary>
        private Dispatcher _dispatcher;
        // ReSharper disable once NotAccessedField.Local
        private DispatcherTimer _volumeControlVisibilityTimer;
        private SelectButtonViewModel _upVolumeButton, _downVolumeButton;
        /// <summary>
        /// Starting value of VolumeControlMaxLevel. SetVolume and SetSenderVolume clamp against
        /// that property, not against this constant.
        /// </summary>
        private const double MaxVolumeControlLevel = 100d;
        // ReSharper disable NotAccessedField.Local
        private double _volumeControlMaxLevel = MaxVolumeControlLevel;
        /// <summary>
        /// The amount each up or down press moves the level. From 0, twenty presses of 5 reach the
        /// maximum of 100.
        /// </summary>
        private double _volumeControlStep = 5d;
        /// <summary>
        /// Starts at full volume. OnViewLoaded pushes this level to a volume-capable sender as soon
        /// as the pacer exists.
        /// </summary>
        private double _volumeControlLevel = 100d;
        // ReSharper restore NotAccessedField.Local
        private bool _isVolumeControlSupported, _showVolumeControl;
        private bool _showPresentersToolSupport = true;
        private bool _sessionControlEnabled = true;
        private bool _isVolumeControlShowing;
        private double _volumePopupHorizontalOffset;
        /// <summary>
        /// CheckForReturnActions consumes this flag. When it is true, that method clears it, flips
        /// WCButtonChecked and runs OnJoinPressed.
        /// </summary>
        public bool StartStopWCFromInfo = false;

        /// <summary>
        /// Backing field for WCInfoState. WCButtonSet writes it, and ResetButtonControlStates sets
        /// it to Dock.
        /// </summary>
        private InfoStateEnum _WCInfoState;
        /// <summary>
        /// Read from application resources when the view model is constructed, so
        /// Application.Current must exist by then. WPF's FindResource throws if the key is not
        /// found.
        /// </summary>
        private SolidColorBrush _iconBrush = (SolidColorBrush)Application.Current.FindResource("AM22_TextForegroundBrush");
        /// <summary>
        /// Set to true by OnWCInfoButtonClick. Both CheckForReturnActions and
        /// ResetButtonControlStates set it back to false.
        /// </summary>
        public bool IsNormalWCOpen = false;
        /// <summary>
        /// Starts as Idle. Every write goes through the WCFSMState setter, so each change publishes
        /// a SessionEvent. OnKeyUp reads the field directly.
        /// </summary>
        private PresentationWCState _wcfsmState = PresentationWCState.Idle;
        private bool _WCButtonChecked = false;
        private bool _WCButtonEnabled = true;
        private Visibility _showWirelessConferencing;
        /// <summary>
        /// True while the join button is checked. While it is true, SetEnableState forces Stop and
        /// PlayPause to disabled. SetWCExclusion also copies it into SessionsViewModel.
        /// </summary>
        private bool _wcExclusions = false;
        /// <summary>
        /// Enable states of PlayPause and Stop as they were when the exclusion turned on.
        /// WCButtonExclusionCheck restores them when the exclusion turns off, and a reset clears
        /// them to false.
        /// </summary>
        private bool _wcExclusions_SavedPlay = false;
        private bool _wcExclusions_SavedStop = false;
        private bool _wcExclusions_WC_BlockWC = false;
        private string _toolTip_Info = string.Empty;
        private string _toolTip_WCButton = string.Empty;
        /// <summary>
        /// Created with a reference to this view model. Almost every change to the join button or
        /// the info state in this class goes through its UpdateWCButtonAndInfo methods.
        /// </summary>
        private WCJoinBtnInfo _wcJoinBtnInfo;
        /// <summary>
        /// ConferencingAppSetupStarting clears this, and the complete or timed-out callback sets
        /// it. A successful Start2 reply hides the spinner only when it is true.
        /// </summary>
        private bool _conferencingAppSetupComplete = false;

        /// <summary>
        /// A plain property with no change notification. WCButtonSet chooses the tooltip and icon
        /// brush from it, and OnWCInfoButtonClick chooses the view to open from it.
        /// </summary>
        public InfoStateEnum WCInfoState
        {
            get { return _WCInfoState; }
            set { _WCInfoState = value; }
        }

        /// <summary>
        /// Names the toggle that SetEnableState and SetSelectState change. ClearToggle has no
        /// entry, so those two methods cannot reach it.
        /// </summary>
        public enum ButtonVMTypes
        {
            StopToggle,
            PlayPauseToggle,
            MuteToggle,
            DisconnectToggle
        }

        /// <summary>
        /// ToSessionState folds these states into four session states for SessionEvent.
        /// InWCStartingState counts Registering, AcquiringDevices and StartingDevices as starting.
        /// </summary>
        public enum PresentationWCState
        {
            Idle,
            Registering,
            UnRegistering,
            UnRegistered,
            Registered,
            AcquiringDevices,
            StartingDevices,
            InConference,
            StoppingDevices,
            ReleasingDevices,
            Disconnecting,
        }

        /// <summary>
        /// WCButtonSet turns each value into a tooltip and an icon brush. OnWCInfoButtonClick opens
        /// the info view for NormalOperations and the error view for the other named problems.
        /// Invalid has no view and is logged as unrecognized.
        /// </summary>
        public enum InfoStateEnum
        {
            NormalOperations,
            NoWCInstall,
            ContactSystemAdmin,
            InConferenceNotOwner,
            NoPeripherals,
            Dock,
            NoHDMISyncOut,
            MinVerNotMet,
            Invalid,
            NeedsReconnect,
        }

        /// <summary>
        /// Bits combine with |=, so the order in which the reset and the sender's playing callback
        /// arrive does not matter. Only assigning Init clears them all, and the dock and play or
        /// pause clicks clear the Playing bit alone.
        /// </summary>
        [Flags]
        private enum PlayState
        {
            Init = 1,
            Reset = 1 << 1,
            Sender = 1 << 2,
            Playing = 1 << 3
        }

        // ReSharper restore NotAccessedField.Local
        // ReSharper restore CollectionNeverQueried.Local
        public PresentingViewModel()
        {
            // Must be created before InitializeButtons, because that method ends with
            // ResetButtonControlStates, which updates the join button through this object.
            _wcJoinBtnInfo = new WCJoinBtnInfo(this);
            InitializeButtons();
        }

        /// <summary>
        /// Dispatcher for the progress callbacks and for WCButtonSet's focus call. It is the view's
        /// dispatcher once loaded and the application dispatcher before that.
        /// </summary>
        private Dispatcher Dispatcher
        {
            get { return _dispatcher ?? Application.Current.Dispatcher; }
            set { _dispatcher = value; }
        }
        private ZalbeRaService _sender;

        /// <summary>
        /// The setter subscribes to the new service right away, so the value must not be null. The
        /// handlers queue onto _work rather than running on the service's thread.
        /// </summary>
        public ZalbeRaService Sender
        {
            get { return _sender; }
            set
            {
                _sender = value;

                // Each assignment adds these handlers again, so setting Sender twice to the same
                // service runs each callback twice. Handlers on a previous sender are not removed.
                _sender.Playing += sender => Queue(new Action<ZalbeRaService>(OnSenderPlaying), sender);
                _sender.IsRemoteAudioMuteSupportedChanged += (sender, enabled) => Queue(new Action<ZalbeRaService, bool>(OnIsRemoteAudioMuteSupportedChanged), sender, enabled);
            }
        }

        /// <summary>
        /// Callbacks are moved off the raising thread onto the serial background queue. IsClosing
        /// is always false here, so work is always queued.
        /// </summary>
        private void Queue(Delegate onExecute, params object[] parameters)
        {
            if (!IsClosing)
            {
                _work.Queue(onExecute, parameters);
            }
        }

        /// <summary>
        /// Walks from the attached view up to its root Window. It is null when there is no view or
        /// the view is not a Visual, and then the volume key hook is not installed.
        /// </summary>
        private Window AppWindow => (GetView() as Visual)?.GetVisualRoot<Window>();


        /// <summary>
        /// Static, so every instance sees the same value. The play and dock shortcuts and the play
        /// or pause key handler send nothing while it is false.
        /// </summary>
        public static bool IsConnected { get; set; }

        public bool IsLoggedIn { get; set; }

        public bool IsSessionControlAllowed { get; private set; }

        public bool IsStopped
        {
            get { return _isStopped; }
            set { UpdateProperty(ref _isStopped, value); }
        }

        public string ScreenSharingTitle { get; private set; }

        /// <summary>
        /// Resolved in OnInitialize and again in ConferencingAppSetupComplete. The conferencing
        /// methods use it without a null check, so they need OnInitialize to have run.
        /// </summary>
        public SpinnerViewModel Spinner { get; set; }

        /// <summary>
        /// Forwards to the shell. It reads _shellViewModel, so a binding that reads it before
        /// OnInitialize dereferences null.
        /// </summary>
        public ListCollectionView VideoSourcesView => _shellViewModel.VideoSourcesView;

        public VideoSourceViewModel SelectedVideoSource
        {
            get { return _shellViewModel.SelectedVideoSource; }
            // A null selection from the view is ignored, so clearing the list selection here does
            // not clear the shell's chosen source.
            set { if (value != null) _shellViewModel.SelectedVideoSource = value; }
        }

        /// <summary>
        /// _isInitialized is set last, so the mute handlers start working only after Spinner, the
        /// title, the layout subscription and _shellViewModel are all in place.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();
            Spinner = IoC.Get<SpinnerViewModel>();
            ScreenSharingTitle = Properties.Resources.AM22_ScreenShareTitle;
            // Layout updates drive ShowCanvasSupport, SessionControlEnabled, _sourceSessionId and
            // the session user count published in ReportStatus.
            CanvasService.Instance.LayoutStatesChanged += CanvasService_LayoutStatesChanged;
            _shellViewModel = IoC.Get<ShellViewModel>();
            _isInitialized = true;
        }

        public void InitializeButtons()
        {
            // ReSharper disable ConvertClosureToMethodGroup 
            StopToggle = new SelectButtonViewModel
            {
                UnselectedText = Properties.Resources.AM22_Presenting_Dock,
                UnselectedIcon = AppResources.GetAppResource("AM22_PresentingDockGeometry", Geometry.Empty),
                SelectedText = Properties.Resources.AM22_Presenting_Present,
                SelectedIcon = AppResources.GetAppResource("AM22_PresentingPlayGeometry", Geometry.Empty)
            };

            // Selected means playing, so the caption offers Pause. Both states draw the same
            // triangle and bar pair. Only the opacities differ: the first path is dimmed to 0.2
            // when selected, and the second when unselected.
            PlayPauseToggle = new SelectButtonViewModel
            {
                UnselectedText = Properties.Resources.AM22_Presenting_Resume,
                UnselectedIcon = AppResources.GetAppResource("AM22_PresentingPauseTriangleGeometry", Geometry.Empty),
                UnselectedIcon1 = AppResources.GetAppResource("AM22_PresentingPauseBarGeometry", Geometry.Empty),
                SelectedText = Properties.Resources.AM22_Presenting_Pause,
                SelectedIcon = AppResources.GetAppResource("AM22_PresentingPauseTriangleGeometry", Geometry.Empty),
                SelectedIcon1 = AppResources.GetAppResource("AM22_PresentingPauseBarGeometry", Geometry.Empty),
                ButtonPathType = SelectButtonViewModel.ButtonPaths.DoublePath,
                IconMaxWidthSelected = 24,
                IconMaxWidthUnselected = 24,
                OpacityUnselected1 = 0.2,
                OpacitySelected = 0.2
            };

            ClearToggle = new SelectButtonViewModel
            {
                UnselectedText = Properties.Resources.clear,
                UnselectedIcon = AppResources.GetAppResource("IconSync", Geometry.Empty),
                SelectedText = Properties.Resources.clear,
                SelectedIcon = AppResources.GetAppResource("IconSync", Geometry.Empty),
            };
            // Selected means muted, so the caption offers Unmute. While volume control is
            // supported, the level text replaces the unselected caption.
            MuteToggle = new SelectButtonViewModel
            {
                IsEnabled = true,
                UnselectedText = Properties.Resources.AM22_Presenting_Mute,
                UnselectedIcon = AppResources.GetAppResource("AM22_PresentingMuteGeometry", Geometry.Empty),
                SelectedText = Properties.Resources.AM22_Presenting_UnMute,
                SelectedIcon = AppResources.GetAppResource("AM22_PresentingUnmuteGeometry", Geometry.Empty)
            };

            DisconnectToggle = new SelectButtonViewModel
            {
                IsEnabled = true,
                UnselectedText = Properties.Resources.AM22_Presenting_Disconnect,
                UnselectedIcon = AppResources.GetAppResource("AM22_PresentingDisconnectGeometry", Geometry.Empty),
                SelectedText = Properties.Resources.AM22_Presenting_Disconnect,
                SelectedIcon = AppResources.GetAppResource("AM22_PresentingDisconnectGeometry", Geometry.Empty)
            };

            // Icon-only buttons without highlight. Their clicks reach OnVolumeUpClicked and
            // OnVolumeDownClicked, which move the level by VolumeControlStep.
            UpVolumeButton = new SelectButtonViewModel
            {
                IsEnabled=true,
                ShowIcon = true,
                ShowText = false,
                ShowHighlight = false,
                UnselectedIcon = AppResources.GetAppResource("IconArrowUp", Geometry.Empty),
                SelectedIcon = AppResources.GetAppResource("IconArrowUp", Geometry.Empty)
            };

            DownVolumeButton = new SelectButtonViewModel
            {
                IsEnabled =true,
                ShowIcon = true,
                ShowText = false,
                ShowHighlight = false,
                UnselectedIcon = AppResources.GetAppResource("IconArrowDown", Geometry.Empty),
                SelectedIcon = AppResources.GetAppResource("IconArrowDown", Geometry.Empty)
            };

            // ReSharper restore ConvertClosureToMethodGroup
            ResetButtonControlStates(true);
        }

        /// <summary>
        /// Logs and stores the flag, then mirrors it into SessionsViewModel when IoC returns one.
        /// WCButtonExclusionCheck calls it with true or false, and a reset calls it with false.
        /// </summary>
        private void SetWCExclusion(bool value)
        {
            Log.Info(Tag, $"{nameof(SetWCExclusion)}: value= {value}");
            _wcExclusions = value;
            SessionsViewModel svm = IoC.Get<SessionsViewModel>();
            if (svm != null)
                svm.WCExclusion = value;
        }

        /// <summary>
        /// Puts the toolbar into its docked layout and clears every conferencing exclusion. With
        /// true (init or disconnect), Stop is selected, audio is unmuted and the flags return to
        /// Init. With false, Stop is left unselected, later state changes are blocked until
        /// SetPlayingState, and Reset is recorded for the handshake with OnSenderPlaying.
        /// </summary>
        public void ResetButtonControlStates(bool isInitOrDisconnect)
        {
            // Shares _playingStateLock with OnSenderPlaying so the Reset and Sender flags are
            // combined atomically no matter which thread arrives first.
            lock (_playingStateLock)
            {
                Log.Info(TagPlayState, $"{nameof(ResetButtonControlStates)}: allowStateChange= {isInitOrDisconnect}");
                // Once Playing is set, a late reset would undo the playing buttons, so it is
                // ignored.
                if (_playState.HasFlag(PlayState.Playing))
                {
                    Log.Info(TagPlayState, "ResetButtonControlStates: already playing. returning.");
                    return;
                }

                // Dock is the info state while not presenting. The join-button helper gets the
                // same state a few lines below.
                WCInfoState = InfoStateEnum.Dock;
                IsNormalWCOpen = false;

                SetWCExclusion(false);
                _wcExclusions_SavedPlay = false;
                _wcExclusions_SavedStop = false;
                _wcExclusions_WC_BlockWC = false;
                // When false, SetEnableState and SetSelectState become no-ops until
                // SetPlayingState sets it back to true.
                _canChangeStates = isInitOrDisconnect;

                // These four are set directly on the toggles, so they skip both the
                // _canChangeStates gate and the exclusion check in SetEnableState. PlayPause and
                // Mute start disabled; Stop and Disconnect start enabled.
                PlayPauseToggle.IsEnabled = false;
                StopToggle.IsEnabled = true;
                Log.Debug("PresDockSync", $"{nameof(ResetButtonControlStates)}: Stop enable = {StopToggle.IsEnabled}");
                MuteToggle.IsEnabled = false;
                DisconnectToggle.IsEnabled = true;

                // Selected Stop means docked. TitleText reads this to pick the dock or presenting
                // title.
                StopToggle.IsSelected = isInitOrDisconnect;
                Log.Debug("PresDockSync", $"{nameof(ResetButtonControlStates)}: Stop selected = {StopToggle.IsSelected}");
                PlayPauseToggle.IsSelected = false;
                // Audio is unmuted only on init or disconnect, so a mid-session reset keeps the
                // user's mute choice.
                if (isInitOrDisconnect)
                {
                    MuteToggle.IsSelected = false;

                    // Sender is null before a service is assigned, and then nothing is sent. A
                    // failure to unmute is only logged.
                    Sender?.SetIsAudioMuted(false, (s, o, n) => { },
                        (s, c, m, v) => Log.Error(Tag, $"{nameof(ResetButtonControlStates)}: failed to un-mute audio " +
                                                       $" code= {c}" +
                                                       $"  msg= {m}"));
                }

                _wcJoinBtnInfo.UpdateWCButtonAndInfo(InfoStateEnum.Dock);

                // A real init or disconnect clears every flag. A non-final reset only adds Reset
                // and finishes the transition if the sender already reported playing.
                if (isInitOrDisconnect)
                {
                    _playState = PlayState.Init;
                }
                else
                {
                    _playState |= PlayState.Reset;
                    if (_playState.HasFlag(PlayState.Sender))
                    {
                        SetPlayingState();
                    }
                }
            }
        }

        /// <summary>
        /// Runs after the view exists. From here on the view's dispatcher is used, and a
        /// volume-capable sender gets its pacer and its starting level.
        /// </summary>
        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            // The Dispatcher property returns this value from now on, instead of the application's
            // dispatcher.
            Dispatcher = ((Visual)view).Dispatcher;
            // The pacer needs the view's dispatcher, so it is created only after the view loads.
            // This also pushes the initial level of 100 to the sender.
            if (_sender != null && _sender.IsAudioVolumeSupported)
            {
                if (SenderVolumePropertyPacer == null)
                {
                    InitializeVolumePropertyPacer();
                }
                SetSenderVolume(_volumeControlLevel);
            }
        }

        /// <summary>
        /// The pacer calls its callback with the level on the given dispatcher. The callback itself
        /// moves the actual SetAudioVolume call onto the work queue.
        /// </summary>
        private void InitializeVolumePropertyPacer()
        {
            var delay = TimeSpan.FromMilliseconds(500);
            // Volume changes are paced to one every 500 ms, and the level is rounded to an int on
            // the work queue. For example, 67.5 becomes 68, because Math.Round uses banker's
            // rounding, which rounds halves to the even number.
            SenderVolumePropertyPacer = new PropertyPacing<double>(Dispatcher, level => Queue(new Action<double>(l =>
            {
                // Both sender callbacks are empty, so a rejected volume change leaves no trace.
                _sender?.SetAudioVolume((int)Math.Round(l), (s, o, n) => { }, (s, c, m, v) => { });
            }), level), delay);
        }

        /// <summary>
        /// Handles a key release from the view. Focus-moving keys close the volume popup first, and
        /// then Ctrl shortcuts are checked.
        /// </summary>
        public void OnKeyUp(KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Tab, Left and Right move focus away, so the volume popup is closed.
                case Key.Tab:
                    ShowVolumeControl = false;
                    break;
                case Key.Left:
                    ShowVolumeControl = false;
                    break;
                case Key.Right:
                    ShowVolumeControl = false;
                    break;
            }
            try
            {
                // Requires Ctrl alone. With Ctrl+Shift the modifier value differs, and no shortcut
                // fires.
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    // Shortcuts run unless the setting is explicitly false.
                    if (IoC.Get<zalbera.app.Settings.Settings>().IsKeyboardShortcutsEnabled != false)
                    {
                        // While in a conference only Ctrl+M works. Ctrl+P and Ctrl+S are blocked
                        // so presenting cannot change.
                        if (IoC.Get<PresentingViewModel>()._wcfsmState != PresentationWCState.InConference || e.Key == Key.M)
                        {
                            switch (e.Key)
                            {
                                case Key.P:
                                    // Play or pause works from any of the three playback states,
                                    // but only while connected.
                                    if (IsConnected && (IsStopped || IsPaused || IsPlaying))
                                    {
                                        // Clearing the selection first makes OnPlayPauseClicked
                                        // treat the press as resume or play.
                                        if (IsPlaying == false)
                                        {
                                            PlayPauseToggle.IsSelected = false;
                                        }
                                        OnPlayPauseClicked();
                                    }
                                    break;
                                case Key.M:
                                    OnMuteClicked();
                                    break;
                                case Key.S:
                                    // Ctrl+S docks only while presenting. When already docked it
                                    // does nothing, whereas calling OnDockPresentClicked in that
                                    // state would publish Play.
                                    if (IsConnected == true && (IsPlaying || IsPaused))
                                    {
                                        OnDockPresentClicked();
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Exceptions from the settings lookup or the click handlers are logged and
                // swallowed, so a failed shortcut does not escape the key event.
                Log.Error(Tag, "OnKeyUp keyboard modifiers: exception={0}", exception);
            }
        }

        /// <summary>
        /// Runs on the work queue, queued by the handler that the Sender setter added.
        /// </summary>
        private void OnIsRemoteAudioMuteSupportedChanged(ZalbeRaService sender, bool isSupported)
        {
            Log.Highlight(Tag, $"sender.audio.mute.remote.supported= {isSupported}");
            if (isSupported)
            {
                // Remote mute changes are followed only while the receiver supports them.
                // Unsubscribing first is not needed because the flag toggles.
                sender.IsAudioMutedChanged += OnIsAudioMutedChanged;
            }
            else
            {
                sender.IsAudioMutedChanged -= OnIsAudioMutedChanged;
            }
        }

        /// <summary>
        /// Subscribed straight on the sender without Queue, so it runs on whatever thread raises
        /// the event. The new mute state goes out as a CanvasStatusEvent.
        /// </summary>
        private void OnIsAudioMutedChanged(ZalbeRaService sender, bool muted)
        {
            Log.Highlight(Tag, $"sender.audio.mute= {muted}");
            EventAggregator.Publish(new CanvasStatusEvent { MuteIsSelected = muted });
        }

        /// <summary>
        /// SetPlayingState sets this together with IsStopped and IsPaused. The key handlers use
        /// these three flags to decide whether play or dock is allowed.
        /// </summary>
        public bool IsPlaying
        {
            get { return _isPlaying; }
            set { UpdateProperty(ref _isPlaying, value); }
        }

        public bool IsPaused
        {
            get { return _isPaused; }
            set { UpdateProperty(ref _isPaused, value); }
        }

        public Visibility ShowCanvasSupport
        {
            get { return _showCanvasSupport; }
            set { UpdateProperty(ref _showCanvasSupport, value); }
        }

        /// <summary>
        /// Ignored entirely while _canChangeStates is false, and a null toggle is skipped. The
        /// conferencing exclusion affects only Stop and PlayPause; Mute and Disconnect take the
        /// value as given.
        /// </summary>
        public void SetEnableState(ButtonVMTypes vm, bool isEnabled)
        {
            if (_canChangeStates)
            {
                switch (vm)
                {
                    case ButtonVMTypes.StopToggle:
                        if (StopToggle != null)
                        {
                            // While the conferencing exclusion is active, Stop and PlayPause stay
                            // disabled whatever value the caller passes.
                            StopToggle.IsEnabled = (_wcExclusions == true) ? false : isEnabled;
                            Log.Debug("PresDockSync", $"{nameof(SetEnableState)}: Stop enabled = {StopToggle.IsEnabled}, wcExclusions = {_wcExclusions}, isEnabled = {isEnabled}");
                        }
                        else
                            Log.Debug("PresDockSync", $"{nameof(SetEnableState)}: Stop toggle is null!");
                        break;
                    case ButtonVMTypes.PlayPauseToggle:
                        if (PlayPauseToggle != null)
                        {
                            PlayPauseToggle.IsEnabled = (_wcExclusions == true) ? false : isEnabled;
                        }
                        break;
                    case ButtonVMTypes.MuteToggle:
                        if (MuteToggle != null)
                        {
                            MuteToggle.IsEnabled = isEnabled;
                        }
                        break;
                    case ButtonVMTypes.DisconnectToggle:
                        if (DisconnectToggle != null)
                        {
                            DisconnectToggle.IsEnabled = isEnabled;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Changing Stop or PlayPause selection also sends Invalid to the join-button helper. Only
        /// the Stop case raises TitleText, because TitleText reads only Stop's selection.
        /// </summary>
        public void SetSelectState(ButtonVMTypes vm, bool isSelected)
        {
            if (_canChangeStates)
            {
                switch (vm)
                {
                    case ButtonVMTypes.StopToggle:
                        if (StopToggle != null)
                        {
                            StopToggle.IsSelected = isSelected;
                            Log.Debug("PresDockSync", $"{nameof(SetSelectState)}: Stop selected = {isSelected}");
                            _wcJoinBtnInfo.UpdateWCButtonAndInfo(InfoStateEnum.Invalid);
                            NotifyOfPropertyChange(nameof(TitleText));
                        }
                        break;
                    case ButtonVMTypes.PlayPauseToggle:
                        if (PlayPauseToggle != null)
                        {
                            PlayPauseToggle.IsSelected = isSelected;
                            _wcJoinBtnInfo.UpdateWCButtonAndInfo(InfoStateEnum.Invalid);
                        }
                        break;
                    case ButtonVMTypes.MuteToggle:
                        if (MuteToggle != null)
                        {
                            MuteToggle.IsSelected = isSelected;
                        }
                        break;
                    case ButtonVMTypes.DisconnectToggle:
                        if (DisconnectToggle != null)
                        {
                            DisconnectToggle.IsSelected = isSelected;
                        }
                        break;
                }
            }
        }
        

        /// <summary>
        /// Shows starting messages and then issues the position and play calls without waiting for
        /// them. The outcome comes back through OnSenderPlayComplete or OnSenderPlayFailed,
        /// carrying the caller's handle.
        /// </summary>
        internal void PlaySender(long handle, ScreenPosition position)
        {
            Log.Info(Tag, "Play.STARTED");
            
            // Blocks conferencing start or stop until the play result callback clears it.
            // SetPlayingState also clears it.
            _wcExclusions_WC_BlockWC = true;
            
            EventAggregator.Publish(new ToastEvent("toast.sender", Properties.Resources.msg_starting));
            EventAggregator.Publish(new ConnectionStatusEvent(Properties.Resources.connection_status_starting, ""));

            // Both callbacks for the position call are empty, so a failed position change does not
            // stop play from being requested.
            _sender.SetScreenPosition(position, (s, o, n) => { }, (s, c, m, d) => { });
            _sender.Play(s => OnSenderPlayComplete(handle, s), (s, c, m) => OnSenderPlayFailed(handle, s, c, m));
        }

        /// <summary>
        /// Publishes PlayComplete with the handle, so the requester can match the reply to its
        /// request. The buttons are not changed here; that happens when the sender's Playing event
        /// reaches OnSenderPlaying.
        /// </summary>
        private void OnSenderPlayComplete(long handle, ZalbeRaService sender)
        {
            Log.Info(Tag, "OnSenderPlayComplete: Play.STARTED");

            _wcExclusions_WC_BlockWC = false;
            EventAggregator.Publish(new SenderEvent(SenderActionType.PlayComplete, sender, handle));
        }

        /// <summary>
        /// On failure the code and message are forwarded in the SenderEvent. The buttons keep their
        /// current state.
        /// </summary>
        private void OnSenderPlayFailed(long handle, ZalbeRaService sender, ErrorCode code, string message)
        {
            Log.Error(Tag, "OnSenderPlayFailed: Play.FAILED");

            _wcExclusions_WC_BlockWC = false;
            EventAggregator.Publish(new SenderEvent(SenderActionType.PlayFailed, sender, handle, code, message));
        }

        internal void OnSenderPlaying(ZalbeRaService sender)
        {
            // Marks that the sender reported playing. Until ResetButtonControlStates has also set
            // Reset, the buttons are not switched to playing, so whichever of the two arrives
            // second calls SetPlayingState.
            lock (_playingStateLock)
            {
                Log.Info(TagPlayState, "OnSenderPlaying");
                _playState |= PlayState.Sender;
                // Without Reset, applying the playing state now would be overwritten when
                // ResetButtonControlStates runs afterwards.
                if (!_playState.HasFlag(PlayState.Reset))
                {
                    Log.Info(TagPlayState, "OnSenderPlaying. Reset has not yet been called. returning.");
                    return;
                }

                SetPlayingState();
            }
        }

        private void SetPlayingState()
        {
            // The lock is re-entrant on the same thread, so taking it again from OnSenderPlaying
            // or ResetButtonControlStates does not deadlock.
            lock (_playingStateLock)
            {
                Log.Info(TagPlayState, "SetPlayingState");
                // Must be set before the SetSelectState and SetEnableState calls below, which do
                // nothing while _canChangeStates is false.
                _canChangeStates = true;
                _wcExclusions_WC_BlockWC = false;

                // Afterwards exactly one of IsStopped, IsPlaying and IsPaused is true, namely
                // IsPlaying.
                IsStopped = false;
                IsPlaying = true;
                IsPaused = false;
                SetSelectState(ButtonVMTypes.StopToggle, false);
                SetEnableState(ButtonVMTypes.StopToggle, true);
                Log.Debug("PresDockSync", $"{nameof(OnSenderPlaying)}: Stop select = false, Stop enable = true");
                SetSelectState(ButtonVMTypes.PlayPauseToggle, true);
                // Notice the project lock state here.  If we start projection while the lock
                // state is set, the user is not allowed to pause projection.  We do not want to
                // prevent the user from resuming a paused projection if the user had the presentation
                // lock applied, paused the projection, and released the presentation lock.
                SetEnableState(ButtonVMTypes.PlayPauseToggle, (_sender.IsProjectionLocked == false));
                SetEnableState(ButtonVMTypes.MuteToggle, true);

                // Published while the lock is still held. A handler that calls back into
                // ResetButtonControlStates on this same thread re-enters the lock instead of
                // waiting, and then returns early only after Playing is set below.
                EventAggregator.Publish(new SenderEvent(SenderActionType.Playing, _sender));
                // Set last so ResetButtonControlStates only ignores later resets after the buttons
                // reflect playing.
                _playState |= PlayState.Playing;
            }
        }

        /// <summary>
        /// VM for the stop/start presentation button
        /// </summary>
        public SelectButtonViewModel StopToggle
        {
            get { return _stopToggle; }
            set { UpdateReference(ref _stopToggle, value); }
        }

        /// <summary>
        /// Shows the docked title unless Stop exists and is unselected. A null Stop toggle reads as
        /// docked.
        /// </summary>
        public string TitleText
        {
            get
            {
                string text = Properties.Resources.AM22_TitleText_InDock;
                if (StopToggle != null)
                {
                    if (StopToggle.IsSelected == false)
                    {
                        text = Properties.Resources.AM22_TitleText_Presenting;
                    }
                }
                return text;
            }
        }

        /// <summary>
        /// VM for the play/pause presentation button
        /// </summary>
        public SelectButtonViewModel PlayPauseToggle
        {
            get { return _playPauseToggle; }
            set { UpdateReference(ref _playPauseToggle, value); }
        }

        /// <summary>
        /// VM for the clear user buttons button
        /// </summary>
        public SelectButtonViewModel ClearToggle
        {
            get { return _clearToggle; }
            set { UpdateReference(ref _clearToggle, value); }
        }

        /// <summary>
        /// VM for the mute presentation audio button
        /// </summary>
        public SelectButtonViewModel MuteToggle
        {
            get { return _muteToggle; }
            set { UpdateReference(ref _muteToggle, value); }
        }

        /// <summary>
        /// VM for the disconnect button
        /// </summary>
        public SelectButtonViewModel DisconnectToggle
        {
            get { return _disconnectToggle; }
            set { UpdateReference(ref _disconnectToggle, value); }
        }

        /// <summary>
        /// Does nothing without a sender. Completion and failure are only logged, and the toolbar
        /// is not changed.
        /// </summary>
        internal void StartSenderAudio()
        {
            Log.Info(Tag, "audio.start");
            _sender?.StartAudio(OnSenderPlayAudioComplete, OnSenderPlayAudioFailed);
        }

        private void OnSenderPlayAudioComplete(ZalbeRaService sender)
        {
            Log.Info(Tag, "audio.start.complete");
        }

        private void OnSenderPlayAudioFailed(ZalbeRaService sender, ErrorCode code, string message)
        {
            Log.Error(Tag, $"audio.start.failed  {{ code: {code} , message: {message} }}");
        }

        /// <summary>
        /// Same pattern as StartSenderAudio: nothing happens without a sender, and both results are
        /// only logged.
        /// </summary>
        internal void StopSenderAudio()
        {
            Log.Info(Tag, "audio.stop");
            _sender?.StopAudio(OnSenderStopAudioComplete, OnSenderStopAudioFailed);
        }

        private void OnSenderStopAudioComplete(ZalbeRaService sender)
        {
            Log.Info(Tag, "audio.stop.complete");
        }

        private void OnSenderStopAudioFailed(ZalbeRaService sender, ErrorCode code, string message)
        {
            Log.Error(Tag, $"audio.stop.failed  {{ code: {code} , message: {message} }}");
        }

        /// <summary>
        /// Represents the button used to increase the volume level.
        /// </summary>
        public SelectButtonViewModel UpVolumeButton
        {
            get { return _upVolumeButton; }
            set { UpdateReference(ref _upVolumeButton, value); }
        }

        /// <summary>
        /// Represents the button used to decrease the volume level.
        /// </summary>
        public SelectButtonViewModel DownVolumeButton
        {
            get { return _downVolumeButton; }
            set { UpdateReference(ref _downVolumeButton, value); }
        }

        /// <summary>
        /// Gets or sets the maximum volume control level possible.
        /// </summary>
        public double VolumeControlMaxLevel
        {
            get { return _volumeControlMaxLevel; }
            // Changing the maximum refreshes both maximum properties through
            // OnVolumeControlMaxLevelChanged. The current level keeps its value until the next
            // SetVolume or SetSenderVolume.
            set { UpdateProperty(ref _volumeControlMaxLevel, value, OnVolumeControlMaxLevelChanged); }
        }

        /// <summary>
        /// Gets the view-friendly string version of the maximum volume control level.
        /// </summary>
        public string VolumeControlMaxLevelText => _volumeControlMaxLevel.ToString("0");

        /// <summary>
        /// Gets or sets the volume control step, a value equal to the amount of volume each button quantifies.
        /// </summary>
        public double VolumeControlStep
        {
            get { return _volumeControlStep; }
            set { UpdateProperty(ref _volumeControlStep, value); }
        }

        /// <summary>
        /// Gets or sets the current volume control level value.
        /// </summary>
        public double VolumeControlLevel
        {
            get { return _volumeControlLevel; }
            // The displayed text and the value sent can differ at halves. For example, 2.5 shows
            // as "3" through ToString("0"), which rounds halves away from zero, but reaches the
            // sender as 2 through Math.Round.
            set { UpdateProperty(ref _volumeControlLevel, value, OnVolumeControlLevelChanged); }
        }

        /// <summary>
        /// Gets the view-friendly string version of the current volume control level.
        /// </summary>
        public string VolumeControlLevelText => _volumeControlLevel.ToString("0");

        /// <summary>
        /// Turning it off hides the popup and resets the mute caption. Turning it on puts the
        /// current level text in the caption.
        /// </summary>
        public bool IsVolumeControlSupported
        {
            get { return _isVolumeControlSupported; }
            set { UpdateProperty(ref _isVolumeControlSupported, value, OnIsVolumeControlSupportedChanged); }
        }

        private void OnIsVolumeControlSupportedChanged(bool old, bool @new)
        {
            NotifyOfPropertyChange(nameof(IsVolumeControlSupported));
            if (!@new)
            {
                ShowVolumeControl = false;
                // This caption is a literal string, while the other button captions come from
                // resources.
                MuteToggle.UnselectedText = "Mute";
            }
            else
            {
                MuteToggle.UnselectedText = VolumeControlLevelText;
            }
        }

        /// <summary>
        /// The requested visibility. The popup's actual state is IsVolumeControlShowing, which
        /// follows this value 0.65 s later through a timer.
        /// </summary>
        public bool ShowVolumeControl
        {
            get { return _showVolumeControl; }
            set { UpdateProperty(ref _showVolumeControl, value, OnShowVolumeControlChanged); }
        }

        /// <summary>
        /// Hooks or unhooks the window's arrow keys on the UI thread. It then replaces any pending
        /// timer with one that applies the new visibility after the delay.
        /// </summary>
        private void OnShowVolumeControlChanged(bool old, bool @new)
        {
            if (@new)
            {
                // PreviewKeyDown on the window is subscribed while the popup is shown, so Up and
                // Down change the volume before focused controls handle those keys.
                Execute.OnUIThread(() =>
                {
                    var window = AppWindow;
                    if (window != null)
                    {
                        window.PreviewKeyDown += OnVolumeControlPreviewKeyDown;
                    }
                });
            }
            else
            {
                Execute.OnUIThread(() =>
                {
                    var window = AppWindow;
                    if (window != null)
                    {
                        window.PreviewKeyDown -= OnVolumeControlPreviewKeyDown;
                    }
                });
            }

            // Any pending show or hide timer is cancelled so rapid hover in and out does not apply
            // an outdated visibility.
            if (_volumeControlVisibilityTimer != null)
            {
                _volumeControlVisibilityTimer.Stop();
                _volumeControlVisibilityTimer = null;
            }
            if (!@new)
            {
                // Both show and hide are delayed by 0.65 s at idle priority, so moving the pointer
                // from the icon to the popup does not make the popup flicker.
                _volumeControlVisibilityTimer = new DispatcherTimer(DispatcherPriority.ApplicationIdle)
                {
                    Interval = TimeSpan.FromSeconds(.65)
                };
                // The tick handler stops the timer and clears the field, so each timer fires once.
                _volumeControlVisibilityTimer.Tick += (s, a) =>
                {
                    IsVolumeControlShowing = false;
                    _volumeControlVisibilityTimer.Stop();
                    _volumeControlVisibilityTimer = null;
                };
                _volumeControlVisibilityTimer.Start();
            }
            else
            {
                _volumeControlVisibilityTimer = new DispatcherTimer(DispatcherPriority.ApplicationIdle)
                {
                    Interval = TimeSpan.FromSeconds(.65)
                };
                _volumeControlVisibilityTimer.Tick += (s, a) =>
                {
                    IsVolumeControlShowing = true;
                    _volumeControlVisibilityTimer.Stop();
                    _volumeControlVisibilityTimer = null;
                };
                _volumeControlVisibilityTimer.Start();
            }
        }

        /// <summary>
        /// Up and Down keys reach this only while it is subscribed, which is between a show request
        /// and the hide request.
        /// </summary>
        private void OnVolumeControlPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Guards against a key arriving after hiding but before the unsubscribe queued on the
            // UI thread has run.
            if (!ShowVolumeControl)
            {
                return;
            }

            switch (e.Key)
            {
                case Key.Up:
                    // Marking the key Handled stops the tunnelled key from reaching the focused
                    // control, so the arrow changes only the volume.
                    e.Handled = true;
                    OnVolumeUpClicked();
                    break;
                case Key.Down:
                    e.Handled = true;
                    OnVolumeDownClicked();
                    break;
            }
        }

        /// <summary>
        /// Hands the level minus the step to SetVolume, which clamps it. For example, from 7 a
        /// press asks for 2, which is kept; the next press asks for −3, which is stored as 0.
        /// </summary>
        public void OnVolumeDownClicked()
        {
            SetVolume(VolumeControlLevel - VolumeControlStep);
        }

        public void OnVolumeUpClicked()
        {
            SetVolume(VolumeControlLevel + VolumeControlStep);
        }

        /// <summary>
        /// true unmutes the sender and false mutes it. Both results are ignored, and nothing
        /// happens without a sender.
        /// </summary>
        private void SetAudioProjection(bool enable)
        {
            _sender?.SetIsAudioMuted(enable == false, (s, o, n) => { }, (s, c, m, v) => { });
        }

        private void OnMutePresentationCompleted(TaskResult taskResult, string sessionId)
        {
            Log.Info(Tag, $"{nameof(OnMutePresentationCompleted)} -- Success. " +
                          $"Session Id: ['{sessionId}'], " +
                          $"TaskResult: {taskResult}");
        }

        /// <summary>
        /// A failure is also shown to the user as a toast, with text built from the task result.
        /// </summary>
        private void OnMutePresentationFailed(TaskResult taskResult, string sessionId)
        {
            Log.Info(Tag, $"{nameof(OnMutePresentationFailed)} -- Success. " +
                          $"Session Id: ['{sessionId}'], " +
                          $"TaskResult: {taskResult}");
            EventAggregator.Publish(new ToastEvent("toast.sessions", ZalbeRaStatus.UserMessage(taskResult)));
        }

        private void OnUnMutePresentationCompleted(TaskResult taskResult, string sessionId)
        {
            Log.Info(Tag, $"{nameof(OnUnMutePresentationCompleted)} -- Success. " +
                          $"Session Id: ['{sessionId}'], " +
                          $"TaskResult: {taskResult}");
        }

        private void OnUnMutePresentationFailed(TaskResult taskResult, string sessionId)
        {
            Log.Info(Tag, $"{nameof(OnUnMutePresentationFailed)} -- Success. " +
                          $"Session Id: ['{sessionId}'], " +
                          $"TaskResult: {taskResult}");
            EventAggregator.Publish(new ToastEvent("toast.sessions", ZalbeRaStatus.UserMessage(taskResult)));
        }

        /// <summary>
        /// Clamps to the range 0 to max: at or above max gives max, and below 0.5 snaps to 0. For
        /// example, 100 + 5 gives 100, and 3 − 5 gives 0.
        /// </summary>
        private void SetVolume(double level)
        {
            if (level >= VolumeControlMaxLevel)
            {
                VolumeControlLevel = VolumeControlMaxLevel;
                return;
            }
            // The 0.5 threshold means a level that would round to 0 is stored as exactly 0.
            if (level < .5)
            {
                VolumeControlLevel = 0;
                return;
            }
            VolumeControlLevel = level;
        }

        /// <summary>
        /// Set only by the timer ticks in OnShowVolumeControlChanged. The popup binds to this
        /// value, not to ShowVolumeControl.
        /// </summary>
        public bool IsVolumeControlShowing
        {
            get { return _isVolumeControlShowing; }
            set { UpdateProperty(ref _isVolumeControlShowing, value); }
        }

        public double VolumePopupHorizontalOffset
        {
            get { return _volumePopupHorizontalOffset; }
            set { UpdateProperty(ref _volumePopupHorizontalOffset, value); }
        }
        /// <summary>
        /// The text property has no setter of its own, so it is notified here alongside the value.
        /// </summary>
        private void OnVolumeControlMaxLevelChanged(double old, double @new)
        {
            NotifyOfPropertyChange(nameof(VolumeControlMaxLevel));
            NotifyOfPropertyChange(nameof(VolumeControlMaxLevelText));
        }

        private void OnVolumeControlLevelChanged(double old, double @new)
        {
            NotifyOfPropertyChange(nameof(VolumeControlLevel));
            NotifyOfPropertyChange(nameof(VolumeControlLevelText));
            // With volume supported, the Mute button's idle caption is the level text, such as
            // "75".
            MuteToggle.UnselectedText = IsVolumeControlSupported ? VolumeControlLevelText : "Mute";
            // The queued action reads _volumeControlLevel when it runs, not when it was queued.
            // Several quick changes therefore each push the newest level into the pacer.
            if (_sender != null)
            {
                // SetSenderVolume dereferences SenderVolumePropertyPacer, which exists only after
                // OnViewLoaded on a volume-capable sender.
                Queue(new System.Action(() => SetSenderVolume(_volumeControlLevel)));
            }
        }

        /// <summary>
        /// Null until OnViewLoaded runs with a volume-capable sender. It is created only once,
        /// because OnViewLoaded checks for null first.
        /// </summary>
        public PropertyPacing<double> SenderVolumePropertyPacer { get; set; }

        private void SetSenderVolume(double level)
        {
            if (_sender == null)
            {
                return;
            }
            // Repeats the 0 to max clamp because this method is also called directly from
            // OnViewLoaded.
            if (level > VolumeControlMaxLevel)
            {
                level = VolumeControlMaxLevel;
            }
            if (level < 0)
            {
                level = 0;
            }
            SenderVolumePropertyPacer.Update(level);
        }

        /// <summary>
        /// Used by channel to sinc-up presenting VM with AudioDeviceViewModel.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="IsLocalSpeakerVirtual"></param>
        public void OnMuteClickedWithData(bool data, bool IsLocalSpeakerVirtual)
        {
            if (!_isInitialized)
            {
                Log.Info(Tag, $"{nameof(OnMuteClicked)} before initialized");
                return;
            }
            // A toast appears only when the requested state differs from the current selection.
            // The current, not the new, state picks the message.
            if (data != !MuteToggle.IsSelected)
            {
                EventAggregator?.Publish(new
                    ToastEvent("toast.audio.projection.",
                    MuteToggle.IsSelected == false ? Properties.Resources.audio_projection_off : Properties.Resources.audio_projection_on));
            }
            // Set directly first, so the new state does not depend on _canChangeStates. The
            // SetSelectState call after it repeats the same value when the gate is open.
            MuteToggle.IsSelected = data;
            SetSelectState(ButtonVMTypes.MuteToggle, MuteToggle.IsSelected);
            // Passes false as a second argument, unlike OnMuteClicked, which sends only the mute
            // state.
            EventAggregator?.Publish(new
                AudioDeviceEvent(MuteToggle.IsSelected, false));
            // The volume popup is shown only for a virtual local speaker that is unmuted both here
            // and on the service.
            ShowVolumeControl = ((!MuteToggle.IsSelected && IsVolumeControlSupported &&
                                  !ZalbeRaService.Instance.IsAudioMuted) && IsLocalSpeakerVirtual);
            // With a physical (non-virtual) speaker the requested mute flag is passed straight
            // through, so the projection sense is inverted compared with the virtual case.
            if (IsLocalSpeakerVirtual)
            {
                Queue(new Action<bool>(SetAudioProjection), !MuteToggle.IsSelected);
            }
            else
            {
                Queue(new Action<bool>(SetAudioProjection), MuteToggle.IsSelected);
            }
        }

        /// <summary>
        /// Toggles mute from the button or a shortcut. It publishes a toast and an
        /// AudioDeviceEvent, shows or hides the volume popup, and queues the sender change.
        /// </summary>
        public void OnMuteClicked()
        {
            if (!_isInitialized)
            {
                Log.Info(Tag, $"{nameof(OnMuteClicked)} before initialized");
                return;
            }
            // SetSelectState is a no-op while _canChangeStates is false, so the toast and event
            // below can report an unchanged selection.
            SetSelectState(ButtonVMTypes.MuteToggle, !MuteToggle.IsSelected);
            // The message comes from the state after the toggle: selected (muted) shows the
            // audio-off text.
            EventAggregator?.Publish(new ToastEvent("toast.audio.projection", MuteToggle.IsSelected ? Properties.Resources.audio_projection_off : Properties.Resources.audio_projection_on));
            EventAggregator?.Publish(new AudioDeviceEvent(MuteToggle.IsSelected));
            // Unmuting opens the popup only when volume is supported and the service is not muted.
            // Muting always requests a close.
            ShowVolumeControl = !MuteToggle.IsSelected && IsVolumeControlSupported && !ZalbeRaService.Instance.IsAudioMuted;
            // The mute is applied on the work queue. A selected MuteToggle means audio projection
            // is disabled.
            Queue(new Action<bool>(SetAudioProjection), !MuteToggle.IsSelected);
        }

        /// <summary>
        /// Only publishes the request. The disconnect itself is done by whichever handler receives
        /// the SenderEvent.
        /// </summary>
        public void OnDisconnectClicked()
        {
            Log.Info(Tag, $"{nameof(OnDisconnectClicked)}");
            EventAggregator.Publish(new SenderEvent(SenderActionType.Disconnect));

        }

        /// <summary>
        /// Hovering the icon opens the popup only when unmuted and volume is supported. Leaving the
        /// icon or the popup requests a close, and the 0.65 s delay lets the pointer cross between
        /// them without a flicker.
        /// </summary>
        public void OnMuteIconMouseEntered(MouseEventArgs e)
        {
            if (!MuteToggle.IsSelected && IsVolumeControlSupported)
            {
                ShowVolumeControl = true;
            }
        }

        public void OnMuteIconMouseExited(MouseEventArgs e)
        {
            ShowVolumeControl = false;
        }

        /// <summary>
        /// The popup reopens on hover while unmuted, without checking IsVolumeControlSupported
        /// again.
        /// </summary>
        public void OnVolumeControlMouseEntered(MouseEventArgs e)
        {
            if (MuteToggle.IsSelected == false)
            {
                ShowVolumeControl = true;
            }
        }

        public void OnVolumeControlMouseExited(MouseEventArgs e)
        {
            ShowVolumeControl = false;
        }

        public void OnSessionsClicked()
        {
            _shellViewModel.OnActivateSessions();
        }

        /// <summary>
        /// IsNormalWCOpen is set before the state is checked, so it becomes true even when no view
        /// opens.
        /// </summary>
        public void OnWCInfoButtonClick()
        {
            Log.Info(Tag, $"{nameof(OnWCInfoButtonClick)}: WCInfoState={WCInfoState}");
            IsNormalWCOpen = true;
            switch (WCInfoState)
            {
                case InfoStateEnum.NormalOperations:
                    WCInfoViewModel wcInfoViewModel = IoC.Get<WCInfoViewModel>();
                    if (wcInfoViewModel != null)
                    {
                        // The info view gets the current checked state of the join button, so it
                        // can offer start or stop.
                        wcInfoViewModel.SetControlStates(WCButtonChecked);
                        _shellViewModel.OnActivateWCInfoView();
                    }
                    break;
                case InfoStateEnum.NoWCInstall:
                case InfoStateEnum.ContactSystemAdmin:
                case InfoStateEnum.InConferenceNotOwner:
                case InfoStateEnum.NoPeripherals:
                case InfoStateEnum.Dock:
                case InfoStateEnum.NoHDMISyncOut:
                case InfoStateEnum.MinVerNotMet:
                case InfoStateEnum.NeedsReconnect:
                    WCErrorViewModel wcErrorViewModel = IoC.Get<WCErrorViewModel>();
                    if (wcErrorViewModel != null)
                    {
                        // The error view gets the info state, so it can show the matching problem.
                        wcErrorViewModel.SetControlStates(WCInfoState);
                        _shellViewModel.OnActivateWCErrorView();
                    }
                    break;
                // Invalid lands here, so clicking while that state is set opens nothing.
                default:
                    Log.Error(Tag, $"{nameof(OnWCInfoButtonClick)}: unrecognized state={WCInfoState}");
                    break;
            }
        }

        /// <summary>
        /// Always clears IsNormalWCOpen. The pending flag is cleared before OnJoinPressed runs, so
        /// a re-entrant call cannot run the join twice.
        /// </summary>
        public void CheckForReturnActions()
        {
            IsNormalWCOpen = false;
            if (StartStopWCFromInfo == true)
            {
                StartStopWCFromInfo = false;
                // Returning from the info view with a pending request flips the button and runs
                // join or stop.
                WCButtonChecked = !WCButtonChecked;
                OnJoinPressed();
            }
        }

        public bool ShowPresentersToolSupport
        {
            get { return _showPresentersToolSupport; }
            set { UpdateProperty(ref _showPresentersToolSupport, value); }
        }

        public void OnPresentersToolClicked()
        {
            _shellViewModel.ActivatePresentersTool();
        }

        /// <summary>
        /// Enter or Space on the Stop button docks only while playing or paused. When docked it is
        /// ignored.
        /// </summary>
        public void OnStopKeyPressed(ActionExecutionContext context)
        {
            if (context?.EventArgs is KeyEventArgs e)
            {
                switch (e.Key)
                {
                    case Key.Return:
                    case Key.Space:
                        if (IsPlaying || IsPaused)
                        {
                            OnDockPresentClicked();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Same checks as Ctrl+P, but without clearing the PlayPause selection first, so the
        /// toggle's current selection decides between pause and resume.
        /// </summary>
        public void OnPlayPauseKeyPressed(ActionExecutionContext context)
        {
            if (context?.EventArgs is KeyEventArgs e)
            {
                switch (e.Key)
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
        }

        /// <summary>
        /// Enter or Space toggles mute whatever the connection state. OnMuteClicked still returns
        /// early before initialization.
        /// </summary>
        public void OnMuteKeyPressed(ActionExecutionContext context)
        {
            if (context?.EventArgs is KeyEventArgs e)
            {
                switch (e.Key)
                {
                    case Key.Return:
                    case Key.Space:
                        OnMuteClicked();
                        break;
                }
            }
        }

        public void OnDisconnectKeyPressed(ActionExecutionContext context)
        {
            if (context?.EventArgs is KeyEventArgs e)
            {
                switch (e.Key)
                {
                    case Key.Return:
                    case Key.Space:
                        OnDisconnectClicked();
                        break;
                }
            }
        }

        /// <summary>
        /// Invalid makes the overload below decide from the current Stop selection.
        /// </summary>
        public void OnDockPresentClicked()
        {
            OnDockPresentClicked(SenderActionType.Invalid);
        }

        public void OnDockPresentClicked(SenderActionType action)
        {
            Log.Info(Tag, "OnDockPresentClicked");

            lock (_playingStateLock)
            {
                // Unselected Stop means presenting, so this click docks. Clearing Playing lets the
                // following reset go through.
                if (!StopToggle.IsSelected)
                {
                    // Only the Playing bit is cleared. Sender and Reset remain set.
                    _playState = _playState & ~PlayState.Playing;
                }
            }

            // Dock or present passes false, while play or pause passes true, to the join-button
            // exclusion tracking.
            _wcJoinBtnInfo.SetWCExclusionPressStartStop(false);

            // Only explicit Stop or Play are forwarded. Any other action toggles based on the Stop
            // button: unselected sends Stop, selected sends Play.
            if (action == SenderActionType.Stop || action == SenderActionType.Play)
            {
                EventAggregator.Publish(new SenderEvent(action));
            }
            else
            {
                EventAggregator.Publish(!StopToggle.IsSelected ? new SenderEvent(SenderActionType.Stop) : new SenderEvent(SenderActionType.Play));
            }
        }

        public void OnPlayPauseClicked()
        {
            Log.Info(Tag, "OnPlayPauseClicked");

            lock (_playingStateLock)
            {
                // Unselected PlayPause means paused, so this click resumes. Clearing Playing lets
                // the reset that follows apply.
                if (!PlayPauseToggle.IsSelected)
                {
                    _playState = _playState & ~PlayState.Playing;
                }
            }

            _wcJoinBtnInfo.SetWCExclusionPressStartStop(true);

            // While docked (Stop selected) the click always starts playing. Otherwise selected
            // PlayPause pauses and unselected resumes.
            EventAggregator.Publish(StopToggle.IsSelected ? new SenderEvent(SenderActionType.Play) :
                                   PlayPauseToggle.IsSelected ? new SenderEvent(SenderActionType.Pause) : new SenderEvent(SenderActionType.Play));
        }

        /// <summary>
        /// Hides canvas support and disables session control. The next layout update turns both
        /// back on unless this user is listed as unsupported or disabled.
        /// </summary>
        protected internal override void Clear()
        {
            SessionControlEnabled = false;
            ShowCanvasSupport = Visibility.Hidden;
        }

        public bool SessionControlEnabled
        {
            get { return _sessionControlEnabled; }
            private set { UpdateProperty(ref _sessionControlEnabled, value); }
        }

        private void CanvasService_LayoutStatesChanged(StatesChangedEventArgs args)
        {
            // SingleOrDefault throws if more than one source state has the local user's UUID.
            SourceUserState localSourceUserState = args.SourceUserStates.SingleOrDefault(arg => (arg.UUID == CanvasService.Instance.CanvasSourceUserId));

            if (localSourceUserState != null)
            {
                // The session id and count change only when the local user appears in the update.
                _sourceSessionId = localSourceUserState.SourceUserCanvasPosition.SessionPosition.SourceSessionId;
                ReportStatus(args.SourceUserStates);
            }

            // Support and session control are reset to on each update, then turned off only if
            // this user is listed as unsupported or disabled.
            ShowCanvasSupport = Visibility.Visible;
            SessionControlEnabled = true;

            foreach (var capability in args.CanvasCapabilities)
            {
                switch (capability.Capability)
                {
                    case CanvasCapabilityType.PresentationControl:
                        if (CanvasService.Instance != null)
                        {
                            // Only entries matching this user's canvas id matter. Other users in
                            // either list change nothing here.
                            foreach (var u in capability.NotSupportedForUsers)
                            {
                                if (u.Uuid == CanvasService.Instance.CanvasSourceUserId)
                                {
                                    ShowCanvasSupport = Visibility.Hidden;
                                }
                            }

                            foreach (var u in capability.DisabledForUsers)
                            {
                                if (u.Uuid == CanvasService.Instance.CanvasSourceUserId)
                                {
                                    SessionControlEnabled = false;
                                }
                            }
                        }
                        break;
                }

            }
        }

        private void ReportStatus(IList<SourceUserState> args)
        {
            // Counts content-sharing features across all source users, so one user with two such
            // features counts twice.
            int count = args.SelectMany(arg => arg.FeatureStates).Count(feat => feat.FeatureType.FeatureType == FeatureType.ContentSharing);
            // Only SessionUserCount is filled in, so other CanvasStatusEvent fields keep their
            // defaults.
            CanvasStatusEvent status = new CanvasStatusEvent { SessionUserCount = count };
            EventAggregator.Publish(status);
        }

        public bool IsClosing => false;

        /// <summary>
        /// Every state not listed, including Idle, Registered and Disconnecting, is reported as
        /// released.
        /// </summary>
        private static zalbera.Events.SessionState ToSessionState(PresentationWCState state)
        {
            switch (state)
            {
                // Both setup stages report the same acquiring state.
                case PresentationWCState.AcquiringDevices:
                case PresentationWCState.StartingDevices:
                    return zalbera.Events.SessionState.ConferencingAcquiring;
                case PresentationWCState.StoppingDevices:
                    return zalbera.Events.SessionState.ConferencingReleasing;
                case PresentationWCState.InConference:
                    return zalbera.Events.SessionState.ConferencingInUse;
                default:
                    return zalbera.Events.SessionState.ConferencingReleased;
            }
        }

        /// <summary>
        /// SessionEvent is published only on an actual state change. Setting the same value again
        /// is silent.
        /// </summary>
        public PresentationWCState WCFSMState
        {
            get { return _wcfsmState; }
            set
            {
                if (_wcfsmState != value)
                {
                    EventAggregator.Publish(new SessionEvent(ToSessionState(value)));
                }

                // Written after publishing, so a SessionEvent handler that reads WCFSMState still
                // sees the previous state.
                _wcfsmState = value;
            }
        }

        /// <summary>
        /// Checked means conferencing is running or wanted. OnJoinPressed starts when checked and
        /// stops when not, and WCButtonSet calls the same value buttonIsInStop.
        /// </summary>
        public bool WCButtonChecked
        {
            get
            {
                return _WCButtonChecked;
            }

            set
            {
                UpdateProperty(ref _WCButtonChecked, value);
            }
        }

        /// <summary>
        /// Set by WCButtonSet from the helper's decision. It is independent of the exclusion flags,
        /// which affect only Stop and PlayPause.
        /// </summary>
        public bool WCButtonEnabled
        {
            get { return _WCButtonEnabled; }

            set { UpdateProperty(ref _WCButtonEnabled, value); }
        }

        public SolidColorBrush IconBrush
        {
            get
            {
                return _iconBrush;
            }

            set
            {
                UpdateProperty(ref _iconBrush, value);
            }
        }

        public Visibility ShowWirelessConferencing
        {
            get { return _showWirelessConferencing; }
            set
            {
                UpdateProperty(ref _showWirelessConferencing, value);
            }
        }

        /// <summary>
        /// Written only by WCButtonSet, according to the info state.
        /// </summary>
        public string ToolTip_Info
        {
            get { return _toolTip_Info; }
            private set { UpdateProperty(ref _toolTip_Info, value); }
        }
        public string ToolTip_WCButton
        {
            get { return _toolTip_WCButton; }
            private set { UpdateProperty(ref _toolTip_WCButton, value); }
        }

        /// <summary>
        /// Resets the join-button helper and decides what the join button shows, based on the
        /// sender's endpoint, the peripheral host version and whether peripherals are installed.
        /// When they are installed, it subscribes to the manager's events and starts registration,
        /// which continues in WCManager_Event_Peripherals.
        /// </summary>
        public void InitiateWCConnect()
        {
            _wcJoinBtnInfo.Reset(false);
            _wcJoinBtnInfo.IsPeripheralsInstalled = (_shellViewModel?.WCManager != null);
            _wcJoinBtnInfo.IsConferencingSupported = (_sender?.Endpoint != null && _sender.Endpoint.IsWirelessConferencingSupported);
            Log.Info(Tag, $"{nameof(InitiateWCConnect)}.enter _wcJoinBtnInfo={_wcJoinBtnInfo}");

            try
            {
                // Cleared first, so that a new connection is not handled as a pending close.
                StoppingWCBeforeClose = false;

                if (_wcJoinBtnInfo.IsConferencingSupported)
                {
                    ShowWirelessConferencing = Visibility.Visible;
                }
                else
                {
                    ShowWirelessConferencing = Visibility.Collapsed;
                    // Returning inside the try block still runs the exit log in finally.
                    return;
                }

                // With an old peripheral host, MinVerNotMet is shown only if something is
                // installed. Otherwise the flow falls through to the install or admin message.
                if (!PeripheralWrapper.PHostMinVerMet)
                {
                    // The spinner is hidden before the version result, because no registration
                    // follows.
                    Spinner.IsVisible = false;
                    if (_wcJoinBtnInfo.IsPeripheralsInstalled || PeripheralWrapper.PHostPartialLoad)
                    {
                        _wcJoinBtnInfo.UpdateWCButtonAndInfo(InfoStateEnum.MinVerNotMet);
                        return;
                    }
                    // no care if isPeripheralsInstalled if not PHostMinVerMet
                }
                if (_wcJoinBtnInfo.IsPeripheralsInstalled)
                {
                    _wcJoinBtnInfo.UpdateWCButtonAndInfo(InfoStateEnum.Dock);

                    Settings settings = IoC.Get<Settings>();

                    // Removing before adding keeps a repeated InitiateWCConnect from subscribing
                    // the handlers twice.
                    _shellViewModel.WCManager.Event_Peripherals -= WCManager_Event_Peripherals;

                    _shellViewModel.WCManager.Event_ConferencingStatus -= WCManager_Event_ConferencingStatus;

                    _shellViewModel.WCManager.ToastEvent -= WCManager_ToastEvent;

                    _shellViewModel.WCManager.Event_Peripherals += WCManager_Event_Peripherals;

                    _shellViewModel.WCManager.Event_ConferencingStatus += WCManager_Event_ConferencingStatus;

                    _shellViewModel.WCManager.ToastEvent += WCManager_ToastEvent;

                    // Set before ConnectToAMDevice, so any reply that arrives already sees
                    // Registering.
                    WCFSMState = PresentationWCState.Registering;

                    _shellViewModel.WCManager.ConnectToAMDevice(
                        CanvasService.Instance,
                        settings.UserName);
                }
                else
                {
                    // Without installed peripherals, administrators are told to install them, and
                    // other users are told to contact an administrator.
                    _wcJoinBtnInfo.HasAdminPrivileges = HasAdminPrivileges();

                    Log.Warn(Tag, $"{nameof(InitiateWCConnect)}  {{ admin-privilege: {_wcJoinBtnInfo.HasAdminPrivileges} }}");

                    if (_wcJoinBtnInfo.HasAdminPrivileges)
                    {
                        _wcJoinBtnInfo.UpdateWCButtonAndInfo(InfoStateEnum.NoWCInstall);
                    }
                    else
                    {
                        _wcJoinBtnInfo.UpdateWCButtonAndInfo(InfoStateEnum.ContactSystemAdmin);
                    }
                }
            }
            finally
            {
                Log.Info(Tag, "InitiateWCConnect.exit");
            }
        }

        private bool HasAdminPrivileges()
        {
            var result = false;
            WindowsIdentity windowsIdentity = null;

            try
            {
                windowsIdentity = WindowsIdentity.GetCurrent();
                if (windowsIdentity != null)
                {
                    var sid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                    // Administrator membership is detected by a claim whose value contains the
                    // built-in Administrators SID. Any exception counts as not admin.
                    result = new WindowsPrincipal(windowsIdentity).UserClaims.Any(x => x.Value.Contains(sid.Value));
                }
            }
            catch (Exception ex)
            {
                Log.Error(Tag, $"{nameof(HasAdminPrivileges)}: exception={ex}");
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Recomputes the peripheral and HDMI flags from each status report. It stops conferencing
        /// on a hot-swap or on lost HDMI, and otherwise maps the report to an info state. Finally
        /// it passes the peripheral details to the sessions and info views.
        /// </summary>
        private void WCManager_Event_ConferencingStatus(LastConferenceState state)
        {
            _wcJoinBtnInfo.HasPeripherals = (state.HasAudio || state.HasVideo || state.HasHID);
            // HDMI sync counts as present unless the report is unavailable with exactly that
            // reason. For example, unavailable for NoPeripherals still leaves HasHDMISync true.
            bool hdmiSyncOutBlocked = (!state.WCIsAvailable &&
                                       (state.WCUnavailableReason == PeripheralConferenceStatus.PeripheralBlockEnum.HDMISyncOutBlocked));
            _wcJoinBtnInfo.HasHDMISync = !hdmiSyncOutBlocked;

            Log.Info(Tag, $"{nameof(WCManager_Event_ConferencingStatus)}: " +
                          $"WCIsAvailable={state.WCIsAvailable}, " +
                          $"HasH={_wcJoinBtnInfo.HasHDMISync}, " +
                          $"WCInfoState={WCInfoState}, " +
                          $"WCFSMState={WCFSMState}, " +
                          $"_wcJoinBtnInfo={_wcJoinBtnInfo}");

            // A peripheral change during setup or a conference cannot be reconciled, so
            // conferencing is stopped.
            if (state.PeripheralsChanged)
            {
                if ((WCFSMState == PresentationWCState.InConference) || (WCFSMState == PresentationWCState.Registering))
                {
                    Log.Error(Tag, $"{nameof(WCManager_Event_ConferencingStatus)}: peripheral mismatch, stopping wc!");
                    EventAggregator.Publish(new ToastEvent(nameof(WCManager_Event_ConferencingStatus), Properties.Resources.error_report_hotswap));
                    // Returning here skips the sessions and info view updates at the end for this
                    // report.
                    WCStop();
                    return;
                }
            }
            // HasPeripherals was just recomputed from audio, video or HID presence.
            if (_wcJoinBtnInfo.HasPeripherals)
            {
                if (!state.WCIsAvailable)
                {
                    // A reason other than NoPeripherals is treated as an HDMI sync block. It stops
                    // a live conference, and otherwise it only updates the info state.
                    if (state.WCUnavailableReason != PeripheralConferenceStatus.PeripheralBlockEnum.NoPeripherals)
                    {
                        if (WCFSMState == PresentationWCState.InConference)
                        {
                            Log.Error(Tag, $"{nameof(WCManager_Event_ConferencingStatus)}: hdmi turned off, stopping wc!");
                            WCStop();
                        }
                        else
                        {
                            _wcJoinBtnInfo.UpdateWCButtonAndInfo(InfoStateEnum.NoHDMISyncOut);
                        }
                    }
                    else
                    {
                        // With NoPeripherals as the reason, the devices are in use. If this client
                        // is the one acquiring or using them, the button stays active. Otherwise
                        // another user owns them.
                        switch (WCFSMState)
                        {
                            case PresentationWCState.StartingDevices:
                            case PresentationWCState.AcquiringDevices:
                                _wcJoinBtnInfo.UpdateWCButtonAndInfoNoInfoState(false, true);
                                break;
                            case PresentationWCState.InConference:
                                _wcJoinBtnInfo.UpdateWCButtonAndInfoNoInfoState(true, true);
                                break;
                            default:
                                _wcJoinBtnInfo.UpdateWCButtonAndInfo(InfoStateEnum.InConferenceNotOwner);
                                break;
                        }
                    }
                }
                else
                {
                    _wcJoinBtnInfo.UpdateWCButtonAndInfo(InfoStateEnum.NormalOperations);
                    // Peripherals are available, so the drivers are plugged, unless a close is in
                    // progress.
                    PlugAvDrivers();
                }
            }
            else
            {
                // With no peripherals, the spinner is hidden and the drivers are unplugged,
                // whatever the conferencing state.
                Spinner.IsVisible = false;
                _wcJoinBtnInfo.UpdateWCButtonAndInfo(InfoStateEnum.NoPeripherals);
                UnplugAvDrivers();
            }

            // IoC.Get results are used without null checks, unlike other lookups in this class.
            IoC.Get<SessionsViewModel>().UpdatePeripheralInfo(state);
            var vm = IoC.Get<WCInfoViewModel>();
            vm.Visibility_Camera = state.HasVideo ? Visibility.Visible : Visibility.Collapsed;
            vm.Visibility_Mic = state.HasAudio ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Skipped during teardown, so drivers are not plugged back while conferencing is being
        /// stopped for a disconnect or exit.
        /// </summary>
        private void PlugAvDrivers()
        {
            if (StoppingWCBeforeClose)
            {
                Log.Warn(Tag, $"{nameof(PlugAvDrivers)}: In disconnecting or closing state. NOT trying to plug drivers if necessary");
                return;
            }

            Log.Info(Tag, $"{nameof(PlugAvDrivers)}: Plugging drivers if necessary...");
            _shellViewModel.PlugAvDrivers(false);
        }

        private void UnplugAvDrivers()
        {
            Log.Info(Tag, $"{nameof(UnplugAvDrivers)} Unplugging drivers if necessary...");
            _shellViewModel.UnplugAvDrivers();
        }
        /// <summary>
        /// Toasts are dropped in Registering, StoppingDevices, ReleasingDevices and Disconnecting.
        /// Only errors outside those transitions, of the four listed types, reach the user.
        /// </summary>
        private void WCManager_ToastEvent(ToastEventType type)
        {
            Log.Info(Tag, $"{nameof(WCManager_ToastEvent)}: ToastEventType={type}");

            switch (WCFSMState)
            {
                case PresentationWCState.Registering:
                case PresentationWCState.StoppingDevices:
                case PresentationWCState.ReleasingDevices:
                case PresentationWCState.Disconnecting:
                    return;
            }

            switch (type)
            {
                case ToastEventType.WirelessConferencingError:
                    EventAggregator.Publish(new ToastEvent("toast.errorreport",
                            Properties.Resources.error_report_only));
                    break;
                case ToastEventType.WirelessConferencingAbortDueToHDMISyncBlocked:
                    EventAggregator.Publish(new ToastEvent("toast.errorreportandstopwc",
                            Properties.Resources.error_report_and_stop_wc));
                    break;
                case ToastEventType.WirelessConferencingStopFailed:
                    EventAggregator.Publish(new ToastEvent("toast.errorreportandrestartwc",
                            Properties.Resources.error_report_and_restart_wc));
                    break;
                case ToastEventType.WirelessConferencingStopProcessing:
                    EventAggregator.Publish(new ToastEvent("toast.stopprocesserror",
                            Properties.Resources.error_stop_process_error));
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// The argument is ignored: false is always passed.
        /// </summary>
        public void SetWCJoinButtionInfoExclusion(bool state)
        {
            _wcJoinBtnInfo.SetWCExclusionPressStartStop(false);
        }

        /// <summary>
        /// WCButtonSet calls this on every join-button update. It acts only when the checked state
        /// and _wcExclusions disagree, so repeated calls with the same state do nothing.
        /// </summary>
        public void WCButtonExclusionCheck()
        {
            Log.Info(Tag, $"{nameof(WCButtonExclusionCheck)}: WCButtonChecked={WCButtonChecked}, _wcExclusions={_wcExclusions}");

            if (WCButtonChecked)
            {
                if (!_wcExclusions)
                {
                    // exclusions weren't set, so set them and block the play button
                    Log.Info(Tag, $"{nameof(WCButtonExclusionCheck)}: turning on");

                    // Saves the pre-exclusion enable states so they can be restored when the
                    // conference button is released. The flag is set before the SetEnableState
                    // calls so they are forced to false.
                    SetWCExclusion(true);
                    _wcExclusions_SavedPlay = PlayPauseToggle.IsEnabled;
                    _wcExclusions_SavedStop = StopToggle.IsEnabled;
                    SetEnableState(ButtonVMTypes.PlayPauseToggle, false);
                    SetEnableState(ButtonVMTypes.StopToggle, false);
                    Log.Debug("PresDockSync", $"{nameof(WCButtonExclusionCheck)}: Stop enable = false");
                }
            }
            else
            {
                if (_wcExclusions)
                {
                    // unblock the play button
                    Log.Info(Tag, $"{nameof(WCButtonExclusionCheck)}: turning off");
                    // The flag is cleared before restoring, otherwise SetEnableState would still
                    // force false.
                    SetWCExclusion(false);
                    SetEnableState(ButtonVMTypes.PlayPauseToggle, _wcExclusions_SavedPlay);
                    SetEnableState(ButtonVMTypes.StopToggle, _wcExclusions_SavedStop);
                    Log.Debug("PresDockSync", $"{nameof(WCButtonExclusionCheck)}: Stop enable = {_wcExclusions_SavedStop}");
                }
            }
        }

        /// <summary>
        /// The single handler for every reply from the peripheral host. It advances WCFSMState,
        /// issues the second operation of a chained pair, and during a close goes on to Unregister.
        /// </summary>
        private void WCManager_Event_Peripherals(PeripheralOp POp,
                          int msgID,
                          List<PeripheralConferenceDevice> peripherals,
                          List<String> optionalErrors)
        {
            // Null and empty lists both count as no errors, because a null Count makes the
            // comparison false.
            bool hasErrors = (optionalErrors?.Count > 0);

            Log.Info(Tag, $"{nameof(WCManager_Event_Peripherals)}: state={WCFSMState} op={POp} hasErrors={hasErrors} stoppingWCBeforeClose={StoppingWCBeforeClose}");
            if (hasErrors)
            {
                Log.Error(Tag, $"{nameof(WCManager_Event_Peripherals)}.error  state: {WCFSMState} , op: {POp} , errors: {string.Join(" · ", optionalErrors)}");
            }

            switch (POp)
            {
                // Flow for the peripheral host: Register, then Start (acquire) followed by Start2
                // (start), then Stop followed by Stop2 (release), then Unregister. Each reply
                // checks that WCFSMState matches the expected stage.
                case PeripheralOp.RestartingPeripheralHost:     // doing restart sequence
                    // A host restart is treated as a new registration, so the spinner shows and
                    // the join button is disabled.
                    Spinner.IsVisible = true;
                    Spinner.Message = Properties.Resources.AM22_JBT_RestartPH;
                    WCFSMState = PresentationWCState.Registering;
                    _wcJoinBtnInfo.UpdateWCButtonAndInfoNoInfoState(false, false);
                    break;
                case PeripheralOp.RestartPeripheralHost:     // done with restart sequence
                    // The restart sequence is reset when it ends, whether or not it succeeded.
                    _shellViewModel.ResetRestartSequence();
                    if (hasErrors)
                    {
                        // A failed restart returns to Idle and asks the user to contact an
                        // administrator.
                        WCFSMState = PresentationWCState.Idle;
                        _wcJoinBtnInfo.UpdateWCButtonAndInfo(InfoStateEnum.ContactSystemAdmin);
                    }
                    else
                    {
                        WCFSMState = PresentationWCState.Registered;
                        _wcJoinBtnInfo.UpdateWCButtonAndInfo(InfoStateEnum.NormalOperations);
                    }
                    // If a close is pending, unregistering continues straight away and the spinner
                    // and driver plug are skipped.
                    if (StoppingWCBeforeClose)
                    {
                        if (_shellViewModel?.WCManager != null)
                        {
                            // not spinning
                            WCFSMState = PresentationWCState.UnRegistering;
                            // The null is cast so that the call binds to the overload that takes a
                            // device list.
                            _shellViewModel.WCManager.PeripheralOperation((List<PeripheralConferenceDevice>)null, PeripheralOp.Unregister);
                            break;
                        }
                    }
                    Spinner.IsVisible = false;
                    if (!hasErrors)
                    {
                        PlugAvDrivers();
                    }

                    break;
                case PeripheralOp.Register:
                    if (hasErrors)
                    {
                        Log.Error(Tag, $"{nameof(WCManager_Event_Peripherals)}: failed to register WC");
                        EventAggregator.Publish(new ToastEvent("toast.wirelessconference", Properties.Resources.AM22_JBT_Error_Configure));
                        WCFSMState = PresentationWCState.Idle;
                        _wcJoinBtnInfo.UpdateWCButtonAndInfo(InfoStateEnum.ContactSystemAdmin);
                    }
                    else
                    {
                        WCFSMState = PresentationWCState.Registered;
                        _wcJoinBtnInfo.UpdateWCButtonAndInfo(InfoStateEnum.NormalOperations);
                    }
                    break;
                case PeripheralOp.Unregister:
                    if ((hasErrors) || (WCFSMState != PresentationWCState.UnRegistering))
                    {
                        Log.Error(Tag, $"{nameof(WCManager_Event_Peripherals)}: failed to unregister");
                    }
                    // Set to UnRegistered whatever happened, so a failed unregister does not block
                    // closing.
                    WCFSMState = PresentationWCState.UnRegistered;

                    if (StoppingWCBeforeClose)
                    {
                        StoppingWCBeforeClose = false;

                        if (_shellViewModel != null)
                        {
                            if (_shellViewModel.WCManager != null)
                            {
                                // The handlers are removed only when the close completes, so
                                // replies during teardown still arrive here.
                                _shellViewModel.WCManager.Event_Peripherals -= WCManager_Event_Peripherals;

                                _shellViewModel.WCManager.Event_ConferencingStatus -= WCManager_Event_ConferencingStatus;

                                _shellViewModel.WCManager.ToastEvent -= WCManager_ToastEvent;
                            }
                            Log.Info(Tag, $"{nameof(WCManager_Event_Peripherals)}: _shellViewModel.WaitForWCClosing={_shellViewModel.WaitForWCClosingState}");
                            // After teardown, the shell is told how to proceed: delayed cleanup,
                            // window close, or a plain disconnect.
                            switch (_shellViewModel.WaitForWCClosingState)
                            {
                                case ShellViewModel.WaitForClosingState.WaitForCleanup:
                                    _shellViewModel.CleanupSenderDelayed();
                                    break;
                                case ShellViewModel.WaitForClosingState.WaitForClose:
                                    _shellViewModel.TryClose();
                                    break;
                                default:
                                    EventAggregator.Publish(new SenderEvent(SenderActionType.Disconnect));
                                    break;
                            }
                        }
                    }

                    // The Dock info state and the hidden spinner apply after every unregister,
                    // whether or not a close was pending.
                    _wcJoinBtnInfo.UpdateWCButtonAndInfo(InfoStateEnum.Dock);
                    Spinner.IsVisible = false;
                    break;
                case PeripheralOp.Start:
                    // A failure or an out-of-order reply forces a peripheral host restart instead
                    // of continuing to Start2.
                    if ((hasErrors) || (WCFSMState != PresentationWCState.AcquiringDevices))
                    {
                        Log.Error(Tag, $"{nameof(WCManager_Event_Peripherals)}: failed to acquire AV devices");
                        EventAggregator.Publish(new ToastEvent("toast.wirelessconference", Properties.Resources.AM22_JBT_Error_ConfStart));
                        // WCFSMState is left unchanged here, and the chain does not go on to
                        // Start2.
                        _shellViewModel.ForcePeripheralHostRestart();
                    }
                    else
                    {
                        _shellViewModel.ResetRestartSequence();
                        WCFSMState = PresentationWCState.StartingDevices;
                        // Start2 is requested only after Start succeeded in AcquiringDevices.
                        _shellViewModel.WCManager.PeripheralOperation(null, PeripheralOp.Start2);
                    }
                    break;
                case PeripheralOp.Start2:
                    if ((hasErrors) || (WCFSMState != PresentationWCState.StartingDevices))
                    {
                        Log.Error(Tag, $"{nameof(WCManager_Event_Peripherals)}: failed to start AV devices");
                        EventAggregator.Publish(new ToastEvent("toast.wirelessconference", Properties.Resources.AM22_JBT_Error_ConfStart));
                        _shellViewModel.ForcePeripheralHostRestart();
                    }
                    else
                    {
                        // The spinner stays up until the conferencing app reports setup complete
                        // or timed out.
                        if (_conferencingAppSetupComplete)
                        {
                            Spinner.IsVisible = false;
                        }
                        else
                        {
                            Log.Warn(Tag, "Could not remove spinner. Conferencing app setup is incomplete.");
                        }
                        // The join button becomes a stop button once devices are running, whether
                        // or not the spinner was hidden.
                        WCFSMState = PresentationWCState.InConference;
                        _wcJoinBtnInfo.UpdateWCButtonAndInfoNoInfoState(true, true);
                    }
                    break;
                case PeripheralOp.Stop:
                    if ((hasErrors) || (WCFSMState != PresentationWCState.StoppingDevices))
                    {
                        Log.Error(Tag, $"{nameof(WCManager_Event_Peripherals)}: error stopping AV devices");
                    }

                    // Continues to Stop2 even after an error, so devices are still released.
                    WCFSMState = PresentationWCState.ReleasingDevices;
                    _shellViewModel.WCManager.PeripheralOperation(null, PeripheralOp.Stop2);
                    break;
                case PeripheralOp.Stop2:
                    if ((hasErrors) || (WCFSMState != PresentationWCState.ReleasingDevices))
                    {
                        Log.Error(Tag, $"{nameof(WCManager_Event_Peripherals)}: error releasing AV devices");
                    }
                    // During a close, devices released here lead straight to Unregister. The
                    // spinner and the performance marker are skipped.
                    if (StoppingWCBeforeClose)
                    {
                        if (_shellViewModel?.WCManager != null)
                        {
                            // not spinning
                            WCFSMState = PresentationWCState.UnRegistering;
                            _shellViewModel.WCManager.PeripheralOperation((List<PeripheralConferenceDevice>)null, PeripheralOp.Unregister);
                            break;
                        }
                    }
                    Spinner.IsVisible = false;
                    AMPerformanceAnalyzerClient.SetPerfEvent("StartButtonEnabledForUser");
                    Log.Highlight(Tag, "##StartButtonEnabledUser##");

                    // Back to Registered, so a new join can start.
                    WCFSMState = PresentationWCState.Registered;
                    _wcJoinBtnInfo.UpdateWCButtonAndInfo(InfoStateEnum.NormalOperations);

                    break;
                case PeripheralOp.ConfirmDeviceMismatchYes:
                    // The spinner is hidden for both outcomes. Only a clean reply while
                    // NeedsReconnect is the permanent state resets the helper.
                    Spinner.IsVisible = false;
                    if (hasErrors)
                    {
                        EventAggregator.Publish(new ToastEvent("toast.wirelessconference", Properties.Resources.AM22_JBT_Error_ConfPlug));
                        WCFSMState = PresentationWCState.Idle;
                        _wcJoinBtnInfo.UpdateWCButtonAndInfo(InfoStateEnum.NeedsReconnect);
                    }
                    else
                    {
                        // A clean reconnect clears the permanent NeedsReconnect state.
                        if (_wcJoinBtnInfo.PermStop == InfoStateEnum.NeedsReconnect)
                        {
                            _wcJoinBtnInfo.Reset(true);
                            _wcJoinBtnInfo.UpdateWCButtonAndInfo(InfoStateEnum.NormalOperations);
                        }
                    }

                    break;
                // These operations need no state change in this view model.
                case PeripheralOp.ConfirmDeviceMismatchNo:
                case PeripheralOp.Initialize:
                case PeripheralOp.Deinitialize:
                case PeripheralOp.Shutdown:
                case PeripheralOp.Shutdown2:
                    break;
            }
        }

        /// <summary>
        /// StopWCBeforeDisonnectOrExit sets it. InitiateWCConnect clears it, and so does a
        /// completed Unregister. While it is true, replies route toward Unregister and driver
        /// plugging is skipped.
        /// </summary>
        public bool StoppingWCBeforeClose { get; private set; } = false;

        /// <summary>
        /// Logs on every call. All states outside the three setup states return false.
        /// </summary>
        public bool InWCStartingState()
        {
            Log.Info(Tag, $"{nameof(InWCStartingState)}: current state={WCFSMState}");
            bool result = false;
            switch (WCFSMState)
            {
                case PresentationWCState.Registering:
                case PresentationWCState.StartingDevices:
                case PresentationWCState.AcquiringDevices:
                    result = true;
                    break;
                default:
                    result = false;
                    break;
            }
            return result;
        }

        #region public void OnJoinPressed()
        /// <summary>
        /// Acts on the checked value as it stands when called. CheckForReturnActions flips that
        /// value before calling.
        /// </summary>
        public void OnJoinPressed()
        {
            Log.Info(Tag, $"{nameof(OnJoinPressed)}: starting");

            // Join is ignored while a play request is in flight, between PlaySender and its
            // completion or failure.
            if (!_wcExclusions_WC_BlockWC)
            {
                if (WCButtonChecked)
                {
                    WCStart();

                }
                else
                {
                    WCStop();
                }
            }
        }
        #endregion

        #region progress control
        internal void ConferencingAppSetupStarting()
        {
            var d = Dispatcher;
            if (d.CheckAccess() == false)
            {
                // Each progress callback marshals itself onto the UI thread, because it can be
                // called from other threads.
                d.BeginInvoke((System.Action)this.ConferencingAppSetupStarting);
                return;
            }

            Log.Info(Tag, "app.conferencing.setup.starting");
            _conferencingAppSetupComplete = false;
        }

        /// <summary>
        /// Marshals itself like ConferencingAppSetupStarting. It then fetches the spinner again and
        /// hides it, whatever the conferencing state.
        /// </summary>
        internal void ConferencingAppSetupComplete()
        {
            var d = Dispatcher;
            if (d.CheckAccess() == false)
            {
                d.BeginInvoke((System.Action)this.ConferencingAppSetupComplete);
                return;
            }
            Log.Info(Tag, "app.conferencing.setup.complete");
            Spinner = IoC.Get<SpinnerViewModel>();
            _conferencingAppSetupComplete = true;
            Spinner.IsVisible = false;
            AMPerformanceAnalyzerClient.SetPerfEvent("StopButtonEnabledForUser");
            Log.Highlight(Tag, "##StopButtonEnabledUser##");
        }

        /// <summary>
        /// Marshals itself the same way as the other progress callbacks before touching the
        /// spinner.
        /// </summary>
        internal void ConferencingAppSetupTimedOut()
        {
            var d = Dispatcher;
            if (d.CheckAccess() == false)
            {
                d.BeginInvoke((System.Action)this.ConferencingAppSetupTimedOut);
                return;
            }
            Log.Info(Tag, "app.conferencing.setup.timed-out");
            // A timeout counts as complete so Start2 may hide the spinner.
            _conferencingAppSetupComplete = true;
            Spinner.IsVisible = false;
        }
        #endregion progress control

        #region wireless Conferencing related

        /// <summary>
        /// Shows the start spinner and asks the host to acquire devices with the runtime settings.
        /// The Start reply in WCManager_Event_Peripherals expects the state to be AcquiringDevices.
        /// </summary>
        private void WCStart()
        {
            AMPerformanceAnalyzerClient.SetPerfEvent("WCStarButtonPressed");
            Log.Highlight(Tag, "##StartButtonPressedWC##");

            Spinner.Message = Properties.Resources.AM22_JBT_Start;
            Spinner.IsVisible = true;
            Log.Info(Tag, "WCStart: starting wc");

            _shellViewModel.ResetRestartSequence();
            WCFSMState = PresentationWCState.AcquiringDevices;

            var rs = IoC.Get<Settings>().RuntimeSettings;
            _shellViewModel.WCManager.PeripheralOperation(
                null,
                PeripheralOp.Start,
                rs);
        }

        /// <summary>
        /// Moves from any state to StoppingDevices, setup stages included. The Stop reply then
        /// continues to Stop2 whether or not it reports errors.
        /// </summary>
        private void WCStop()
        {
            AMPerformanceAnalyzerClient.SetPerfEvent("WCStopButtonPressed");
            Log.Highlight(Tag, "##StopButtonPressedWC##");

            // buttons are already disabled
            Spinner.Message = Properties.Resources.AM22_JBT_Stop;
            Spinner.IsVisible = true;
            Log.Info(Tag, "WCStop: stopping wc");

            WCFSMState = PresentationWCState.StoppingDevices;
            _shellViewModel.WCManager.PeripheralOperation(null, PeripheralOp.Stop);
        }

        public PeripheralOp StopWCForLockScreen()
        {
            Log.Info(Tag, $"{nameof(StopWCForLockScreen)}: starting WCFSMState={WCFSMState}");

            // Nothing means no action. ConfirmDeviceMismatchNo during setup tells the caller to
            // restart the host. Only the in-conference case changes WCFSMState.
            PeripheralOp result = PeripheralOp.Nothing;

            if (WCFSMState == PresentationWCState.InConference)
            {
                Log.Info(Tag, "StopWCForLockScreen: stopping wc for lock screen");
                // Unlike WCStop, no peripheral operation is sent here. Only the returned value
                // says that Stop is needed.
                WCFSMState = PresentationWCState.StoppingDevices;
                result = PeripheralOp.Stop;
            }
            else if ((WCFSMState == PresentationWCState.AcquiringDevices) ||
                        (WCFSMState == PresentationWCState.StartingDevices))
            {
                Log.Info(Tag, "StopWCForLockScreen: restarting wc host for lock screen during setup");
                result = PeripheralOp.ConfirmDeviceMismatchNo;
            }

            return result;
        }
        /// <summary>
        /// Returns true only when teardown started. Peripheral events then drive the close through
        /// Unregister.
        /// </summary>
        public bool StopWCBeforeDisonnectOrExit()
        {
            Log.Info(Tag + "." + nameof(StopWCBeforeDisonnectOrExit), "starting WCFSMState={0}", WCFSMState);

            // Without a WCManager nothing starts, and the current value of the flag is returned.
            if (_shellViewModel?.WCManager != null)
            {
                switch (WCFSMState)
                {
                    case PresentationWCState.InConference:
                        StoppingWCBeforeClose = true;
                        Spinner.Message = Properties.Resources.AM22_JBT_Stop;
                        Spinner.IsVisible = true;
                        Log.Highlight(Tag + "." + nameof(StopWCBeforeDisonnectOrExit), "stopping wc for exit");
                        WCFSMState = PresentationWCState.StoppingDevices;
                        _shellViewModel.WCManager.PeripheralOperation(null, PeripheralOp.Stop);
                        break;
                    // During acquire, Stop is skipped and the flow goes straight to releasing.
                    case PresentationWCState.AcquiringDevices:
                        StoppingWCBeforeClose = true;
                        Log.Highlight(Tag + "." + nameof(StopWCBeforeDisonnectOrExit), "releasing wc for exit");
                        WCFSMState = PresentationWCState.ReleasingDevices;
                        _shellViewModel.WCManager.PeripheralOperation(null, PeripheralOp.Stop2);
                        break;
                    // Devices are not held while only registered, so teardown goes straight to
                    // Unregister.
                    case PresentationWCState.Registered:
                        StoppingWCBeforeClose = true;
                        Spinner.Message = Properties.Resources.AM22_JBT_Stop;
                        Spinner.IsVisible = true;
                        Log.Highlight(Tag + "." + nameof(StopWCBeforeDisonnectOrExit), "unregistering wc for exit");
                        WCFSMState = PresentationWCState.UnRegistering;
                        _shellViewModel.WCManager.PeripheralOperation(null, PeripheralOp.Unregister);
                        break;
                    // Other states, StartingDevices among them, start no teardown here. The method
                    // then returns the flag's existing value.
                    default:
                        Log.Warn(Tag + "." + nameof(StopWCBeforeDisonnectOrExit), "ignoring WCFSMState={0}", WCFSMState);
                        break;
                }
            }

            return StoppingWCBeforeClose;
        }
        #endregion wireless Conferencing related

        #region Info State
        /// <summary>
        /// Applies one join-button update: the checked and enabled flags, the exclusions, the info
        /// state, tooltips and icon brush. At the end it moves focus back to the main window.
        /// </summary>
        public void WCButtonSet(bool buttonIsInStop, bool buttonIsEnabled, InfoStateEnum infoState)
        {
            Log.Info(Tag, $"{nameof(WCButtonSet)}: buttonIsInStop={buttonIsInStop}, buttonIsEnabled={buttonIsEnabled}, infoState={infoState}");

            WCButtonChecked = buttonIsInStop;
            WCButtonEnabled = buttonIsEnabled;
            // Bitwise & on bools evaluates both sides. The result is the same as &&.
            if (WCButtonEnabled & buttonIsInStop)
            {
                AMPerformanceAnalyzerClient.SetPerfEvent("StartButtonEnabled");
                Log.Highlight(Tag, "##StopButtonEnabled##");
            }
            // Runs after WCButtonChecked is assigned, so the exclusion follows the new checked
            // value.
            WCButtonExclusionCheck();
            WCInfoState = infoState;
            // The info panel is closed unless the state is normal with the button disabled.
            if ((infoState != InfoStateEnum.NormalOperations) || WCButtonEnabled)
            {
                WCInfoViewModel infoVM = IoC.Get<WCInfoViewModel>();
                if (infoVM != null)
                    infoVM.ForceClose();
            }
            // Invalid has no case here, so the tooltips and brush keep their previous values.
            switch (WCInfoState)
            {
                case InfoStateEnum.NormalOperations:
                    ToolTip_Info = Properties.Resources.AM22_WC_ToolTip_Info_Additional;
                    ToolTip_WCButton = Properties.Resources.AM22_WC_ToolTip_StartStop;
                    IconBrush = (SolidColorBrush)Application.Current.FindResource("AM22_TextForegroundBrush");
                    break;
                case InfoStateEnum.NoWCInstall:
                case InfoStateEnum.ContactSystemAdmin:
                case InfoStateEnum.MinVerNotMet:
                case InfoStateEnum.NeedsReconnect:
                    ToolTip_Info = Properties.Resources.AM22_WC_ToolTip_Info_Additional_Error;
                    ToolTip_WCButton = string.Empty;
                    IconBrush = (SolidColorBrush)Application.Current.FindResource("AM22_RedBrush");
                    break;
                case InfoStateEnum.NoHDMISyncOut:
                    ToolTip_Info = Properties.Resources.AM22_WC_ToolTip_Info_NoHDMISyncOut;
                    ToolTip_WCButton = string.Empty;
                    IconBrush = (SolidColorBrush)Application.Current.FindResource("AM22_OrangeBrush");
                    break;
                case InfoStateEnum.InConferenceNotOwner:
                    ToolTip_Info = Properties.Resources.AM22_WC_ToolTip_Info_InUse;
                    ToolTip_WCButton = string.Empty;
                    IconBrush = (SolidColorBrush)Application.Current.FindResource("AM22_OrangeBrush");
                    break;
                case InfoStateEnum.NoPeripherals:
                    ToolTip_Info = Properties.Resources.AM22_WC_ToolTip_Error_NoPeripherals;
                    ToolTip_WCButton = string.Empty;
                    IconBrush = (SolidColorBrush)Application.Current.FindResource("AM22_OrangeBrush");
                    break;
                case InfoStateEnum.Dock:
                    ToolTip_Info = Properties.Resources.AM22_WC_ToolTip_Error_DockError;
                    ToolTip_WCButton = string.Empty;
                    IconBrush = (SolidColorBrush)Application.Current.FindResource("AM22_OrangeBrush");
                    break;
            }
            // Invoke blocks the caller until focus is set on the UI thread.
            Dispatcher.Invoke(() => {
                try
                {
                    Application.Current.MainWindow?.Focus();
                }
                catch (Exception ex)
                {
                    Log.Error(Tag, $"{nameof(WCButtonSet)}: exception={ex}");
                }
            });
        }
        #endregion

    }
}
