/*
 * Reply to a session heartbeat, with the same handle, sequence and payload fields as the request.
 * ToPropertiesString shows the handle in hex padded to at least eight digits and a null object as
 * "[ null ]".
 */
using System;
using Newtonsoft.Json;

namespace m360.net.messaging.session {
  public class SessionHeartbeatResponse {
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
      return $"SessionHeartbeatResponse{ToPropertiesString(this)}";
    }

    #endregion

    #region Functions

    public static string ToPropertiesString(SessionHeartbeatResponse self) {
      return self == null
        ? "[ null ]"
        : $"[ handle= 0x{self.Handle:x8} · sequence= {self.Sequence} · payload= {self.Payload} ]";
    }

    #endregion
  }
}
