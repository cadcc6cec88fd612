/*
 * A response message that adds a response type string and a ZalbeRaStatusCode to CanvasMessage.
 * The static helper formats them after the inherited receiver state id.
 */
using zalbera.services.canvas.messaging.data;
using zalbera.services.canvas.messaging.data.Enums;
using Newtonsoft.Json;

namespace zalbera.controllers.canvas.messaging
{
    public class CanvasUserResponse : CanvasMessage
    {
        #region Properties

        [JsonProperty("ResponseType")]
        public string ResponseType { get; set; }

        [JsonProperty("StatusCode", Required = Required.Default)]
        public ZalbeRaStatusCode StatusCode { get; set; }

        #endregion

        #region Methods

        public static string ToPropertiesString(CanvasUserResponse self)
        {
            if (self == null)
            {
                return "[ null ]";
            }
            // StatusCode is an enum, so ToString prints its member name, or the number when no
            // member matches the value.
            return "[ receiverStateId= " + self.ReceiverStateId + " · responseType= " + self.ResponseType + " · statusCode= " + self.StatusCode.ToString() + "]";
        }

        #endregion


    }
}
