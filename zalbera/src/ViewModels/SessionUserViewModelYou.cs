/*
 * Specialises the session tile for the local user: the constructor marks the tile as self and
 * shows the "you" marker. UpdateStates applies capabilities and feature states but skips the
 * base's delegation-status pass, and ReportStatus turns delegation request statuses into a
 * CanvasStatusEvent on the event aggregator. The stop toggle's enabled flag follows WCExclusion,
 * which both UpdateStates and the WCExclusion setter apply.
 */
using System.Linq;
using System.Windows;
using System.Windows.Threading;

using Caliburn.Micro;

using zalbera.utilities;
using zalbera.Events;

using Crestron.Zalbera.Canvas.messaging.data;
using SourceRequestStatus = Crestron.Zalbera.Canvas.messaging.data.SourceRequestStatus;
using Crestron.Zalbera.Common.Impl;
using Logger = Crestron.Zalbera.Common.Impl.Logger;

namespace zalbera.ViewModels
{
    public class SessionUserViewModelYou : SessionUserViewModel
    {
        private bool _wcExclusion;
        protected IEventAggregator EventAggregator { get; set; }

        /// <summary>
        /// Setting this also enables or disables the stop toggle at once, without waiting for the
        /// next UpdateStates; true disables it.
        /// </summary>
        public bool WCExclusion
        {
            get => _wcExclusion;
            set {
                _wcExclusion = value;
                StopToggle.IsEnabled = !value;
            }
        }

        /// <summary>
        /// Separate from the base class's private tag, so log lines from this override name this
        /// class.
        /// </summary>
        private string _tag = "zalbera.ViewModels.SessionUserViewModelYou";

        public SessionUserViewModelYou(Dispatcher dispatcher, SourceUserState sourceSource) : base(dispatcher, sourceSource)
        {
            IsSelf = true;
            YouVisibility = Visibility.Visible;

            // Resolved per instance; ReportStatus publishes through this property rather than the
            // base's static field.
            EventAggregator = IoC.Get<IEventAggregator>();
        }

        /// <summary>
        /// Unlike the base, this returns early on an invalid session after updating the name and
        /// stored state. It never reads SourceRequestStatus, so the spinner and denied notice are
        /// not changed here.
        /// </summary>
        public override void UpdateStates(SourceUserState sourceSource)
        {
            FriendlyName = sourceSource.CanvasUserName;
            _sourceSource = sourceSource;

            if (!IsValidSession(sourceSource))
            {
                return;
            }

            var supportStopToggle = false;
            var supportMute = false;
            var enabledMute = false;

            foreach (var capability in sourceSource.SourceCapabilities)
            {
                switch (capability.Capability)
                {
                    case SourceCapabilityType.Disconnect:
                        DisconnectToggle.IsEnabled = capability.IsEnabled;
                        DisconnectVisibility = capability.IsSupported ? Visibility.Visible : Visibility.Hidden;
                        break;
                    // Dock capabilities only contribute support; their IsEnabled is ignored
                    // because the stop toggle's enabled state comes from WCExclusion.
                    case SourceCapabilityType.DockPresent:
                    case SourceCapabilityType.DockPlay:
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

            MuteVisibility = supportMute ? Visibility.Visible : Visibility.Hidden;
            StopVisibility = supportStopToggle ? Visibility.Visible : Visibility.Hidden;

            // With WCExclusion false, the stop toggle is enabled even if no dock capability is
            // enabled.
            StopToggle.IsEnabled = !WCExclusion;
            MuteToggle.IsEnabled = enabledMute;

            // Same key handling as the base: stream keys set stop selection and title, mute keys
            // set mute selection, and parsed fullscreen keys set min/max selection.
            foreach (var feature in sourceSource.FeatureStates)
            {
                var featureType = feature.FeatureType.FeatureType;
                switch (featureType)
                {
                    case FeatureType.Stream:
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
                        if (feature.FeatureKey.Equals(MuteKeys.MUTE_OFF.ToString()))
                            MuteToggle.IsSelected = false;
                        if (feature.FeatureKey.Equals(MuteKeys.MUTE_ON.ToString()))
                            MuteToggle.IsSelected = true;
                        break;

                    case FeatureType.ClientStream:
                        if(!System.Enum.TryParse<SupplementalKeys>(feature.FeatureKey, out var key))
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

        /// <summary>
        /// Scans the array for EDelegateSession entries and publishes nothing unless one is
        /// InProgress or Idle. When both states appear, both flags are set: one InProgress and one
        /// Idle entry give IsInProgress and CancelPresentationRequest both true.
        /// </summary>
        public override void ReportStatus(SourceRequestStatus[] args)
        {
            base.ReportStatus(args);

            var hasDelegationInProgress = args.Any(status => status.RequestType == RequestType.EDelegateSession && status.ToDelegationState() == SourceRequestStatus.DelegationRequestState.InProgress);
            var hasDelegationIdle = args.Any(status => status.RequestType == RequestType.EDelegateSession && status.ToDelegationState() == SourceRequestStatus.DelegationRequestState.Idle );

            if (hasDelegationInProgress || hasDelegationIdle)
            {
                var @event = new CanvasStatusEvent();
                if (hasDelegationInProgress) @event.IsInProgress = true;
                if (hasDelegationIdle) @event.CancelPresentationRequest = true;
                EventAggregator.Publish(@event);
            }
        }
    }
}
