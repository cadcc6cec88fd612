/*
 * Receiver configuration read from PascalCase keys: host name, UUID, system name, whether a
 * passcode is required, and a feature list. ToString prints everything except the features, for
 * example CanvasZalbeRaReceiverConfig[ hostName= h · UUID= u· systemName= s· passcodeRequired=
 * False].
 */
using Newtonsoft.Json;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class CanvasZalbeRaReceiverConfig {
        [JsonProperty("HostName")]
        public string HostName { get; set; }

        [JsonProperty("UUID")]
        public string Uuid { get; set; }

        [JsonProperty("SystemName")]
        public string SystemName { get; set; }

        [JsonProperty("PasscodeRequired")]
        public bool PasscodeRequired { get; set; }

        [JsonProperty("Features")]
        public Feature[] Features { get; set; }

        public override string ToString()
        {
            return $"CanvasZalbeRaReceiverConfig{ToPropertiesString(this)}";
        }

        public static string ToPropertiesString(CanvasZalbeRaReceiverConfig self)
        {
            return self == null
                    ? "[ null ]"
                    : $"[ hostName= {self.HostName} · UUID= {self.Uuid}· systemName= {self.SystemName}· passcodeRequired= {self.PasscodeRequired}]";
        }
    }
}
