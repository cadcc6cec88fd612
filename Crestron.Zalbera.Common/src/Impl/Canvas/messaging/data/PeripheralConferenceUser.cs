/*
 * JSON-mapped user record holding an API version, a user name and a UUID, with no behaviour of its
 * own.
 */
namespace Crestron.Zalbera.Common.Impl.Canvas.messaging.data
{
	using Newtonsoft.Json;

	public class PeripheralConferenceUser
	{
		[JsonProperty("apiVersion")]
		public int ApiVersion
		{
			get; set;
		}

		[JsonProperty("username")]
		public string UserName
		{
			get; set;
		}

		[JsonProperty("uuid")]
		public string UUID
		{
			get; set;
		}
	}
}
