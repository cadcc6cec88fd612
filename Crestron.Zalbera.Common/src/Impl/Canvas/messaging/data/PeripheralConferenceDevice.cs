/*
 * Describes one peripheral as it appears in JSON. The type and subtype stay as raw strings and are
 * parsed into enums each time SubTypeEnum or DTypeEnum is read. Unrecognised text maps to
 * Undefined, so a device of a kind not listed still deserializes. GenerateHash builds a
 * pipe-joined key from a few identity fields, and ToString shows the name, type and subtype in
 * both raw and parsed form.
 */
namespace Crestron.Zalbera.Common.Impl.Canvas.messaging.data
{
	using Newtonsoft.Json;

	public class PeripheralConferenceDevice
	{
		public enum PeripheralDeviceSubType
		{
			Undefined			= 0, // Makes parsing simple.  When in doubt this is the type.
			Microphone			= 1001,
			Speaker				= 1002,
			Speakerphone		= 1003,
			Webcam				= 2001,
			Display				= 2002,
			TouchInput			= 3001,
			MouseInput			= 3002,
			Trackpad			= 3003
		}

		public enum PeripheralDeviceType
		{
			Undefined	= 0, // Makes parsing simple.  When in doubt this is the type.
			Audio		= 1,
			Video		= 2,
			HID			= 3,
			AudioVideo  = 4,
			audio		= Audio,
			video		= Video,
			hid			= HID,
			audiovideo	= AudioVideo
		}

		[JsonProperty("description")]
		public string Description
		{
			get;
			set;
		}

		[JsonProperty("deviceClass")]
		public string DeviceClass
		{
			get;
			set;
		}

		[JsonProperty("deviceSubClass")]
		public string DeviceSubClass
		{
			get;
			set;
		}

		[JsonProperty("manufacturer")]
		public string Manufacturer
		{
			get;
			set;
		}

		[JsonProperty("name")]
		public string Name
		{
			get;
			set;
		}

		[JsonProperty("productName")]
		public string ProductName
		{
			get;
			set;
		}

		[JsonProperty("serialNumber")]
		public string SerialNumber
		{
			get;
			set;
		}

		[JsonProperty("state")]
		public string State
		{
			get;
			set;
		}

		[JsonProperty("subtype")]
		public string SubType
		{
			get;
			set;
		}

		public PeripheralDeviceSubType SubTypeEnum
		{
			get
			{
				return ToPeripheralDeviceSubType(SubType);
			}
		}

		[JsonProperty("type")]
		public string DType
		{
			get;
			set;
		}

		public PeripheralDeviceType DTypeEnum
		{
			get
			{
				return ToPeripheralDeviceType(DType);
			}
		}

		[JsonProperty("uuid")]
		public string UUID
		{
			get;
			set;
		}

		[JsonProperty("vendorID")]
		public string VendorID
		{
			get;
			set;
		}

		[JsonProperty("productID")]
		public string ProductID
		{
			get;
			set;
		}

		/// <summary>
		/// Null or empty fields become "-", but DType is used as is, so a null type gives an empty
		/// first segment. VendorID fills both the third and the fifth segment. For example, DType
		/// "audio", empty ProductName, VendorID "1234" and null UUID give "audio|-|1234|-|1234".
		/// </summary>
		public string GenerateHash()
		{
			return this.DType + "|" + (string.IsNullOrEmpty(this.ProductName) ? "-" : this.ProductName) + "|" + (string.IsNullOrEmpty(this.VendorID) ? "-" : this.VendorID) + "|" + (string.IsNullOrEmpty(this.UUID) ? "-" : this.UUID) + "|" + (string.IsNullOrEmpty(this.VendorID) ? "-" : this.VendorID);
		}

		public override string ToString()
		{
			return $"Name: {this.Name}|DType: {this.DType}, {this.DTypeEnum}|SubType: {this.SubType}, {this.SubTypeEnum}";
		}

		/// <summary>
		/// Enum.TryParse ignores case and also accepts numbers: "Video", "video" and "2" all give
		/// Video. Null, empty or "camera" fail and leave Undefined. A number with no named member,
		/// such as "7", still parses and is returned as that value.
		/// </summary>
		public static PeripheralDeviceType ToPeripheralDeviceType(string toConvert)
		{
			PeripheralDeviceType retVal = PeripheralDeviceType.Undefined;
			PeripheralDeviceType temp;
			if (System.Enum.TryParse(toConvert, true, out temp))
			{
				retVal = temp;
			}

			return retVal;
		}

		public static PeripheralDeviceSubType ToPeripheralDeviceSubType(string toConvert)
		{
			PeripheralDeviceSubType retVal = PeripheralDeviceSubType.Undefined;
			PeripheralDeviceSubType temp;
			if (System.Enum.TryParse(toConvert, true, out temp))
			{
				retVal = temp;
			}

			return retVal;
		}
	}
}
