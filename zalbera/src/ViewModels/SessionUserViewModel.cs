/*
 * Presents one participant of a sharing session as a tile. The constructor builds a device panel
 * and four icon toggles (stop/dock, min/max, mute, disconnect). UpdateStates turns a
 * SourceUserState into the toggles' visibility, enabled and selected flags, plus the title and
 * name text. UpdateStates works in three passes whose order matters: capabilities decide which
 * controls are supported and enabled, delegation request statuses then override several
 * visibilities, and feature states finally set which toggles are selected. IsValidSession gates
 * all three passes, and ReportStatus is an empty hook that subclasses override to react to request
 * status arrays.
 */
using Crestron.Zalbera.Canvas.messaging.data;
using Crestron.Zalbera.Common.Impl;

using Caliburn.Micro;

using zalbera.utilities;
using zalbera.utilities.controls;
using zalbera.utilities.controls.buttons;
using zalbera.utilities.controls.misc;
using zalbera.Events;
using SourceRequestStatus = Crestron.Zalbera.Canvas.messaging.data.SourceRequestStatus;

using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Logger = Crestron.Zalbera.Common.Impl.Logger;

namespace zalbera.ViewModels
{
    /// <summary>
    /// Base view model for a session participant. SessionUserViewModelYou derives from it for the
    /// local user, reusing the toggles and properties but replacing UpdateStates and ReportStatus.
    /// </summary>
    public class SessionUserViewModel : ItemViewModel
    {
        /// <summary>
        /// Starts with the presenter title; UpdateStates switches it between presenter and in-dock
        /// text based on the stream feature.
        /// </summary>
        private string _titleText = Properties.Resources.AM22_TitleText_Presenter;
        /// <summary>
        /// Placeholder shown until the first UpdateStates copies CanvasUserName into FriendlyName.
        /// </summary>
        private string _friendlyName = "This space for rent";
        private Visibility _youVisibility = Visibility.Collapsed;

        /// <summary>
        /// Log tag for this class; the instance field _tag carries it to every Logger call in
        /// UpdateStates.
        /// </summary>
        private const string Tag = "zalbera.ViewModels.SessionUserViewModel";
        private string _tag = Tag;

        private DeviceStackPanelViewModel _devicesStackPanel;
        private Visibility _dockSpinnerVisibility = Visibility.Hidden;
        private Visibility _delegationDeniedVisibility = Visibility.Hidden;

        private SelectButtonViewModel _stopToggle;
        private SelectButtonViewModel _minMaxToggle;
        private SelectButtonViewModel _muteToggle;
        private SelectButtonViewModel _disconnectToggle;

        /// <summary>
        /// Resolved once from the Caliburn.Micro IoC container when the type is first initialised,
        /// and shared by every instance and subclass.
        /// </summary>
        protected static IEventAggregator _eventAggregator = IoC.Get<IEventAggregator>();
        /// <summary>
        /// Last state passed to UpdateStates. The constructor does not store its sourceSource
        /// argument, so this stays null until the first update.
        /// </summary>
        protected SourceUserState _sourceSource;

        private bool _showVolumeControl;

        private Dispatcher _dispatcher;

        /// <summary>
        /// UpdateStates writes the visibilities of the four toggles; until then they hold Visible,
        /// the default value of Visibility.
        /// </summary>
        private Visibility _stopVisibility;
        private Visibility _minMaxVisibility;
        private Visibility _muteVisibility;
        private Visibility _disconnectVisibility;

        public DeviceStackPanelViewModel DevicesStackPanel
        {
            get => _devicesStackPanel;
            set => UpdateReference(ref _devicesStackPanel, value);
        }

        public Visibility DockSpinnerVisibility
        {
            get => _dockSpinnerVisibility; 
            protected set => UpdateProperty(ref _dockSpinnerVisibility, value);
        }
    
        public Visibility DelegationDeniedVisibility
        {
            get => _delegationDeniedVisibility;
            protected set => UpdateProperty(ref _delegationDeniedVisibility, value);
        }

