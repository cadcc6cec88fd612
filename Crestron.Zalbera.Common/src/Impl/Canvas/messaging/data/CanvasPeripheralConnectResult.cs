/*
 * Connect reply that adds a URL and a certificate to the base transaction fields. ToString prints
 * only these two, not the inherited id, message or code.
 */
namespace Crestron.Zalbera.Common.Impl.Canvas.messaging.data
{
	using Newtonsoft.Json;

	public class CanvasPeripheralConnectResult : PeripheralTransactionResult
	{
		[JsonProperty("url")]
		public string URL
		{
			get;
			set;
		}

		[JsonProperty("certificate")]
		public string Certificate
		{
			get;
			set;
		}

		public override string ToString()
		{
			return "CanvasPeripheralConnectResult" + ToPropertiesString(this);
		}

		public static string ToPropertiesString(CanvasPeripheralConnectResult self)
		{
			if (self == null)
			{
				return "[ null ]";
			}

			return "[ url= " + self.URL + "  certificate= " + self.Certificate + "]";
		}
	}
}
