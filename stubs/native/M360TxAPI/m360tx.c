/*
 * Stand-in for M360TxAPI, the native m360 sender library that m360.net wraps (its DllImports
 * are in m360.net/src/m360/net/M360Tx.cs, class M360Tx.Native). It captures and encodes nothing:
 * it keeps the sender's state and settings, carries the session's JSON messages over TCP to the
 * address and port the caller gives (47000 by default) and calls the registered status callback.
 *
 * Session channel: one JSON text a line ('\n'-terminated, UTF-8) both ways.
 *   M360TxSendMessage writes the message's bytes and a '\n';
 *   each line read is handed to the callback as MessageReceived with a Message {data, length};
 *   the end of the connection (by either side) is reported once as DisconnectEnd.
 * Query channel: a connection of its own, one exchange of text lines.
 *   M360TxQuery writes "QUERY\n"; the receiver answers one line of four tab-separated fields,
 *   "<name>\t<version>\t<product>\t<product name>\n" (name "<12 hex>@<host>", product its
 *   capability flags as a decimal number), and the query closes the connection.
 * Discovery (Bonjour) finds nothing. A failure returns 0 and keeps its status as the last error.
 */
#include <netdb.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

#define M360_SUCCESS             1
#define M360_FAIL                0
#define DEFAULT_PORT             47000

/* status codes (M360Tx.StatusCodes) */
#define ST_NOT_INITIALIZED       0x00010004
#define ST_INVALID_PARAMETER     0x00010001
#define ST_NOT_IN_SESSION        0x00010006
#define ST_INVALID_ADDRESS       0x0001000C
#define ST_CONNECTION_SOCKET     0x00040001
#define ST_CONNECTION_NETWORK    0x00040002
#define ST_DISCONNECT_END        0x00080001
#define ST_MESSAGE_RECEIVED      0x00090000

typedef void (*StatusHandler)(int status, void *data);

#pragma pack(push, 1)
typedef struct { void *data; uint32_t length; } Message;
typedef struct { const char *password; const char *address; uint16_t port; uint16_t display; } DeviceParameters;
typedef struct { const uint16_t *id; const char *password; const char *address; uint16_t port; } DeviceAudioParameters;
typedef struct { uint8_t name[256]; char address[32]; char port[16]; int32_t product; uint8_t version[76]; uint8_t productName[128]; } DeviceEntry;
typedef struct { uint32_t fps, width, height, bitrate, keyInterval; int32_t bufferMode; } DeviceVideoParameters;
typedef struct { uint32_t fps, bps; } Metrics;
#pragma pack(pop)

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static StatusHandler handler;
static int initialized;
static int last_error;
static int session = -1;
static pthread_t reader;
static int has_reader;
static int video, audio, paused, muted, display_id, log_console, log_file;
static int encrypt_probe, encrypt_message, validate_certificate;
static DeviceVideoParameters video_settings;
static char device_id[128];
static int discovery_handle;

static int fail(int status)
{
	last_error = status;
	return M360_FAIL;
}

static void raise_status(int status, void *data)
{
	StatusHandler cb = handler;
	if (cb)
		cb(status, data);
}

/* Opens a TCP connection to address:port; -1 and the last error set on failure. */
static int open_connection(const char *address, int port)
{
	struct addrinfo hints, *found = NULL, *item;
	char service[16];
	int fd = -1;

	if (!address || !*address) {
		last_error = ST_INVALID_ADDRESS;
		return -1;
	}
	memset(&hints, 0, sizeof hints);
	hints.ai_family = AF_UNSPEC;
	hints.ai_socktype = SOCK_STREAM;
	snprintf(service, sizeof service, "%d", port > 0 ? port : DEFAULT_PORT);
	if (getaddrinfo(address, service, &hints, &found) != 0) {
		last_error = ST_INVALID_ADDRESS;
		return -1;
	}
	for (item = found; item; item = item->ai_next) {
		fd = socket(item->ai_family, item->ai_socktype, item->ai_protocol);
		if (fd < 0)
			continue;
		if (connect(fd, item->ai_addr, item->ai_addrlen) == 0)
			break;
		close(fd);
		fd = -1;
	}
	freeaddrinfo(found);
	if (fd < 0)
		last_error = ST_CONNECTION_SOCKET;
	return fd;
}

