/*
 * JSON payload holding a sender nonce, a receiver nonce and a code under hyphenated keys, with a
 * log string that prints "[ null ]" for a null instance.
 */
using Newtonsoft.Json;

namespace m360.net.messaging.data
{
    public class Authorization
    {
        public override string ToString() { return $"Authorization{ToPropertiesString(this)}"; }

        public static string ToPropertiesString(Authorization self)
        {
            if (self == null)
                return "[ null ]";
            
            return $"[ sender-nonce= {self.SenderNonce} · receiver-nonce= {self.ReceiverNonce} · code= {self.Code} ]";
        }

        [JsonProperty("sender-nonce")] public string SenderNonce { get; set; }
        [JsonProperty("receiver-nonce")] public string ReceiverNonce { get; set; }
        [JsonProperty("code")] public string Code { get; set; }
    }
}
