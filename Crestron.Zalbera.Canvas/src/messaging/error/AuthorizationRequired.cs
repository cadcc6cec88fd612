/*
 * Error payload carrying a value from the nonce key. ToString prints it as AuthorizationRequired[
 * nonce= value ], and the static formatter returns "[ null ]" for null.
 */
using Newtonsoft.Json;

namespace Crestron.Zalbera.Canvas.messaging.error
{
    public class AuthorizationRequired
    {
        [JsonProperty("nonce")]
        public string Nonce { get; set; }


        public override string ToString()
        {
            return $"AuthorizationRequired{ToPropertiesString(this)}";
        }

        public static string ToPropertiesString(AuthorizationRequired self)
        {
            return self == null
                ? "[ null ]"
                : $"[ nonce= {self.Nonce} ]";
        }
    }
}
