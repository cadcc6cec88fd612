/*
 * JSON-mapped video frame rate and size. ToPropertiesString gives [ null ] for null; otherwise fps
 * 30, height 720 and width 1280 print [ fps= 30 · height= 720 · width= 1280 ].
 */
namespace Crestron.Zalbera.Common.Impl.Peripheral.messaging.data
{
	using Newtonsoft.Json;

	public class PeripheralVideoFormat
	{
		[JsonProperty("fps")]
		public int Fps { get; set; }

		[JsonProperty("height")]
		public int Height { get; set; }

		[JsonProperty("width")]
		public int Width { get; set; }

		public override string ToString()
		{
			return "PeripheralVideoFormat" + ToPropertiesString(this);
		}

		public static string ToPropertiesString(PeripheralVideoFormat self)
		{
			if (self == null)
			{
				return "[ null ]";
			}

			return $"[ fps= {self.Fps} · height= {self.Height} · width= {self.Width} ]";
		}
	}
}
