/*
 * Reports a source's pending request and maps it to a delegation state. ToDelegationState
 * considers only StartPresentation requests and reads the two flags as a pair. Any other request
 * type yields Invalid without the flags being looked at.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Crestron.Zalbera.Common.Impl.Logger;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class SourceRequestStatus
    {
        [JsonProperty("RequestType")]
        public RequestType RequestType { get; set; }

        [JsonProperty("IsProcessing")]
        public bool IsProcessing { get; set; }

        [JsonProperty("IsDenied")]
        public bool IsDenied { get; set; }

        public enum DelegationRequestState
        {
            Invalid,
            Idle,
            InProgress,
            Denied
        }

        public DelegationRequestState ToDelegationState()
        {
            DelegationRequestState retVal = DelegationRequestState.Invalid;

            // Transmit and EDelegateSession share StartPresentation's value and pass this check
            // too.
            if (RequestType != RequestType.StartPresentation)
            {
                return retVal;
            }

            // The four flag checks are exclusive, so exactly one assigns; for example, processing
            // without denial gives InProgress.
            if (!IsProcessing && !IsDenied)
            {
                retVal = DelegationRequestState.Idle;
            }

            if (!IsProcessing && IsDenied)
            {
                retVal = DelegationRequestState.Denied;
            }

            if (IsProcessing && !IsDenied)
            {
                retVal = DelegationRequestState.InProgress;
            }

            // Both flags set is a contradictory pair, so it is logged and the result stays
            // Invalid.
            if (IsProcessing && IsDenied)
            {
                Log.Error("zalbera.services.canvas.messaging.data.SourceRequestStatus","ToState() Reached Invalid state");
                retVal = DelegationRequestState.Invalid;
            }

            return retVal;
        }
    }
}
