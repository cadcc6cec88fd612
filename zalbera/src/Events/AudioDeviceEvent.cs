/*
 * Carries a mute setting for the default audio device and a flag saying whether the app started
 * the change.
 */
namespace zalbera.Events
{
	public class AudioDeviceEvent
	{
		public bool MuteDefaultAudioDevice { get; set; }

		public bool IsAppInitiated { get; set; }

		public AudioDeviceEvent(bool muteDefaultAudioDevice)
		{
			MuteDefaultAudioDevice = muteDefaultAudioDevice;
			// With no origin given, the change counts as started by the app.
			IsAppInitiated = true;
		}

		public AudioDeviceEvent(bool muteDefaultAudioDevice, bool isAppInitiated)
		{
			MuteDefaultAudioDevice = muteDefaultAudioDevice;
			IsAppInitiated = isAppInitiated;
		}
	}
}
