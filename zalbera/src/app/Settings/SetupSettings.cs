/*
 * Carries the setup file name between the "file.name" element and SetupFileName, unchanged in both
 * directions.
 */
namespace zalbera.app.Settings
{
	using System.Xml.Serialization;

	public class SetupSettings
    {
        [XmlIgnore]
        public string SetupFileName { get; set; }

        [XmlElement("file.name")]
        public string FileName
        {
            get => SetupFileName;
			set => SetupFileName = value;
		}
    }
}
