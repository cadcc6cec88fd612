/*
 * Plain holder for a UUID, an availability flag with an unavailable reason, audio, video and HID
 * presence flags and a peripherals-changed flag; it has no logic.
 */
namespace Crestron.Zalbera.Common.Interfaces.Peripheral
{
	using Zalbera.Common.Impl.Canvas.messaging.data;

	public class LastConferenceState
	{
		public string UUID {get; set;}
		public bool WCIsAvailable{get; set;}
		public PeripheralConferenceStatus.PeripheralBlockEnum WCUnavailableReason {get;set;}
		public bool HasAudio {get; set;}
		public bool HasVideo {get; set;}
		public bool HasHID {get; set;}
		public bool PeripheralsChanged{get; set;}
	}
}
