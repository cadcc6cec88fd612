/*
 * JSON description of a receiver's audio support and volume range. Its null-safe log strings nest
 * the volume's string inside the audio's.
 */
using Newtonsoft.Json;

namespace m360.net.messaging.receiver
{
    public class ReceiverAudio
    {
        public override string ToString() { return $"ReceiverAudio{ToPropertiesString(this)}"; }

        public static string ToPropertiesString(ReceiverAudio self)
        {
            if (self == null)
                return "[ null ]";
            
            return $"[ is-supported= {self.IsSupported} · is-volume-supported= {self.IsVolumeSupported} · volume= {ReceiverAudioVolume.ToPropertiesString(self.Volume)} ]";
        }

        [JsonProperty("is-supported")] public bool IsSupported { get; set; }
        [JsonProperty("is-volume-supported")] public bool IsVolumeSupported { get; set; }
        [JsonProperty("volume")] public ReceiverAudioVolume Volume { get; set; }
    }

    public class ReceiverAudioVolume
    {
        public override string ToString() { return $"ReceiverAudioVolume{ToPropertiesString(this)}"; }

        public static string ToPropertiesString(ReceiverAudioVolume self)
        {
            if (self == null)
                return "[ null ]";
            
            // F prints each float in fixed-point with the culture's default decimals; for example,
            // a max of 100 prints as 100.00 under the invariant culture.
            return $"[ min= {self.Min:F} · max= {self.Max:F} · step= {self.Step:F} ]";
        }

        [JsonProperty("min")] public float Min { get; set; }
        [JsonProperty("max")] public float Max { get; set; }
        [JsonProperty("step")] public float Step { get; set; }
    }
}
