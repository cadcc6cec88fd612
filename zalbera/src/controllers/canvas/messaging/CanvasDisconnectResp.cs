using Newtonsoft.Json;

namespace zalbera.controllers.canvas.messaging
{
    /// <summary>
    /// Reply that reports a closed connection on a channel, with whether it closed gracefully and a
    /// readable reason.
    /// </summary>
    public class CanvasDisconnectResp
    {
        #region Properties

        [JsonProperty("channelId")]
        public string ChannelId { get; set; }

        /// <summary>
        /// Whether or not the connection was closed in a graceful manner. 
        /// </summary>
        [JsonProperty("closedCleanly")]
        public bool ClosedCleanly { get; set; }

        /// <summary>
        /// User readable message indicating why the connection with the client was closed. 
        /// </summary>
        [JsonProperty("reason")]
        public string Reason { get; set; }

        #endregion

        #region Methods

        public override string ToString()
        {
            return string.Format("CanvasDisconnectResp{0}", ToPropertiesString(this));
        }

        public static string ToPropertiesString(CanvasDisconnectResp self)
        {
            if (self == null)
            {
                return "[ null ]";
            }
            // Null channel id or reason prints as empty text here, since string.Format writes null
            // arguments as empty.
            return string.Format("[ channelId= {0} · closedCleanly= {1} · reason= {2}]", self.ChannelId, self.ClosedCleanly.ToString(), self.Reason);
        }

        #endregion


    }
}