/* Reads the session's lines until the connection ends, then reports DisconnectEnd. */
static void *read_session(void *arg)
{
	int fd = (int)(intptr_t)arg;
	size_t size = 4096, used = 0;
	char *buffer = malloc(size);
	ssize_t count;

	while (buffer && (count = recv(fd, buffer + used, size - used, 0)) > 0) {
		size_t start = 0, i;
		used += (size_t)count;
		for (i = 0; i < used; ++i) {
			if (buffer[i] != '\n')
				continue;
			if (i > start) {
				Message message = { buffer + start, (uint32_t)(i - start) };
				raise_status(ST_MESSAGE_RECEIVED, &message);
			}
			start = i + 1;
		}
		memmove(buffer, buffer + start, used - start);
		used -= start;
		if (used == size) {
			char *larger = realloc(buffer, size * 2);
			if (!larger)
				break;
			buffer = larger;
			size *= 2;
		}
	}
	free(buffer);

	pthread_mutex_lock(&lock);
	if (session == fd) {
		session = -1;
		video = audio = paused = 0;
	}
	pthread_mutex_unlock(&lock);
	close(fd);
	raise_status(ST_DISCONNECT_END, NULL);
	return NULL;
}

/* Ends the session; its reader closes the socket and has reported DisconnectEnd on return
 * (unless called from the reader itself, by a callback). */
static void end_session(void)
{
	pthread_t ended;
	int joinable;

	pthread_mutex_lock(&lock);
	if (session >= 0) {
		shutdown(session, SHUT_RDWR);
		session = -1;
	}
	video = audio = paused = 0;
	ended = reader;
	joinable = has_reader;
	has_reader = 0;
	pthread_mutex_unlock(&lock);
	if (!joinable)
		return;
	if (pthread_equal(ended, pthread_self()))
		pthread_detach(ended);
	else
		pthread_join(ended, NULL);
}

int M360TxInit(StatusHandler cb)
{
	handler = cb;
	initialized = 1;
	last_error = 0;
	return M360_SUCCESS;
}

int M360TxUninit(void)
{
	end_session();
	initialized = 0;
	return M360_SUCCESS;
}

int M360TxQuery(DeviceEntry *entry)
{
	char answer[512], *field[4], *next;
	size_t used = 0;
	ssize_t count = 0;
	int fd, i;

	if (!initialized)
		return fail(ST_NOT_INITIALIZED);
	if (!entry)
		return fail(ST_INVALID_PARAMETER);
	fd = open_connection(entry->address, atoi(entry->port));
	if (fd < 0)
		return M360_FAIL;
	if (send(fd, "QUERY\n", 6, MSG_NOSIGNAL) == 6)
		while (used < sizeof answer - 1 && !memchr(answer, '\n', used)
		       && (count = recv(fd, answer + used, sizeof answer - 1 - used, 0)) > 0)
			used += (size_t)count;
	close(fd);
	answer[used] = 0;
	next = strchr(answer, '\n');
	if (!next)
		return fail(ST_CONNECTION_NETWORK);
	*next = 0;
	for (i = 0, next = answer; i < 4; ++i) {
		field[i] = next;
		next = next ? strchr(next, '\t') : NULL;
		if (next)
			*next++ = 0;
	}
	if (!field[3])
		return fail(ST_CONNECTION_NETWORK);

	memset(entry->name, 0, sizeof entry->name);
	snprintf((char *)entry->name, sizeof entry->name, "%s", field[0]);
	memset(entry->version, 0, sizeof entry->version);
	snprintf((char *)entry->version, sizeof entry->version, "%s", field[1]);
	entry->product = (int32_t)strtoul(field[2], NULL, 10);
	memset(entry->productName, 0, sizeof entry->productName);
	snprintf((char *)entry->productName, sizeof entry->productName, "%s", field[3]);
	return M360_SUCCESS;
}

int M360TxDiscoveryAlloc(void **handle)
{
	if (!initialized)
		return fail(ST_NOT_INITIALIZED);
	*handle = &discovery_handle;
	return M360_SUCCESS;
}

int M360TxDiscoveryGetCount(void *handle, int *count)
{
	*count = 0;
	return handle ? M360_SUCCESS : fail(ST_INVALID_PARAMETER);
}

