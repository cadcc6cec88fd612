/*
 * Serializes to a JSON object with a single receiverStateId key. For logs it renders as
 * CanvasGetZalbeRaInformation[ receiverStateId= ... ].
 */
using Newtonsoft.Json;
using zalbera.services.canvas.messaging.data;

namespace zalbera.controllers.canvas.messaging
{
    /// <summary>
    /// Request for ZalbeRa information carrying only the receiver state id.
    /// </summary>
    public class CanvasGetZalbeRaInformation 
    {
        #region Properties
              
        /// <summary>
        /// The class does not derive from CanvasMessage, so it declares its own lower-case receiver
        /// state id property to match the JSON key.
        /// </summary>
        [JsonProperty("receiverStateId")]
        public string receiverStateId { get; set; }

        #endregion

        #region Methods

        public override string ToString()
        {
            return string.Format("CanvasGetZalbeRaInformation{0}", ToPropertiesString(this));
        }

        public static string ToPropertiesString(CanvasGetZalbeRaInformation self)
        {
            if (self == null)
            {
                return "[ null ]";
            }
            return string.Format("[ receiverStateId= {0}]", self.receiverStateId);
        }

        #endregion
    }
}
