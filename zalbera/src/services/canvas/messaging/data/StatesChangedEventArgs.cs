/*
 * Carries a receiver state id together with its lists of source user states and canvas
 * capabilities, and formats them for logging as counts rather than contents.
 */
using zalbera.controllers.canvas.messaging;
using zalbera.services.canvas.messaging.data;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace zalbera.services.canvas.messaging.data
{
    public class StatesChangedEventArgs
    {
        public string ReceiverStateId { get; set; }
        public List<SourceUserState> SourceUserStates { get; set; }
        public List<CanvasCapability> CanvasCapabilities { get; set; }

        public override string ToString()
        {
            return "StatesChangedEventArgs" + ToPropertiesString(this);
        }

        public static string ToPropertiesString(StatesChangedEventArgs self)
        {
            if (self == null)
            {
                return "[ null ]";
            }

            // Count is read directly from both lists, so they must be set before formatting. A
            // value with 3 states and 1 capability prints statesArrayLength= 3 and
            // canvasCapabilitiesArrayLength= 1.
            return "[ receiverStateId= " + self.ReceiverStateId +
                   " · statesArrayLength= " + self.SourceUserStates.Count.ToString() +
                   " · canvasCapabilitiesArrayLength= " + self.CanvasCapabilities.Count.ToString() + "]";
        }
    }
}
