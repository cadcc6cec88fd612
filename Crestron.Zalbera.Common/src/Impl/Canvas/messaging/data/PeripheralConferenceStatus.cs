/*
 * Holds a peripheral conference status read from JSON by Newtonsoft.Json. The state and block
 * reason stay as raw strings, and their enum values are worked out again on each read by the two
 * static converters. ClientConnected and PeripheralBlocked are plain booleans, and User holds a
 * nested object.
 */
namespace Crestron.Zalbera.Common.Impl.Canvas.messaging.data
{
	using Newtonsoft.Json;

	public class PeripheralConferenceStatus
	{
		public enum PeripheralDeviceState
		{
			Unavailable = 0,
			Available = 1,
			InUse = 2,
			Error = 99,
			invalid = Error,
			available = Available
		}

		public enum PeripheralBlockEnum
		{
			/// <summary>
			/// Reasons other than the one recognised text, including ClientNotConnected, map to
			/// None.
			/// </summary>
			None,
			NoHDMIoutSync,
			ClientNotConnected,
			/// <summary>
			/// These names share values with other members, yet the reason text "RESTART" still
			/// yields None, because ToPeripheralBlockEnum compares text and does not parse enum
			/// names.
			/// </summary>
			RESTART = ClientNotConnected,
			HDMISyncOutBlocked = NoHDMIoutSync,
			NoPeripherals = None
		}

		[JsonProperty("state")]
		public string State
		{
			get;
			set;
		}

		public PeripheralDeviceState StateEnum
		{
			get
			{
				return ToPeripheralDeviceState(State);
			}
		}

		[JsonProperty("isClientConnected")]
		public bool ClientConnected
		{
			get;
			set;
		}

		[JsonProperty("isPeripheralBlocked")]
		public bool PeripheralBlocked
		{
			get;
			set;
		}

		[JsonProperty("peripheralBlockedReason")]
		public string PeripheralBlockedReason
		{
			get;
			set;
		}

		public PeripheralBlockEnum BlockEnum
		{
			get
			{
				return ToPeripheralBlockEnum(PeripheralBlockedReason);
			}
		}

		[JsonProperty("user")]
		public PeripheralConferenceUser User
		{
			get;
			set;
		}

		public static PeripheralBlockEnum ToPeripheralBlockEnum(string toConvert)
		{
			PeripheralBlockEnum retVal = PeripheralBlockEnum.None;
			// A null or empty reason returns None before the comparison, so Equals is never called
			// on null.
			if (string.IsNullOrEmpty(toConvert))
			{
				return retVal;
			}

			// Only this exact text, ignoring case, maps to NoHDMIoutSync.
			if (toConvert.Equals("No HDMI OUT Sync", System.StringComparison.InvariantCultureIgnoreCase))
			{
				retVal = PeripheralBlockEnum.NoHDMIoutSync;
			}
			return retVal;
		}

		public static PeripheralDeviceState ToPeripheralDeviceState(string toConvert)
		{
			// Null or unknown text maps to Error rather than Unavailable.
			PeripheralDeviceState retVal = PeripheralDeviceState.Error;
			PeripheralDeviceState temp;
			// Parsing ignores case and accepts numeric text, so "inuse", "InUse" and "2" all give
			// InUse.
			if (System.Enum.TryParse(toConvert, true, out temp))
			{
				retVal = temp;
			}

			return retVal;
		}
	}
}
