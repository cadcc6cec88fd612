/*
 * Top-level JSON description of a receiver, grouping capability flags, projection status,
 * resolution, remote view support, screen position and audio. Its log string calls each nested
 * type's null-safe ToPropertiesString, so a missing section prints "[ null ]".
 */
using static m360.net.M360Tx;
using Newtonsoft.Json;

namespace m360.net.messaging.receiver
{
    public class ReceiverProperties
    {
        public override string ToString() { return $"ReceiverProperties{ToPropertiesString(this)}"; }

        public static string ToPropertiesString(ReceiverProperties self)
        {
            if (self == null)
                return "[ null ]";
            
            return $"[ capabilities= {self.Capabilities} · projection= {ReceiverProjectionStatus.ToPropertiesString(self.Projection)} · " +
                   $"resolution= {ReceiverResolution.ToPropertiesString(self.Resolution)} · is-remote-view-supported= {self.IsRemoteViewSupported} · " +
                   $"screen-position= {ReceiverScreenPosition.ToPropertiesString(self.ScreenPosition)} · audio= {ReceiverAudio.ToPropertiesString(self.Audio)} · ";
        }

        [JsonProperty("capabilities")] public ReceiverCapabilityFlags Capabilities { get; set; }
        [JsonProperty("projection")] public ReceiverProjectionStatus Projection { get; set; }
        [JsonProperty("resolution")] public ReceiverResolution Resolution { get; set; }
        /// <summary>
        /// The dotted key is a single literal JSON property name, not a nested path.
        /// </summary>
        [JsonProperty("remote-view.is-supported")] public bool IsRemoteViewSupported { get; set; }
        [JsonProperty("screen-position")] public ReceiverScreenPosition ScreenPosition { get; set; }
        [JsonProperty("audio")] public ReceiverAudio Audio { get; set; }
    }
}
