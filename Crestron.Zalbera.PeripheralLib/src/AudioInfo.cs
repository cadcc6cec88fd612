using System.Runtime.Serialization;

namespace Crestron.Zalbera.PeripheralLib
{
    /// <summary>
    /// Audio format offered by the client. The bit depth travels under the name SampleFormat, the
    /// name the client's proxy gives it.
    /// </summary>
    [DataContract]
    public class AudioInfo
    {
        [DataMember]
        public int ChannelCount { get; set; }

        [DataMember(Name = "SampleFormat")]
        public string BitDepth { get; set; }

        [DataMember]
        public int SampleRate { get; set; }
    }
}
