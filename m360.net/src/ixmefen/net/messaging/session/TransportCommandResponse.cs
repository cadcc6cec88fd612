/*
 * Reply to a transport command, carrying a handle and a TransportCommand; a subscriber passes it
 * to Response.Success. ToPropertiesString shows the handle in hex padded to at least eight digits,
 * such as 0x0000001a for 26, and a null object as "[ null ]".
 */
using System;
using Newtonsoft.Json;
using static m360.net.M360Tx;
using m360.net.messaging.data;

namespace m360.net.messaging.session
{
    public class TransportCommandResponse
    {
        
        #region Properties

        [JsonProperty("handle")]
        public Int64 Handle { get; set; }

        [JsonProperty("command")]
        public TransportCommand Command { get; set; }

        #endregion

        #region Overrides

        /// <inheritdoc />
        public override string ToString() {
            return $"TransportCommandResponse{ToPropertiesString(this)}";
        }

        #endregion

        #region Functions

        public static string ToPropertiesString(TransportCommandResponse self) {
            return self == null ? "[ null ]" : $"[ handle= 0x{self.Handle:x8} · command= {self.Command} ]";
        }

        #endregion

    }
}
