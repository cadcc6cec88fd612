/*
 * Parameters of a session transport request, raised to TransportCommandRequested: a session handle
 * and a TransportCommand. ToPropertiesString shows the handle as hex padded to eight digits, the
 * command in its own string form, and a null object as "[ null ]".
 */
using System;
using Newtonsoft.Json;
using static m360.net.M360Tx;
using m360.net.messaging.data;

namespace m360.net.messaging.session
{

    public class TransportCommandRequest {

        #region Properties

        [JsonProperty("handle")]
        public Int64 Handle { get; set; }

        [JsonProperty("command")]
        public TransportCommand Command { get; set; }

        #endregion

        #region Overrides

        /// <inheritdoc />
        public override string ToString() {
            return $"TransportCommandRequest{ToPropertiesString(this)}";
        }

        #endregion

        #region Functions

        public static string ToPropertiesString(TransportCommandRequest self) {
            return self == null ? "[ null ]" : $"[ handle= 0x{self.Handle:x8} · command= {self.Command} ]";
        }

        #endregion

    }

}
