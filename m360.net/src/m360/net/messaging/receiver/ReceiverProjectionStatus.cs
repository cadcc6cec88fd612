using Newtonsoft.Json;

namespace m360.net.messaging.receiver
{
    /// <summary>
    /// JSON projection state of a receiver: lock and auto-present flags, an integer reason and a
    /// message, with a null-safe log string.
    /// </summary>
    public class ReceiverProjectionStatus
    {
        public override string ToString() { return $"ReceiverProjectionStatus{ToPropertiesString(this)}"; }

        public static string ToPropertiesString(ReceiverProjectionStatus self)
        {
            if (self == null)
                return "[ null ]";
            
            return $"[ is-auto-present-disabled= {self.IsAutoPresentDisabled} · is-locked= {self.IsLocked} · reason= {self.Reason} · message= {self.Message} ]";
        }

        [JsonProperty("is-locked")] public bool IsLocked { get; set; }
        [JsonProperty("is-auto-present-disabled")] public bool IsAutoPresentDisabled { get; set; }
        /// <summary>
        /// The reason is kept as a raw int and printed as a number.
        /// </summary>
        [JsonProperty("reason")] public int Reason { get; set; }
        [JsonProperty("message")] public string Message { get; set; }
    }
}
