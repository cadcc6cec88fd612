/*
 * Carries a receiver state id with lists of source user states and canvas capabilities. It has no
 * JsonProperty names, so Newtonsoft.Json maps it by property name. Its log text gives counts only:
 * two states and one capability print as "[ receiverStateId= R · statesArrayLength= 2 ·
 * canvasCapabilitiesArrayLength= 1]".
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class StatesChangedEventArgs
    {

        public string ReceiverStateId { get; set; }

        public List<SourceUserState> SourceUserStates { get; set; }

        public List<CanvasCapability> CanvasCapabilities { get; set; }

        override public String ToString()
        {
            return "StatesChangedEventArgs" + ToPropertiesString(this);
        }
        public static String ToPropertiesString(StatesChangedEventArgs self)
        {
            if (self == null)
            {
                return "[ null ]";
            }
            return "[ receiverStateId= " + self.ReceiverStateId + 
                   " · statesArrayLength= " + self.SourceUserStates.Count + 
                   " · canvasCapabilitiesArrayLength= " + self.CanvasCapabilities.Count + "]";
        }
    }
}
