/*
 * Maps the security element's children to nullable policy values. The enable flag and the protocol
 * set swallow parse errors and fall back to null. The three encryption and certificate flags use
 * XmlConvert, so a bad value there fails the whole load.
 */
namespace zalbera.app.Settings
{
	using System;
	using System.Net;
	using System.Xml;
	using System.Xml.Serialization;

	public class SecurityPolicesSettings
    {
        [XmlIgnore]
        public bool? Enable { get; set; }

        [XmlIgnore]
        public SecurityProtocolType? SecurityProtocols { get; set; }

        [XmlIgnore]
        public bool? IsEncryptProbeRequest { get; set; }

        [XmlIgnore]
        public bool? IsEncryptMessageChannel { get; set; }

        [XmlIgnore]
        public bool? IsValidateTrustedCertificate { get; set; }

        [XmlElement("security.enable")]
        public string PrivateEnable
		{
			get => Enable?.ToString();
			set
			{
				try
				{
					// bool.ToString writes this back as "True" or "False", while the three
					// XmlConvert flags below write lowercase "true" or "false"; bool.Parse reads
					// either form.
					Enable = bool.Parse(value);
				}
				catch
				{
					Enable = null;
				}
			}
		}

        [XmlElement("security.protocols")]
        public string PrivateSecurityProtocols
		{
			get => SecurityProtocols?.ToString();
			set
			{
				try
                {
                    // Enum.Parse is case-sensitive and takes a member name, a number, or a
                    // comma-separated list such as "Tls11, Tls12"; any other text becomes null.
                    SecurityProtocols = (SecurityProtocolType)Enum.Parse(typeof(SecurityProtocolType), value);
                }
                catch
                {
                    SecurityProtocols = null;
                }
            }
        }

        [XmlElement("encrypt.probe.request")]
        public string EncryptProbeRequest
        {
			get => IsEncryptProbeRequest == null ? (string)null : XmlConvert.ToString(IsEncryptProbeRequest.Value);
			// XmlConvert.ToBoolean accepts only "true", "false", "1" or "0" after trimming, so
			// "True" throws here.
			set => IsEncryptProbeRequest = value == null ? (bool?)null : XmlConvert.ToBoolean(value);
		}

        [XmlElement("encrypt.message.channel")]
        public string EncryptMessageChannel
        {
			get => IsEncryptMessageChannel == null ? (string)null : XmlConvert.ToString(IsEncryptMessageChannel.Value);
			set => IsEncryptMessageChannel = value == null ? (bool?)null : XmlConvert.ToBoolean(value);
		}

        [XmlElement("validate.trusted.certificate")]
        public string ValidateTrustedCertificate
        {
			get => IsValidateTrustedCertificate == null ? (string)null : XmlConvert.ToString(IsValidateTrustedCertificate.Value);
			set => IsValidateTrustedCertificate = value == null ? (bool?)null : XmlConvert.ToBoolean(value);
		}
    }
}
