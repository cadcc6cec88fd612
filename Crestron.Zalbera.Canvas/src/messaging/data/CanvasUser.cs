/*
 * Describes a connecting canvas user and their device, read from PascalCase JSON keys; DeviceID,
 * DeviceName, ModelName and Passcode may be absent. ToString lists the scalar fields and prints
 * the passcode only as the result of DataProtection.Hash, never as plain text. The video displays,
 * session delegation and supported features are not printed. A nested converter maps JSON strings
 * to long values and back.
 */
using System;
using Newtonsoft.Json;
using Crestron.Zalbera.Common.Interfaces.Canvas;
using Crestron.Zalbera.Presentation.Core.Utilities;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class CanvasUser
    {
        [JsonProperty("UserName")]
        public string UserName { get; set; }

        [JsonProperty("UUID")]
        public string Uuid { get; set; }

        [JsonProperty("APIVersion")]
        public string ApiVersion { get; set; }

        [JsonProperty("DeviceID", Required = Required.Default)]
        public string DeviceId { get; set; }

        [JsonProperty("DeviceName", Required = Required.Default)]
        public string DeviceName { get; set; }

        [JsonProperty("ModelName", Required = Required.Default)]
        public string ModelName { get; set; }

        [JsonProperty("OSVersion")]
        public string OsVersion { get; set; }

        [JsonProperty("Manufacturer")]
        public string Manufacturer { get; set; }

        [JsonProperty("Language")]
        public string Language { get; set; }

        [JsonProperty("VideoResolution")]
        public string VideoResolution { get; set; }

        [JsonProperty("VideoDisplays")]
        public VideoDisplay[] VideoDisplays { get; set; }

        [JsonProperty("Passcode", Required = Required.Default)]
        public string Passcode { get; set; }

        [JsonProperty("SessionDelegation")]
        public SessionDelegationOption SessionDelegationOption { get; set; }

        [JsonProperty("SupportedFeatures")]
        public Feature[] SupportedFeatures { get; set; }


        public override string ToString()
        {
            return $"CanvasUser{ToPropertiesString(this)}";
        }

        public static string ToPropertiesString(CanvasUser self)
        {
            // DeviceId, DeviceName and ModelName are printed with no colon after the label, so a
            // device id of abc appears as DeviceIdabc.
            return self == null
                ? "[ null ]"
                : $"[ UserName:{self.UserName} · Uuid:{self.Uuid} · ApiVersion:{self.ApiVersion} " + 
                    $"· DeviceId{self.DeviceId} · DeviceName{self.DeviceName} · ModelName{self.ModelName} · OsVersion:{self.OsVersion} " + 
                    $"· Manufacturer:{self.Manufacturer} · Language:{self.Language} · VideoResolution:{self.VideoResolution} · Passcode:{DataProtection.Hash(self.Passcode)}";
        }

        /// <summary>
        /// Reads a JSON string such as "42" as the long 42 and writes a long back as the string
        /// "42". JSON null maps to null in both directions.
        /// </summary>
        internal class ParseStringConverter : JsonConverter
        {
            public override bool CanRead => true;
            public override bool CanWrite => true;

            public override bool CanConvert(Type t)
            {
                // Only long and long? qualify, so the converter is never chosen for other types.
                return t == typeof(long) || t == typeof(long?);
            }

            public override object ReadJson(JsonReader reader, Type t, object existingValue, JsonSerializer serializer)
            {
                // A null token returns null, which fits long? targets.
                if (reader.TokenType == JsonToken.Null) return null;
                var value = serializer.Deserialize<string>(reader);
                // TryParse accepts only integer text, so "4.2", "abc" or an empty string fail and
                // the exception below is thrown.
                if (long.TryParse(value, out var l))
                    return l;
                throw new Exception("Cannot un-marshal type long");
            }

            public override void WriteJson(JsonWriter writer, object untypedValue, JsonSerializer serializer)
            {
                if (untypedValue == null)
                {
                    serializer.Serialize(writer, null);
                    return;
                }
                // Unboxes directly, so a boxed value of another numeric type, such as an int,
                // throws InvalidCastException.
                var value = (long) untypedValue;
                serializer.Serialize(writer, value.ToString());
            }
        }
    }
}
