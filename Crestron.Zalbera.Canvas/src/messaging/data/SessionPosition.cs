/*
 * Pairs a Session with its source session id, read from the JSON key "SourceSessionID".
 */
using Newtonsoft.Json;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class SessionPosition
    {
        [JsonProperty("Session")]
        public Session Session { get; set; }

        [JsonProperty("SourceSessionID")]
        public string SourceSessionId { get; set; }
    }
}