        public Visibility StopVisibility
        {
            get => _stopVisibility;
            protected set => UpdateProperty(ref _stopVisibility, value);
        }
        public Visibility MinMaxVisibility
        {
            get => _minMaxVisibility;
            protected set => UpdateProperty(ref _minMaxVisibility, value);
        }
        public Visibility MuteVisibility
        {
            get => _muteVisibility;
            protected set => UpdateProperty(ref _muteVisibility, value);
        }
        public Visibility DisconnectVisibility
        {
            get => _disconnectVisibility;
            protected set => UpdateProperty(ref _disconnectVisibility, value);
        }
        /// <summary>
        /// Fixed by the constructor: false here, true in SessionUserViewModelYou.
        /// </summary>
        public bool IsSelf { get; protected set; }

        public bool ShowVolumeControl
        {
            get { return _showVolumeControl; }
            set { UpdateProperty(ref _showVolumeControl, value); }
        }

        public Visibility YouVisibility
        {
            get => _youVisibility; 
            set => UpdateProperty(ref _youVisibility, value);
        }

        public string TitleText
        {
            get => _titleText;
            set => UpdateReference(ref _titleText, value);
        }
        public string FriendlyName
        {
            get => _friendlyName;
            set => UpdateReference(ref _friendlyName, value);
        }

        public SourceUserState SourceSource => _sourceSource;

        public SelectButtonViewModel StopToggle
        {
            get => _stopToggle;
            set => UpdateReference(ref _stopToggle, value);
        }
        public SelectButtonViewModel MinMaxToggle
        {
            get => _minMaxToggle;
            set => UpdateReference(ref _minMaxToggle, value);
        }
        public SelectButtonViewModel MuteToggle
        {
            get => _muteToggle;
            set => UpdateReference(ref _muteToggle, value);
        }

        public SelectButtonViewModel DisconnectToggle
        {
            get => _disconnectToggle;
            set => UpdateReference(ref _disconnectToggle, value);
        }

        /// <summary>
        /// Builds the controls only; no state is applied until UpdateStates is called.
        /// Application.Current.FindResource throws when the brush key is absent, so that key must
        /// exist in the application's resources.
        /// </summary>
        public SessionUserViewModel(Dispatcher dispatcher, SourceUserState sourceSource)
        {
            _dispatcher = dispatcher;

            DevicesStackPanel = new DeviceStackPanelViewModel
            {
                FillColorBrush = (SolidColorBrush)Application.Current.FindResource("AM22_WCPeripheralBrush")
            };

            // Unselected shows the dock icon and selected shows the play icon, so a paused stream
            // (toggle selected) offers play.
            StopToggle = new SelectButtonViewModel
            {
                UnselectedIcon = AppResources.GetAppResource("AM22_PresentingDockGeometry", Geometry.Empty),
                SelectedIcon = AppResources.GetAppResource("AM22_PresentingPlayGeometry", Geometry.Empty),
                ShowText = false
            };
            // Selected (full screen) shows the minimise icon capped at 14 by 14; unselected shows
            // the maximise icon capped at 35 by 35.
            MinMaxToggle = new SelectButtonViewModel
            {
                UnselectedIcon = AppResources.GetAppResource("AM22_PresentingMaxScreenGeometry", Geometry.Empty),
                SelectedIcon = AppResources.GetAppResource("AM22_PresentMinScreenGeometry", Geometry.Empty),
                ShowText = false,
                IconMaxHeightSelected = 14,
                IconMaxWidthSelected = 14,
                IconMaxHeightUnselected = 35,
                IconMaxWidthUnselected = 35,
            };
            MuteToggle = new SelectButtonViewModel
            {
                UnselectedIcon = AppResources.GetAppResource("AM22_PresentingMuteGeometry", Geometry.Empty),
                SelectedIcon = AppResources.GetAppResource("AM22_PresentingUnmuteGeometry", Geometry.Empty),
                ShowText = false
            };
            // Uses the same icon for both states, so selection never changes its look.
            DisconnectToggle = new SelectButtonViewModel
            {
                UnselectedIcon = AppResources.GetAppResource("AM22_PresentingDisconnectGeometry", Geometry.Empty),
                SelectedIcon = AppResources.GetAppResource("AM22_PresentingDisconnectGeometry", Geometry.Empty),
                ShowText = false
            };

            IsSelf = false;
            YouVisibility = Visibility.Collapsed;

            // Min/max and disconnect start enabled; stop and mute get IsEnabled only from
            // UpdateStates.
            MinMaxToggle.IsEnabled = true;
            DisconnectToggle.IsEnabled = true;
        }

