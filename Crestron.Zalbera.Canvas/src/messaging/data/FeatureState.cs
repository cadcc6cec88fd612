/*
 * Enums for canvas request, delegation and per-feature states, plus FeatureState, which pairs a
 * Feature with a key and an optional parameter. Every enum here except CanvasOperationResultCode
 * carries StringEnumConverter, so JSON holds their names. FeatureKey is plain text, so nothing
 * ties it to one of the key enums when it is read. ToString nests the Feature's own text, for
 * example "FeatureType= FeatureType: Rename; ApiVersion: 1; FeatureKey= X; FeatureParam= ".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ConnectionKeys
    {
        Uninitialized = 0,

        Connecting,
        Connected,
        Disconnect,
        Disconnecting,
        Disconnected,
        Error
    };

    [JsonConverter(typeof(StringEnumConverter))]
    public enum RequestStatus
    {
        /// <summary>
        /// Approve is zero, so a status that is never set reads as Approve.
        /// </summary>
        Approve,
        Reject
    };

	/// <summary>
	/// Without a converter this enum serializes as its number, so Success goes out as 3.
	/// </summary>
	public enum CanvasOperationResultCode
    {
        Uninitialized = 0,

        AuthenticationFailed,
        Rejected,
        Success,
        Error
    };

    [JsonConverter(typeof(StringEnumConverter))]
    public enum RequestType {

        StartPresentation,
        StopPresentation,
        PausePresentation,
        DockPresentation,
        MutePresentation,
        UnMutePresentation,
        FullScreen,
        NotFullScreen,
        SessionDelegation,
        Disconnect,

        /// <summary>
        /// Transmit and EDelegateSession equal StartPresentation, so checks against
        /// StartPresentation also match them.
        /// </summary>
        Transmit = StartPresentation,
        EDelegateSession = StartPresentation
    };

    [JsonConverter(typeof(StringEnumConverter))]
    public enum SessionDelegationOption
    {
        Uninitialized = 0,

        AutoApprove,
        AskMe,
        AutoDeny,

        DelegateAsParticipant = AskMe
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum StreamingKeys
    {
        Uninitialized = 0,

        Starting,
        Playing,
        Pausing,
        Paused,
        Stopping,
        Stopped,
        Docked,
        Error,

        /// <summary>
        /// Unlike the aliases elsewhere, these have their own values, 9 and 10, and are separate
        /// states.
        /// </summary>
        STREAM_START,
        STREAM_PAUSE
    };

    [JsonConverter(typeof(StringEnumConverter))]
    public enum ModerationKeys
    {
        Uninitialized = 0,

        RequestModeration,
        Accepted,
        Rejected,
        Error
    };

    [JsonConverter(typeof(StringEnumConverter))]
    public enum MoveKeys
    {
        Uninitialized = 0,

        MoveTopX,
        MoveTopY,
        MoveBottomX,
        MoveBottomY,
		MoveFullView,
        Error

    };

    [JsonConverter(typeof(StringEnumConverter))]
    public enum MuteKeys
    {
        Uninitialized = 0,

        Mute,
        UnMute,
        Error,

        /// <summary>
        /// These have their own values, 4 and 5, and are not aliases of Mute and UnMute.
        /// </summary>
        MUTE_ON,
        MUTE_OFF
    };

    [JsonConverter(typeof(StringEnumConverter))]
    public enum SupplementalKeys
    {
        /// <summary>
        /// There is no Uninitialized entry, so the default is FullScreen, and the upper-case names
        /// are aliases.
        /// </summary>
        FullScreen,
        NotFullScreen,

        FULLSCREEN_ON = FullScreen,
        FULLSCREEN_OFF = NotFullScreen
    };

    public class FeatureState
    {
        [JsonProperty("FeatureType")]
        public Feature FeatureType { get; set; }

        [JsonProperty("FeatureKey")]
        public String FeatureKey { get; set; }

        [JsonProperty("FeatureParam", Required = Required.Default)]
        public string FeatureParam { get; set; }

        public override string ToString()
        {
            return $"FeatureType= {this.FeatureType}; FeatureKey= {this.FeatureKey}; FeatureParam= {this.FeatureParam}";
        }
    }
}