int M360TxDiscoveryGetNext(void *handle, int index, DeviceEntry *entry)
{
	(void)handle; (void)index; (void)entry;
	return fail(ST_INVALID_PARAMETER);
}

int M360TxDiscoveryFree(void *handle)
{
	return handle ? M360_SUCCESS : fail(ST_INVALID_PARAMETER);
}

int M360TxConnect(DeviceParameters parameters)
{
	int fd, started;

	if (!initialized)
		return fail(ST_NOT_INITIALIZED);
	end_session();
	fd = open_connection(parameters.address, parameters.port);
	if (fd < 0)
		return M360_FAIL;

	pthread_mutex_lock(&lock);
	session = fd;
	display_id = parameters.display;
	started = has_reader = pthread_create(&reader, NULL, read_session, (void *)(intptr_t)fd) == 0;
	if (!started)
		session = -1;
	pthread_mutex_unlock(&lock);
	if (!started) {
		close(fd);
		return fail(ST_CONNECTION_NETWORK);
	}
	return M360_SUCCESS;
}

int M360TxDisconnect(void)
{
	end_session();
	return M360_SUCCESS;
}

static int set_in_session(int *state, int value)
{
	int result;

	pthread_mutex_lock(&lock);
	if (session < 0) {
		result = fail(ST_NOT_IN_SESSION);
	} else {
		*state = value;
		if (state == &video)
			paused = 0;
		result = M360_SUCCESS;
	}
	pthread_mutex_unlock(&lock);
	return result;
}

int M360TxStartVideo(DeviceParameters parameters)
{
	display_id = parameters.display;
	return set_in_session(&video, 1);
}

int M360TxStartAudio(DeviceAudioParameters parameters)
{
	(void)parameters;
	return set_in_session(&audio, 1);
}

int M360TxPause(void)
{
	return set_in_session(&paused, 1);
}

int M360TxStopVideo(void)
{
	return set_in_session(&video, 0);
}

int M360TxStopAudio(void)
{
	return set_in_session(&audio, 0);
}

int M360TxVideoSource(int id)
{
	display_id = id;
	return M360_SUCCESS;
}

int M360TxVideoSetting(DeviceVideoParameters parameters)
{
	video_settings = parameters;
	return M360_SUCCESS;
}

int M360TxMute(int mute)
{
	muted = mute;
	return M360_SUCCESS;
}

int M360TxGetLastError(void)
{
	return last_error;
}

int M360TxSendMessage(Message message)
{
	const char *data = message.data;
	size_t left = message.length;
	int result = M360_SUCCESS;

	if (!data || !left)
		return fail(ST_INVALID_PARAMETER);

	pthread_mutex_lock(&lock);
	if (session < 0) {
		result = fail(ST_NOT_IN_SESSION);
	} else {
		while (left > 0) {
			ssize_t sent = send(session, data, left, MSG_NOSIGNAL);
			if (sent <= 0) {
				result = fail(ST_CONNECTION_NETWORK);
				break;
			}
			data += sent;
			left -= (size_t)sent;
		}
		if (result == M360_SUCCESS && send(session, "\n", 1, MSG_NOSIGNAL) != 1)
			result = fail(ST_CONNECTION_NETWORK);
	}
	pthread_mutex_unlock(&lock);
	return result;
}

int M360TxDebugSetting(int console, int file, const uint16_t *path)
{
	(void)path;
	log_console = console;
	log_file = file;
	return M360_SUCCESS;
}

int M360TxEncryptSetting(int probe, int message, int validate)
{
	encrypt_probe = probe;
	encrypt_message = message;
	validate_certificate = validate;
	return M360_SUCCESS;
}

int M360TxQualityMetrics(Metrics *metrics)
{
	if (!metrics)
		return fail(ST_INVALID_PARAMETER);
	metrics->fps = 0;
	metrics->bps = 0;
	return M360_SUCCESS;
}

int M360TxSetDeviceId(const char *id)
{
	snprintf(device_id, sizeof device_id, "%s", id ? id : "");
	return M360_SUCCESS;
}

int M360TxSessionStatus(int channel)
{
	int result;

	pthread_mutex_lock(&lock);
	result = session < 0 ? 0 : (channel == 0 ? audio : video);
	pthread_mutex_unlock(&lock);
	return result;
}
