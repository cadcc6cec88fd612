namespace Zalbera.Tests.Peripheral
{
	using Crestron.Zalbera.PeripheralLib;
	using Xunit;

	/// <summary>
	/// The peripheral host's stream type: the letters of its -s argument, and the numbers its
	/// WCF operations accept (run in-process on the native stand-ins).
	/// </summary>
	public class HostStreamTypeTests
	{
		[Fact]
		public void LettersAnywhereSelectTheStreamsIgnoringCase()
		{
			Assert.Equal(StreamType.AudioPlayback | StreamType.VideoPlayback, Letters("MC"));
			Assert.Equal(StreamType.AudioPlayback | StreamType.VideoPlayback, Letters("camera"));
			Assert.Equal(StreamType.All, Letters("mics"));
			Assert.Equal(StreamType.Invalid, Letters("x"));
		}

		[Fact]
		public void OnlyTypesOneToSevenAreAccepted()
		{
			var streamer = new CrestronStreamer();

			Assert.False(streamer.Disconnect(0));
			Assert.False(streamer.Disconnect(8));
			Assert.True(streamer.Disconnect(1));
			Assert.True(streamer.Disconnect(7));
		}

		private static StreamType Letters(string argument)
		{
			StreamType streamType = StreamType.Invalid;
			CrestronStreamer.GetOverrideStreamType(argument, ref streamType);
			return streamType;
		}
	}
}
