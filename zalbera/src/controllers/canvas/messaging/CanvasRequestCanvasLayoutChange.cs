/*
 * Wraps a CanvasUserLayoutChange with a receiver state id for JSON transfer; its log text shows
 * only that id.
 */
using zalbera.services.canvas.messaging.data;
using Newtonsoft.Json;

namespace zalbera.controllers.canvas.messaging
{
    public class CanvasRequestCanvasLayoutChange 
    {
        #region Properties
              
        [JsonProperty("receiverStateId")]
        public string receiverStateId { get; set; }

        /// <summary>
        /// The JSON key is canvasLayoutRequest while the property is canvasUserLayoutChange;
        /// renaming the attribute changes the wire key.
        /// </summary>
        [JsonProperty("canvasLayoutRequest")]
        public CanvasUserLayoutChange canvasUserLayoutChange { get; set; }

        #endregion

        #region Methods

        public override string ToString()
        {
            return string.Format("CanvasRequestCanvasLayoutChange{0}", ToPropertiesString(this));
        }

        public static string ToPropertiesString(CanvasRequestCanvasLayoutChange self)
        {
            if (self == null)
            {
                return "[ null ]";
            }
            // The nested layout change is not rendered, so the log text alone does not tell one
            // layout request from another.
            return string.Format("[ receiverStateId= {0}]", self.receiverStateId);
        }

        #endregion
    }
}
