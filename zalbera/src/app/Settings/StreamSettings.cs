/*
 * Maps the XML stream section to nullable typed properties that XML ignores; each string property
 * carries the element text and converts it on every get and set, so a missing element leaves its
 * typed value null and a null value omits the element on save.
 */
using static zalbera.app.Settings.Settings;

namespace zalbera.app.Settings
{
	using System;
	using System.Xml;
	using System.Xml.Serialization;

	/// <summary>
	/// Streaming section; the booleans throw on invalid text, while user.locked falls back to null.
	/// </summary>
	public class StreamSettings
    {
        [XmlIgnore]
        public bool? IsRealTime { get; set; }

        [XmlIgnore]
        public bool? ShowResponseTime { get; set; }

        [XmlIgnore]
        public bool? ShowOutlineBorder { get; set; }

        [XmlIgnore]
        public UserLockedOptions? UserLockedOption { get; set; }

        [XmlElement("real.time")]
        public string RealTime
        {
			// XmlConvert writes lowercase "true" or "false".
			get => IsRealTime == null ? (string)null : XmlConvert.ToString(IsRealTime.Value);
			// XmlConvert.ToBoolean accepts "true", "false", "1" or "0" after trimming whitespace,
			// so "1" gives true while "yes" throws FormatException.
			set => IsRealTime = value == null ? (bool?)null : XmlConvert.ToBoolean(value);
		}

        [XmlElement("show.response.time")]
        public string ShowResponseTimeValue
        {
			get => ShowResponseTime == null ? (string)null : XmlConvert.ToString(ShowResponseTime.Value);
			set => ShowResponseTime = value == null ? (bool?)null : XmlConvert.ToBoolean(value);
		}

        [XmlElement("show.outline.border")]
        public string ShowOutlineBorderValue
        {
			get => ShowOutlineBorder == null ? (string)null : XmlConvert.ToString(ShowOutlineBorder.Value);
			set => ShowOutlineBorder = value == null ? (bool?)null : XmlConvert.ToBoolean(value);
		}

        /// <summary>
        /// Case-insensitive enum parse; an unknown name or a missing element gives null.
        /// </summary>
        [XmlElement("user.locked")]
        public string UserLocked
        {
			get => UserLockedOption?.ToString();
			// A null value makes TryParse return false, giving null, and a value such as
			// "READONLY" matches regardless of case.
			set => UserLockedOption = Enum.TryParse(value, ignoreCase: true, out UserLockedOptions option) ? option : (UserLockedOptions?)null;
		}
    }
}
