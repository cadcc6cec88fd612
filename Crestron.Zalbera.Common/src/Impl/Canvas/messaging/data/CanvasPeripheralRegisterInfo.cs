/*
 * Registration reply that adds API version, UUID and service name to the base transaction fields.
 * ToString shows only these three, not the inherited ones.
 */
namespace Crestron.Zalbera.Common.Impl.Canvas.messaging.data
{
	using Newtonsoft.Json;

	public class CanvasPeripheralRegisterInfo : PeripheralTransactionResult
	{
		[JsonProperty("apiVersion")]
		public int ApiVersion
		{
			get;
			set;
		}

		[JsonProperty("uuid")]
		public string Uuid
		{
			get;
			set;
		}

		[JsonProperty("serviceName")]
		public string ServiceName
		{
			get;
			set;
		}

		public override string ToString()
		{
			return "CanvasPeripheralRegisterInfo" + ToPropertiesString(this);
		}

		/// <summary>
		/// Returns [ null ] for a null argument instead of throwing.
		/// </summary>
		public static string ToPropertiesString(CanvasPeripheralRegisterInfo self)
		{
			if (self == null)
			{
				return "[ null ]";
			}

			return "[ apiVersion= " + self.ApiVersion + " · uuid= " + self.Uuid + "· serviceName= " + self.ServiceName + "]";
		}
	}
}
