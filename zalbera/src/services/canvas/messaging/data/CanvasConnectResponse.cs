/*
 * Holds the result of a canvas connect attempt, read from JSON through the Newtonsoft key names.
 * ToString formats it for logging by putting the type name in front of the bracketed property
 * list.
 */
using Newtonsoft.Json;

namespace zalbera.services.canvas.messaging.data
{
    public class CanvasConnectResponse
    {
        #region Public Properties

        [JsonProperty("channelId")]
        public string ChannelId { get; set; }

        [JsonProperty("connected")]
        public bool Connected { get; set; }

        [JsonProperty("reason")]
        public string Reason { get; set; }

        #endregion Public Properties

        #region Public Methods

        public override string ToString()
        {
            return "CanvasConnectResponse" + ToPropertiesString(this);
        }

        public static string ToPropertiesString(CanvasConnectResponse self)
        {
            if (self == null) return "[ null ]";
            // Example: channel "c1", connected true and reason null give "[ channelId= c1 ·
            // connected= True · reason= ]", because a null string concatenates as empty.
            return "[ channelId= " + self.ChannelId +
                                   " · connected= " + self.Connected.ToString() +
                                   " · reason= " + self.Reason + "]";
        }
        #endregion Public Methods
    }
}
