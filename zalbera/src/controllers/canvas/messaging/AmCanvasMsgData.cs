/*
 * Defines JSON data types for canvas messaging: a receiver configuration and a disconnect request.
 * Each has a ToString override that appends a bracketed property list from a static helper, and
 * that helper returns "[ null ]" when given a null instance.
 */
using System;

using Newtonsoft.Json;

using zalbera.services.canvas.messaging.data;

namespace zalbera.controllers.canvas.messaging
{
	public class CanvasZalbeRaReceiverConfig
	{
		/// <summary>
		/// Required.Default lets each of these properties be missing from incoming JSON without a
		/// deserialization error.
		/// </summary>
		[JsonProperty("HostName", Required = Required.Default)]
		public string HostName { get; set; }
		[JsonProperty("UUID", Required = Required.Default)]
		public string Uuid { get; set; }
		[JsonProperty("SystemName", Required = Required.Default)]
		public string SystemName { get; set; }
		[JsonProperty("PasscodeRequired", Required = Required.Default)]
		public bool PasscodeRequired { get; set; }
		[JsonProperty("Features", Required = Required.Default)]
		public Feature[] Features { get; set; }
		public override string ToString()
		{
			return "CanvasZalbeRaReceiverConfig" + ToPropertiesString(this);
		}
		/// <summary>
		/// Features is left out of the returned string.
		/// </summary>
		public static string ToPropertiesString(CanvasZalbeRaReceiverConfig self)
		{
			if (self == null)
				return "[ null ]";
			return "[ hostName= " + self.HostName +
			       " · UUID= " + self.Uuid +
				   "· systemName= " + self.SystemName +
			       "· passcodeRequired= " + self.PasscodeRequired + "]";
		}
	}

	public class CanvasDisconnect : CanvasMessage
	{
		public override string ToString()
		{
			return "CanvasDisconnect" + CanvasMessage.ToPropertiesString(this);
		}
	}

	public class CanvasDisconnectReq
	{
		/// <summary>
		/// Serialized under the lowercase key channelId, unlike the capitalized keys of the
		/// receiver config.
		/// </summary>
		[JsonProperty("channelId")]
		public string ChannelId { get; set; }

		public override string ToString()
		{
			return String.Format("CanvasDisconnectReq{0}",ToPropertiesString(this));
		}

		public static string ToPropertiesString(CanvasDisconnectReq self)
		{
			if (self == null)
				return "[ null ]";
			return String.Format("[ channelId= {0}]",self.ChannelId);
		}
	}
}
