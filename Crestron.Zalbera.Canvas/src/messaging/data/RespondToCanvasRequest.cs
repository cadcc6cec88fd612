/*
 * Reply to a canvas request that adds an approve or reject status and the user session id to the
 * fields of CanvasMessage.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class RespondToCanvasRequest : CanvasMessage {
        [JsonProperty("requestStatus")]
        public RequestStatus RequestStatus { get; set; }

        [JsonProperty("canvasUserSessionId")]
        public string CanvasUserSessionId { get; set; }

        public override string ToString()
        {
            return "RespondToCanvasRequest" + ToPropertiesString(this);
        }

        public static string ToPropertiesString(RespondToCanvasRequest self)
        {
            if (self == null)
            {
                return "[ null ]";
            }
            // The outer brackets of the base generic text are trimmed so all fields sit in one
            // bracketed list after the type name.
            return $"[{ToPropertiesString<RespondToCanvasRequest>(self).Trim(new char[] { '[', ']' })}· requestStatus= {self.RequestStatus} · canvasUserSessionId= {self.CanvasUserSessionId}]";
        }
    }
}
