/*
 * Answer to a canvas user request that adds a response type and a status code to the fields of
 * CanvasMessage, and the status code may be absent from the JSON. ToPropertiesString joins the
 * inherited ReceiverStateId with both, or returns "[ null ]" for a null instance.
 */
using System;
using Newtonsoft.Json;
using Crestron.Zalbera.Common.Interfaces.Canvas;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class CanvasUserResponse : CanvasMessage {
        [JsonProperty("ResponseType")]
        public String ResponseType { get; set; }

        [JsonProperty("StatusCode", Required = Required.Default)]
        public ZalbeRaStatusCode StatusCode { get; set; }

        public static string ToPropertiesString(CanvasUserResponse self)
        {
            if (self == null)
            {
                return "[ null ]";
            }
            return "[ receiverStateId= " + self.ReceiverStateId + " · responseType= " + self.ResponseType + " · statusCode= " + self.StatusCode.ToString() + "]";
        }
    }
}
