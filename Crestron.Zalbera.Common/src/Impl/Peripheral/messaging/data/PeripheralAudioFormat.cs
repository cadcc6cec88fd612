/*
 * JSON-mapped audio format holding a channel count, a sample format string and a sample rate.
 * ToPropertiesString returns [ null ] for null and labels Format as "bit depth format", for
 * example "channels= 2 · ... · sample rate= 48000".
 */
namespace Crestron.Zalbera.Common.Impl.Peripheral.messaging.data
{
	using Newtonsoft.Json;

	public class PeripheralAudioFormat
	{
		[JsonProperty("channels")]
		public int Channels { get; set; }
		[JsonProperty("sampleFormat")]
		public string Format { get; set; }
		[JsonProperty("sampleRate")]
		public int SampleRate { get; set; }

		public override string ToString()
		{
			return "PeripheralAudioFormat" + ToPropertiesString(this);
		}

		public static string ToPropertiesString(PeripheralAudioFormat self)
		{
			if (self == null)
			{
				return "[ null ]";
			}

			return $"[ channels= {self.Channels} · bit depth format= {self.Format} · sample rate= {self.SampleRate} ]";
		}
	}
}
