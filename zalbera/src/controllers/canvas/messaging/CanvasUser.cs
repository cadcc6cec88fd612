/*
 * Describes a connecting canvas user: identity, device, locale, display setup, passcode,
 * delegation choice and supported features, each bound to a JSON key. ToPropertiesString builds a
 * one-line text form. In it the passcode goes through DataProtection.Hash rather than being
 * written out as given. The nested ParseStringConverter maps long values to and from JSON strings.
 */
using System;
using zalbera.utilities;
using Newtonsoft.Json;
using zalbera.services.canvas.messaging.data.Enums;
using zalbera.services.canvas.messaging.data;
 
namespace zalbera.controllers.canvas.messaging
{
    public class CanvasUser
    {
        [JsonProperty("UserName")]
        public string UserName { get; set; }

        [JsonProperty("UUID")]
        public string Uuid { get; set; }

        [JsonProperty("APIVersion")]
        public string ApiVersion { get; set; }

        /// <summary>
        /// Required.Default here and on DeviceName, ModelName and Passcode lets those keys be
        /// missing or null.
        /// </summary>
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

        /// <summary>
        /// One entry per display, alongside the single VideoResolution string.
        /// </summary>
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
            return "CanvasUser" + ToPropertiesString(this);
        }

        /// <summary>
        /// Leaves out VideoDisplays, SessionDelegationOption and SupportedFeatures. A null user
        /// gives "[ null ]".
        /// </summary>
        public static string ToPropertiesString(CanvasUser self)
        {
			return self == null
				? "[ null ]"
				: "[ UserName:" + self.UserName 
				+ " · Uuid:" + self.Uuid 
				+ " · ApiVersion:" + self.ApiVersion 
				+ " · DeviceId" + self.DeviceId 
				+ " · DeviceName" + self.DeviceName 
				+ " · ModelName" + self.ModelName 
				+ " · OsVersion:" + self.OsVersion 
				+ " · Manufacturer:" + self.Manufacturer 
				+ " · Language:" + self.Language 
				+ " · VideoResolution:" + self.VideoResolution 
                + " · Passcode:" + DataProtection.Hash(self.Passcode);
        }

        /// <summary>
        /// Applies only to long and long? targets, which it stores as quoted decimal text instead
        /// of JSON numbers.
        /// </summary>
        internal class ParseStringConverter : JsonConverter
        {
            public override bool CanRead { get { return true; } }
            public override bool CanWrite { get { return true; } }

            public override bool CanConvert(Type t)
            {
                return t == typeof(long) || t == typeof(long?);
            }

            /// <summary>
            /// A JSON null yields null. Otherwise the token is read as a string and parsed with
            /// long.TryParse. For example "42" gives 42L, while "4.2" or "abc" throws.
            /// </summary>
            public override object ReadJson(JsonReader reader, Type t, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null) return null;
                var value = serializer.Deserialize<string>(reader);
                long l;
                if (long.TryParse(value, out l))
                {
                    return l;
                }
                throw new Exception("Cannot un-marshal type long");
            }

            /// <summary>
            /// A null value is written as JSON null. A boxed long such as 42 is unboxed and written
            /// as the string "42".
            /// </summary>
            public override void WriteJson(JsonWriter writer, object untypedValue, JsonSerializer serializer)
            {
                if (untypedValue == null)
                {
                    serializer.Serialize(writer, null);
                    return;
                }
                var value = (long)untypedValue;
                serializer.Serialize(writer, value.ToString());
            }
        }
    }
}
