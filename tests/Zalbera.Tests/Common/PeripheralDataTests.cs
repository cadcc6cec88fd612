/*
 * Checks how the peripheral status and device parsers turn text into enum values, above all which
 * value each falls back to for text it does not know.
 */
namespace Zalbera.Tests.Common
{
	using Crestron.Zalbera.Common.Impl.Canvas.messaging.data;
	using Xunit;
	using BlockReason = Crestron.Zalbera.Common.Impl.Canvas.messaging.data.PeripheralConferenceStatus.PeripheralBlockEnum;
	using DeviceState = Crestron.Zalbera.Common.Impl.Canvas.messaging.data.PeripheralConferenceStatus.PeripheralDeviceState;
	using DeviceType = Crestron.Zalbera.Common.Impl.Canvas.messaging.data.PeripheralConferenceDevice.PeripheralDeviceType;

	public class PeripheralDataTests
	{
		[Fact]
		public void StateTypeAndBlockTextsFallBackWhenUnknown()
		{
			// An unknown state text and a null one both give Error instead of an exception.
			Assert.Equal(DeviceState.Error, PeripheralConferenceStatus.ToPeripheralDeviceState("unknown-text"));
			Assert.Equal(DeviceState.Error, PeripheralConferenceStatus.ToPeripheralDeviceState(null));
			// A device type text outside the known names gives Undefined.
			Assert.Equal(DeviceType.Undefined, PeripheralConferenceDevice.ToPeripheralDeviceType("printer"));
			// Only the HDMI text, in any case, gives a reason; every other text is None.
			Assert.Equal(BlockReason.NoHDMIoutSync, PeripheralConferenceStatus.ToPeripheralBlockEnum("no hdmi out sync"));
			Assert.Equal(BlockReason.None, PeripheralConferenceStatus.ToPeripheralBlockEnum("ClientNotConnected"));
		}
	}
}