        public virtual void UpdateStates(SourceUserState sourceSource)
        {
            // The name and stored state are updated before the validity check. A state with an
            // empty FeatureStates array therefore still refreshes FriendlyName and SourceSource,
            // while every control keeps its previous values.
            FriendlyName = sourceSource.CanvasUserName;
            _sourceSource = sourceSource;

            if (IsValidSession(sourceSource))
            {
                var supportStopToggle = false;
                var supportMute = false;
                var enabledDockPlay = false;
                var enabledMute = false;

                // Disconnect and MinMax take the values of the last matching capability, while
                // dock and mute capabilities are OR-ed. For example, DockPresent unsupported plus
                // DockPlay supported gives supportStopToggle true and a visible stop toggle.
                foreach (var capability in sourceSource.SourceCapabilities)
                {
                    switch (capability.Capability)
                    {
                        case SourceCapabilityType.Disconnect:
                            DisconnectToggle.IsEnabled = capability.IsEnabled;
                            DisconnectVisibility = capability.IsSupported ? Visibility.Visible : Visibility.Hidden;
                            break;
                        case SourceCapabilityType.DockPresent:
                        case SourceCapabilityType.DockPlay:
                            enabledDockPlay = enabledDockPlay || capability.IsEnabled;
                            supportStopToggle = supportStopToggle || capability.IsSupported;
                            break;
                        case SourceCapabilityType.MinMax:
                            MinMaxToggle.IsEnabled = capability.IsEnabled;
                            MinMaxVisibility = capability.IsSupported ? Visibility.Visible : Visibility.Hidden;
                            break;
                        case SourceCapabilityType.WCUserMute:
                        case SourceCapabilityType.MasterMute:
                        case SourceCapabilityType.AudioMute:
                            enabledMute = enabledMute || capability.IsEnabled;
                            supportMute = supportMute || capability.IsSupported;
                            break;
                    }
                }

                // Applied after the loop so that one combined result is written for the mute and
                // stop groups, even when a group lists several capabilities.
                MuteVisibility = supportMute ? Visibility.Visible : Visibility.Hidden;
                StopVisibility = supportStopToggle ? Visibility.Visible : Visibility.Hidden;

                StopToggle.IsEnabled = enabledDockPlay;
                MuteToggle.IsEnabled = enabledMute;

                // Runs after the capability pass and overrides the stop, min/max and mute
                // visibilities just set. Only EDelegateSession requests count, and when there are
                // several such requests the last one decides.
                foreach (var request in sourceSource.SourceRequestStatus)
                {
                    var requestType = request.RequestType;
                    if (requestType != RequestType.EDelegateSession)
                    {
                        continue;
                    }

                    switch (request.ToDelegationState())
                    {
                        // Denied hides the spinner and the stop, min/max and mute toggles and
                        // shows the denied notice; disconnect visibility is left as the
                        // capabilities set it.
                        case SourceRequestStatus.DelegationRequestState.Denied:
                            Logger.Log.Info(_tag, $"UpdateStates.RequestStatus -- Got Denied state");

                            DockSpinnerVisibility = Visibility.Hidden;
                            StopVisibility = Visibility.Hidden;
                            MinMaxVisibility = Visibility.Hidden;
                            MuteVisibility = Visibility.Hidden;
                            DelegationDeniedVisibility = Visibility.Visible;
                            break;
                        // Idle shows stop, min/max and mute regardless of what the capabilities
                        // said.
                        case SourceRequestStatus.DelegationRequestState.Idle:
                            Logger.Log.Info(_tag, $"UpdateStates.RequestStatus -- Got Idle state");

                            DockSpinnerVisibility = Visibility.Hidden;
                            StopVisibility = Visibility.Visible;
                            MinMaxVisibility = Visibility.Visible;
                            MuteVisibility = Visibility.Visible;
                            DelegationDeniedVisibility = Visibility.Hidden;
                            break;
                        // While delegation is in progress the spinner replaces the stop toggle;
                        // min/max and mute stay visible.
                        case SourceRequestStatus.DelegationRequestState.InProgress:
                            Logger.Log.Info(_tag, $"UpdateStates.RequestStatus -- Got InProgress state");

                            DockSpinnerVisibility = Visibility.Visible;
                            StopVisibility = Visibility.Hidden;
                            MinMaxVisibility = Visibility.Visible;
                            MuteVisibility = Visibility.Visible;
                            DelegationDeniedVisibility = Visibility.Hidden;
                            break;
                        // Other states are only logged and leave every visibility untouched.
                        default:
                            Logger.Log.Error(_tag, $"UpdateStates.RequestStatus -- Got invalid state");
                            break;
                    }
                }

                // Last pass: feature states choose toggle selection, independent of the visibility
                // and enabled flags.
                foreach (var feature in sourceSource.FeatureStates)
                {
                    var featureType = feature.FeatureType.FeatureType;
                    switch (featureType)
                    {
                        case FeatureType.Stream:
                            // FeatureKey is compared with the enum member name. STREAM_START
                            // deselects stop and shows the presenter title, STREAM_PAUSE selects
                            // it and shows the in-dock title, and any other key changes nothing.
                            if (feature.FeatureKey.Equals(StreamingKeys.STREAM_START.ToString()))
                            {
                                StopToggle.IsSelected = false;
                                TitleText = Properties.Resources.AM22_TitleText_Presenter;
                            }
                            if (feature.FeatureKey.Equals(StreamingKeys.STREAM_PAUSE.ToString()))
                            {
                                StopToggle.IsSelected = true;
                                TitleText = Properties.Resources.AM22_TitleText_InDock;
                            }
                            break;

                        case FeatureType.MuteAll:
                            // MUTE_ON selects the mute toggle and MUTE_OFF clears it; other keys
                            // leave it unchanged.
                            if (feature.FeatureKey.Equals(MuteKeys.MUTE_OFF.ToString()))
                                MuteToggle.IsSelected = false;
                            if (feature.FeatureKey.Equals(MuteKeys.MUTE_ON.ToString()))
                                MuteToggle.IsSelected = true;
                            break;

                        case FeatureType.ClientStream:
                            // A key that fails TryParse is logged and skipped; parsed values other
                            // than the two fullscreen keys are ignored.
                            if (!System.Enum.TryParse<SupplementalKeys>(feature.FeatureKey, out var key))
                                Logger.Log.Error(_tag, $"UpdateStates -- Cannot handle Unknown enumeration: ['{feature.FeatureKey}']");
                            else
                            {
                                switch (key)
                                {
                                    case SupplementalKeys.FULLSCREEN_OFF:
                                        MinMaxToggle.IsSelected = false;
                                        break;
                                    case SupplementalKeys.FULLSCREEN_ON:
                                        MinMaxToggle.IsSelected = true;
                                        break;
                                }
                            }

                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// A state counts as valid only when it is non-null and has at least one feature state;
        /// capabilities and request statuses are not checked. FeatureStates itself must not be
        /// null.
        /// </summary>
        public static bool IsValidSession(SourceUserState sourceSource)
        {
            return sourceSource != null && sourceSource.FeatureStates.Length > 0;
        }

        /// <summary>
        /// Does nothing in this class; SessionUserViewModelYou overrides it to publish a
        /// CanvasStatusEvent.
        /// </summary>
        public virtual void ReportStatus(SourceRequestStatus[] args)
        {

        }
    }
}
