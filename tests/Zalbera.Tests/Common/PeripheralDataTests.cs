namespace Zalbera.Tests.Common
{
	using System;
	using System.Linq;
	using Crestron.Zalbera.Common.Impl.Canvas.messaging.data;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using Xunit;
	using BlockReason = Crestron.Zalbera.Common.Impl.Canvas.messaging.data.PeripheralConferenceStatus.PeripheralBlockEnum;
	using DeviceState = Crestron.Zalbera.Common.Impl.Canvas.messaging.data.PeripheralConferenceStatus.PeripheralDeviceState;
	using DeviceType = Crestron.Zalbera.Common.Impl.Canvas.messaging.data.PeripheralConferenceDevice.PeripheralDeviceType;

	public class PeripheralDataTests
	{
		/// <summary>
		/// A status message as the receiver sends it, under the names the classes declare.
		/// </summary>
		private const string StatusChanged = @"{
			""conferencingStatus"": { ""state"": ""InUse"", ""isClientConnected"": true, ""isPeripheralBlocked"": true,
				""peripheralBlockedReason"": ""No HDMI OUT Sync"", ""user"": { ""apiVersion"": 2, ""username"": ""ann"", ""uuid"": ""u-1"" } },
			""devices"": [ { ""description"": ""cam"", ""deviceClass"": ""c"", ""deviceSubClass"": ""s"", ""manufacturer"": ""m"", ""name"": ""Cam"",
				""productName"": ""P"", ""serialNumber"": ""42"", ""state"": ""available"", ""subtype"": ""Webcam"", ""type"": ""video"",
				""uuid"": ""d-1"", ""vendorID"": ""v"", ""productID"": ""p"" } ],
			""videoFormats"": [ { ""fps"": 30, ""height"": 720, ""width"": 1280 } ],
			""audioFormats"": [ { ""channels"": 2, ""sampleFormat"": ""s16"", ""sampleRate"": 48000 } ],
			""stateID"": 7 }";

		[Fact]
		public void StatusMessageRoundTripsUnderItsDeclaredNames()
		{
			var original = JObject.Parse(StatusChanged);

			var status = JsonConvert.DeserializeObject<PeripheralStatusChangedEventArgs>(StatusChanged);
			var again = JObject.Parse(JsonConvert.SerializeObject(status));

			// Every value sent comes back under the same name (the derived enum properties are extra).
			foreach (var value in original.Descendants().OfType<JValue>())
				Assert.Equal(value, again.SelectToken(value.Path));
			Assert.Equal(DeviceState.InUse, status.conferencingStatus.StateEnum);
			Assert.Equal(BlockReason.NoHDMIoutSync, status.conferencingStatus.BlockEnum);
			Assert.Equal(DeviceType.Video, status.devices.Single().DTypeEnum);
			Assert.Equal(PeripheralConferenceDevice.PeripheralDeviceSubType.Webcam, status.devices.Single().SubTypeEnum);
		}

		[Fact]
		public void TransactionResultsRoundTripWithTheirBaseFields()
		{
			const string register = @"{ ""apiVersion"": 1, ""uuid"": ""u-2"", ""serviceName"": ""svc"", ""transactionId"": ""t-1"", ""message"": ""ok"", ""code"": 0 }";
			const string connect = @"{ ""url"": ""wss://127.0.0.1:1/x"", ""certificate"": ""c"", ""transactionId"": ""t-2"", ""message"": ""no"", ""code"": 5 }";

			foreach (var pair in new[] { Tuple.Create(register, typeof(CanvasPeripheralRegisterInfo)), Tuple.Create(connect, typeof(CanvasPeripheralConnectResult)) })
			{
				var again = JObject.FromObject(JsonConvert.DeserializeObject(pair.Item1, pair.Item2));
				Assert.True(JToken.DeepEquals(JObject.Parse(pair.Item1), again), again.ToString());
			}
		}

		[Fact]
		public void StateTypeAndBlockTextsFallBackWhenUnknown()
		{
			Assert.Equal(DeviceState.Error, PeripheralConferenceStatus.ToPeripheralDeviceState("unknown-text"));
			Assert.Equal(DeviceState.Error, PeripheralConferenceStatus.ToPeripheralDeviceState(null));
			Assert.Equal(DeviceType.Undefined, PeripheralConferenceDevice.ToPeripheralDeviceType("printer"));
			// Only the HDMI text, in any case, gives a reason; every other text is None.
			Assert.Equal(BlockReason.NoHDMIoutSync, PeripheralConferenceStatus.ToPeripheralBlockEnum("no hdmi out sync"));
			Assert.Equal(BlockReason.None, PeripheralConferenceStatus.ToPeripheralBlockEnum("ClientNotConnected"));
		}
	}
}
