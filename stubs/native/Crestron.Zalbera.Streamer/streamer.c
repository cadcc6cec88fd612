/* Stand-in for Crestron.Zalbera.Streamer.dll, the GStreamer pipeline of the peripheral host. It
 * streams nothing: it keeps the pipeline state. InitializePipeline needs an rtsp:// or rtsps://
 * address and at least one of microphone or camera; it then runs until DisconnectStream, which
 * always succeeds.
 * StartStreaming, PauseStream and PlayStream move a running pipeline between playing and paused;
 * called without a running pipeline they fail and report a ReportOnly error, and each start of a
 * pipeline with a camera reports one framerate metric, the frame rate of the camera's plugged
 * format (the driver stand-in's), through the reporting stand-in's callbacks. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { ReportOnly = 0 };
enum { Framerate = 0 };

static volatile int gstreamer, running, playing, microphone, camera;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* The reporting and driver libraries sit beside this one. */
static void *sibling_symbol(void **handle, const char *library, const char *name)
{
	Dl_info info;
	char path[4096];
	char *slash;

	if (!*handle && dladdr((void *)sibling_symbol, &info) && info.dli_fname) {
		snprintf(path, sizeof path, "%s", info.dli_fname);
		slash = strrchr(path, '/');
		snprintf(slash ? slash + 1 : path, sizeof path - (slash ? (size_t)(slash + 1 - path) : 0),
			 "%s", library);
		*handle = dlopen(path, RTLD_NOW);
	}
	return *handle ? dlsym(*handle, name) : NULL;
}

static void *reporting_symbol(const char *name)
{
	static void *handle;

	return sibling_symbol(&handle, "libCrestron.Zalbera.PeripheralHost.Reporting.so", name);
}

static int camera_framerate(void)
{
	static void *handle;
	int (*fps)(void) = sibling_symbol(&handle, "libCrestron.Zalbera.DriverApi.so", "PluggedCameraFramesPerSecond");

	return fps ? fps() : 0;
}

static void report_error(const char *id, const char *info)
{
	int (*report)(int, const char *, const char *) = reporting_symbol("ReportError");

	if (report)
		report(ReportOnly, id, info);
}

static void report_framerate(long fps)
{
	int (*report)(int, const char *, long) = reporting_symbol("ReportMetric");

	if (report)
		report(Framerate, "stream", fps);
}

void SetEnvironmentVars(const char *tracing, const char *tstate, const char *logging, const char *lstate,
			const char *diagram, const char *dstate, const char *framerate, const char *fstate,
			const char *framerateRate, const char *fvalue, const char *bitrate, const char *bstate,
			const char *bitrateRate, const char *bvalue, const char *interlatency, const char *istate,
			const char *proctime, const char *pstate, const char *scheduletime, const char *sstate,
			const char *queuelevel, const char *qstate, const char *buffer, const char *bustate,
			const char *userSettingsPath, const char *logPath)
{
	const char *pairs[] = { tracing, tstate, logging, lstate, diagram, dstate, framerate, fstate,
				framerateRate, fvalue, bitrate, bstate, bitrateRate, bvalue, interlatency, istate,
				proctime, pstate, scheduletime, sstate, queuelevel, qstate, buffer, bustate };
	size_t i;

	for (i = 0; i < sizeof pairs / sizeof pairs[0]; i += 2)
		if (pairs[i] && pairs[i + 1])
			setenv(pairs[i], pairs[i + 1], 1);
	if (userSettingsPath)
		setenv("host_log_dir", userSettingsPath, 1);
	if (logPath)
		setenv("GST_DEBUG_FILE", logPath, 1);
}

void InitializeGStreamer(void) { gstreamer = 1; }

int InitializePipeline(const char *url, const char *certificate, const char *audioCaps, const char *videoCaps,
		       int isAudioProvided, int isVideoProvided, int secureRTSP)
{
	const char *scheme = secureRTSP ? "rtsps://" : "rtsp://";

	if (!url || strncmp(url, scheme, strlen(scheme)) != 0 || url[strlen(scheme)] == '\0')
		return 0;
	if (!isAudioProvided && !isVideoProvided)
		return 0;
	pthread_mutex_lock(&lock);
	microphone = isAudioProvided;
	camera = isVideoProvided;
	running = 1;
	playing = 0;
	pthread_mutex_unlock(&lock);
	return 1;
}

int StartStreaming(int type, int makeCrestronDeviceAsDefault)
{
	int result, fps;

	pthread_mutex_lock(&lock);
	result = running;
	if (result)
		playing = 1;
	fps = camera ? camera_framerate() : 0;
	pthread_mutex_unlock(&lock);
	if (!result)
		report_error("StartStreaming", "no pipeline is running");
	else if (fps > 0)
		report_framerate(fps);
	return result;
}

int PauseStream(void)
{
	int result;

	pthread_mutex_lock(&lock);
	result = running;
	if (result)
		playing = 0;
	pthread_mutex_unlock(&lock);
	if (!result)
		report_error("PauseStream", "no pipeline is running");
	return result;
}

int PlayStream(void)
{
	int result;

	pthread_mutex_lock(&lock);
	result = running;
	if (result)
		playing = 1;
	pthread_mutex_unlock(&lock);
	if (!result)
		report_error("PlayStream", "no pipeline is running");
	return result;
}

int DisconnectStream(void)
{
	pthread_mutex_lock(&lock);
	running = playing = microphone = camera = 0;
	pthread_mutex_unlock(&lock);
	return 1;
}

int IsRunning(void) { return running; }

int SetDefaultAudioDevice(const char *id, int timeout)
{
	return id && *id;
}
