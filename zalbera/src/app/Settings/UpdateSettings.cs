/*
 * Maps the update element to nullable update options and a firmware update path. The four string
 * flags convert with XmlConvert, so they accept "true", "false", "1" or "0" and write lowercase
 * "true" or "false". An invalid value throws and fails the load, while a missing element leaves
 * the flag null.
 */
namespace zalbera.app.Settings
{
	using System.Xml;
	using System.Xml.Serialization;

	public class UpdateSettings
    {
        [XmlIgnore]
        public bool? EnableUpdate { get; set; }

        [XmlIgnore]
        public bool? AutoUpdate { get; set; }

        [XmlIgnore]
        public bool? ForceFullUpdate { get; set; }

        [XmlIgnore]
        public bool? EnableVirtualSpeaker { get; set; }

        [XmlIgnore]
        public string UpdatePath { get; set; }

        [XmlIgnore]
        public bool? VirtualDisplay { get; set; }

        [XmlElement("enable")]
        public string Enable
        {
			get => EnableUpdate == null ? (string) null : XmlConvert.ToString(EnableUpdate.Value);
			set => EnableUpdate = value == null ? (bool?) null : XmlConvert.ToBoolean(value);
		}

        [XmlElement("auto")]
        public string Auto
        {
			get => AutoUpdate == null ? (string) null : XmlConvert.ToString(AutoUpdate.Value);
			set => AutoUpdate = value == null ? (bool?) null : XmlConvert.ToBoolean(value);
		}

        [XmlElement("force.full")]
        public string ForceFull
        {
			get => ForceFullUpdate == null ? (string) null : XmlConvert.ToString(ForceFullUpdate.Value);
			set => ForceFullUpdate = value == null ? (bool?) null : XmlConvert.ToBoolean(value);
		}

        [XmlElement("virtual.speaker.enable")]
        public string EnableVirtualSpkr
        {
			get => EnableVirtualSpeaker == null ? (string)null : XmlConvert.ToString(EnableVirtualSpeaker.Value);
			set => EnableVirtualSpeaker = value == null ? (bool?)null : XmlConvert.ToBoolean(value);
		}

        [XmlElement("update.path")]
        public string FirmwareUpdatePath
        {
            get => UpdatePath;
			set => UpdatePath = value;
		}

        /// <summary>
        /// XML names are case-sensitive, so the file must spell this element with the capital "U".
        /// Unlike the other elements here, it is read directly as an XML boolean.
        /// </summary>
        [XmlElement("Update.virtualDisplaySetting")]
        public bool? VirtualDisplayEnabled
        {
            get => VirtualDisplay;
			set => VirtualDisplay = value;
		}
    }
}
