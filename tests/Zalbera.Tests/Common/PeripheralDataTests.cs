namespace Zalbera.Tests.Common
{
	using Crestron.Zalbera.Common.Impl.Peripheral.messaging.data;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using Xunit;

	public class PeripheralDataTests
	{
		[Fact]
		public void AudioFormatRoundTripsUnderItsDeclaredNames()
		{
			var format = new PeripheralAudioFormat { Channels = 2, Format = "s16", SampleRate = 48000 };

			string json = JsonConvert.SerializeObject(format);
			var back = JsonConvert.DeserializeObject<PeripheralAudioFormat>(json);

			Assert.Equal("s16", (string)JObject.Parse(json)["sampleFormat"]);
			Assert.Equal(48000, back.SampleRate);
			Assert.Equal(2, back.Channels);
		}
	}
}
