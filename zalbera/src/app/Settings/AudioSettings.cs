/*
 * Maps a settings element holding a local.speaker child with a restore flag. Code uses the
 * nullable bool, and XmlSerializer reads and writes it as text through Restore.
 */
using System.Xml;
using System.Xml.Serialization;

namespace zalbera.app.Settings
{ 
    public class AudioSettings
    {
        [XmlElement("local.speaker", typeof(AudioLocalSpeakerSettings))]
        public AudioLocalSpeakerSettings AudioLocalSpeakerSettings { get; set; }
    }

    public class AudioLocalSpeakerSettings
    {
        [XmlIgnore]
        public bool? RestoreLocalSpeaker { get; set; }

        [XmlElement("restore")]
        public string Restore
        {
            get { return RestoreLocalSpeaker != null ? XmlConvert.ToString(RestoreLocalSpeaker.Value) : null; }
            // A missing restore element leaves the flag null. Text that is not an XML boolean
            // (true, false, 1, 0) makes XmlConvert throw a FormatException.
            set { RestoreLocalSpeaker = value != null ? XmlConvert.ToBoolean(value) : new bool?(); }
        }
    }
}
