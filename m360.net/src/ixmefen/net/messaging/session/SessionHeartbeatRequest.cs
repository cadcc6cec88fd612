/*
 * Parameters of a session heartbeat request, raised to HeartbeatRequested or sent by Heartbeat.
 * ToPropertiesString shows the handle in hex padded to eight digits, so 26 prints as 0x0000001a,
 * and a null object as "[ null ]".
 */
using System;
using Newtonsoft.Json;

namespace m360.net.messaging.session {
  public class SessionHeartbeatRequest {
    #region Properties

    [JsonProperty("handle")]
    public Int64 Handle { get; set; }

    [JsonProperty("sequence")]
    public Int64 Sequence { get; set; }

    [JsonProperty("payload")]
    public string Payload { get; set; }

    #endregion

    #region Overrides

    /// <inheritdoc />
    public override string ToString() {
      return $"SessionHeartbeatRequest{ToPropertiesString(this)}";
    }

    #endregion

    #region Functions

    public static string ToPropertiesString(SessionHeartbeatRequest self) {
      return self == null
        ? "[ null ]"
        : $"[ handle= 0x{self.Handle:x8} · sequence= {self.Sequence} · payload= {self.Payload} ]";
    }

    #endregion
  }
}
