/*
 * Registration request sent by SendPeripheralRegister. It holds the registering user, serialized
 * under user with apiVersion, username and uuid keys, plus the inherited transactionId.
 */
using Newtonsoft.Json;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    internal class CanvasPeripheralRegister : CanvasPeripheralMessage
    {
        [JsonProperty("user")]
        public PeripheralUser User { get; set; }

        public override string ToString()
        {
            return $"CanvasPeripheralRegister{ToPropertiesString(this)}";
        }

        /// <summary>
        /// Hides the generic base formatter and prints empty brackets, so ToString shows neither
        /// the transaction id nor the user.
        /// </summary>
        public static string ToPropertiesString(CanvasPeripheralRegister self)
        {
            return self == null
                ? "[ null ]"
                : $"[]";
        }
    }

    public class PeripheralUser
    {
        [JsonProperty("apiVersion")]
        public int ApiVersion { get; set; }
        [JsonProperty("username")]
        public string Username { get; set; }
        [JsonProperty("uuid")]
        public string UUID { get; set; }

        public override string ToString()
        {
            return $"Username: {Username}; ApiVersion: {ApiVersion}; UUID: {UUID}";
        }

    }
}
