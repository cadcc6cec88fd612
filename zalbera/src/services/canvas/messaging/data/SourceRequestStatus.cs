/*
 * Holds the status of one source request as read from JSON. For delegation requests only, it folds
 * the IsProcessing and IsDenied flags into a single DelegationRequestState.
 */
using zalbera.services.canvas.messaging.data.Enums;
using CSharp.Toolkit.Logging;
using Newtonsoft.Json;

namespace zalbera.services.canvas.messaging.data
{
    public class SourceRequestStatus
    {
        #region Public Properties

        [JsonProperty("RequestType")]
        public RequestType RequestType { get; set; }

        [JsonProperty("IsProcessing")]
        public bool IsProcessing { get; set; }

        [JsonProperty("IsDenied")]
        public bool IsDenied { get; set; }

        #endregion Public Properties

        #region Public Methods

        public DelegationRequestState ToDelegationState()
        {
            // Any other request type maps to Invalid without logging, whatever its flags are.
            if (RequestType != RequestType.RequestDelegation)
                return DelegationRequestState.Invalid;

            var state = DelegationRequestState.Invalid;

            // The four checks cover each flag pair exactly once, so only one assignment fires:
            // false/false gives Idle, false/true gives Denied and true/false gives InProgress.
            if (!IsProcessing && !IsDenied) state = DelegationRequestState.Idle;
            if (!IsProcessing && IsDenied) state = DelegationRequestState.Denied;
            if (IsProcessing && !IsDenied) state = DelegationRequestState.InProgress;
            // Having both flags set is contradictory, so it is logged as an error and reported as
            // Invalid.
            if (IsProcessing && IsDenied)
            {
                Log.Error("zalbera.services.canvas.messaging.data.SourceRequestStatus", "ToState() Reached Invalid state");
                state = DelegationRequestState.Invalid;
            }
            return state;
        }
        #endregion Public Methods

        #region Public Enums

        public enum DelegationRequestState
        {
            Invalid = 0,
            Idle,
            InProgress,
            Denied
        };
        #endregion Public Enums
    }
}
