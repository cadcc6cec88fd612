/*
 * Holds one peripheral status snapshot (conference status, device list, video and audio formats
 * and a state ID) and renders a short diagnostic string from it.
 */
using System.Collections.Generic;
using Crestron.Zalbera.Common.Impl.Peripheral.messaging.data;

namespace Crestron.Zalbera.Common.Impl.Canvas.messaging.data
{
    public class PeripheralStatusChangedEventArgs
    {
        public PeripheralConferenceStatus conferencingStatus { get; set; }
        public List<PeripheralConferenceDevice> devices { get; set; }
        public List<PeripheralVideoFormat> videoFormats { get; set; }
        public List<PeripheralAudioFormat> audioFormats { get; set; }

        public int stateID { get; set; }

        public override string ToString()
        {
            return "PeripheralStatusChangedEventArgs" + ToPropertiesString(this);
        }

        public static string ToPropertiesString(PeripheralStatusChangedEventArgs self)
        {
            if (self == null)
            {
                return "[ null ]";
            }

            // Only conferencingStatus and stateID are written out; the three lists are left out,
            // so the text stays one short line however many devices or formats are present.
            return string.Format("[ conferencingStatus= {0} · stateID= {1}]", self.conferencingStatus, self.stateID);
        }
    }
}
