/*
 * JSON error payload carrying a nonce under "nonce", with a log string that prints "[ null ]" for
 * a null instance.
 */
using Newtonsoft.Json;

namespace m360.net.messaging.error
{
    public class AuthorizationRequired
    {
        public override string ToString() { return $"AuthorizationRequired{ToPropertiesString(this)}"; }

        public static string ToPropertiesString(AuthorizationRequired self)
        {
            if (self == null)
                return "[ null ]";

            return $"[ nonce= {self.Nonce} ]";
        }

        [JsonProperty("nonce")] public string Nonce { get; set; }
    }
}
