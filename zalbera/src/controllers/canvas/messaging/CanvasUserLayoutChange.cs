/*
 * Layout change payload made of a receiver state id, a 32-bit sequence number and an array of
 * session positions.
 */
using Newtonsoft.Json;
using System;

namespace zalbera.controllers.canvas.messaging
{
    public class CanvasUserLayoutChange
    {
        [JsonProperty("receiverStateId")]
        public string receiverStateId { get; set; }

        /// <summary>
        /// The key keeps the spelling layoutSequenceNmber, and it must stay spelled that way to
        /// bind.
        /// </summary>
        [JsonProperty("layoutSequenceNmber")]
        public Int32 layoutSequenceNmber { get; set; }

        [JsonProperty("sessionPosition")]
        public SessionPosition[] sessionPosition { get; set; }
    }
}
