/*
 * Holds the nonce field of a JSON message and formats it for logs as AuthorizationRequired[ nonce=
 * ... ].
 */
using Newtonsoft.Json;

namespace zalbera.controllers.canvas.messaging
{
    public class AuthorizationRequired
    {
        [JsonProperty("nonce")]
        public string Nonce
        { get; set; }

        public override string ToString()
        {
            return string.Format("AuthorizationRequired{0}", ToPropertiesString(this));
        }

        public static string ToPropertiesString(AuthorizationRequired self)
        {
            // A null argument yields the text [ null ] instead of throwing, so the static helper
            // is safe to call with a null reference.
            if (self == null)
            {
                return "[ null ]";
            }
            return string.Format("[ nonce= {0} ]", self.Nonce);
        }
    }
}
