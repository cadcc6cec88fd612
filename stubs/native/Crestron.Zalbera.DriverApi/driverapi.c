/* Stand-in for Crestron.Zalbera.DriverApi.dll, the virtual device drivers of the peripheral host.
 * Each device (microphone, speaker, combined speaker and microphone, camera, monitor) is one flag.
 * A plug with formats succeeds only with at least one format whose values are all positive; it
 * then sets the flag, an unplug clears it, Is*Plugged reports it. InitializeStreams and
 * ResetStreams mark the device streams open or closed. The camera keeps the frame rate of its
 * first format, which the streamer stand-in reads (PluggedCameraFramesPerSecond) for its metric. */
#include <pthread.h>

typedef struct { int ChannelCount; int BitDepth; int SampleRate; } AudioInfoForNative;
typedef struct { int FramesPerSecond; int VWidth; int VHeight; } VideoInfoForNative;

static volatile int microphone, speaker, combined, camera, camera_fps, monitor, streams;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static int audio_ok(const AudioInfoForNative *formats, int count)
{
	int i;

	if (!formats || count <= 0)
		return 0;
	for (i = 0; i < count; i++)
		if (formats[i].ChannelCount <= 0 || formats[i].BitDepth <= 0 || formats[i].SampleRate <= 0)
			return 0;
	return 1;
}

static int video_ok(const VideoInfoForNative *formats, int count)
{
	int i;

	if (!formats || count <= 0)
		return 0;
	for (i = 0; i < count; i++)
		if (formats[i].FramesPerSecond <= 0 || formats[i].VWidth <= 0 || formats[i].VHeight <= 0)
			return 0;
	return 1;
}

static int set_flag(volatile int *flag, int value)
{
	pthread_mutex_lock(&lock);
	*flag = value;
	pthread_mutex_unlock(&lock);
	return 1;
}

int PlugMicrophone(const AudioInfoForNative *formats, int count)
{
	return audio_ok(formats, count) ? set_flag(&microphone, 1) : 0;
}
int UnplugMicrophone(void) { return set_flag(&microphone, 0); }
int IsMicrophonePlugged(void) { return microphone; }

int PlugSpeaker(void) { return set_flag(&speaker, 1); }
int UnplugSpeaker(void) { return set_flag(&speaker, 0); }
int IsSpeakerPlugged(void) { return speaker; }

int PlugCombinedSpeakerMicrophone(const AudioInfoForNative *formats, int count)
{
	return audio_ok(formats, count) ? set_flag(&combined, 1) : 0;
}
int UnplugCombinedSpeakerMicrophone(void) { return set_flag(&combined, 0); }
int IsCombinedSpeakerAndMicrophonePlugged(void) { return combined; }

int PlugCamera(const VideoInfoForNative *formats, int count)
{
	if (!video_ok(formats, count))
		return 0;
	set_flag(&camera_fps, formats[0].FramesPerSecond);
	return set_flag(&camera, 1);
}
int UnplugCamera(void) { set_flag(&camera_fps, 0); return set_flag(&camera, 0); }
int IsCameraPlugged(void) { return camera; }
int PluggedCameraFramesPerSecond(void) { return camera_fps; }

int PlugVirtualMonitor(void) { return set_flag(&monitor, 1); }
int UnplugVirtualMonitor(void) { return set_flag(&monitor, 0); }

void InitializeStreams(void) { set_flag(&streams, 1); }
void ResetStreams(void) { set_flag(&streams, 0); }
