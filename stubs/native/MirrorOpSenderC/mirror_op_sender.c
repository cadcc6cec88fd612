/*
 * Stand-in for MirrorOpSenderC, the native screen-mirroring sender library that MirrorOp.Managed
 * wraps (its DllImports are in MirrorOp.Managed/src/Native/NativeMethods.cs and NativeModule.cs).
 * It captures and encodes nothing: it keeps the sender's state and settings, talks to the receiver
 * over TCP and calls the wrapper's callbacks.
 *
 * Receiver: TCP to the address the caller gives, on port $MIRROROP_RECEIVER_PORT (default 7071).
 * Discovery asks each address listed in $MIRROROP_RECEIVERS (separated by commas or spaces).
 * Lines are '\n'-terminated, fields separated by tabs.
 *   sender -> receiver   QUERY | LOGIN user code | START view | PAUSE | STOP | VIEW | RESOLUTION | LOGOUT
 *   receiver -> sender   OK [fields...] | ERR code message
 *     QUERY       OK hostname version login-required(0/1) quad-supported(0/1) vendor product
 *     LOGIN       OK h264-supported(0/1)          (the connection stays open as the session)
 *     VIEW        OK occupied-split-view-mask
 *     RESOLUTION  OK width height
 *   pushed by the receiver during a session (calls the callbacks while subscribed):
 *     STARTED view | STOPPED view | DISCONNECTED | VIDEO_DISCONNECTED | ACK serial ms
 *     | MESSAGE display-id from text | REMOTE_VIEW 0/1
 * A failure returns a negative code and keeps it (and its text) as the last error; an ERR reply
 * passes the receiver's code through (e.g. -6528301 login rejected, -6528316 moderator mode).
 */
#include <errno.h>
#include <netdb.h>
#include <poll.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdbool.h>
#include <stddef.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/time.h>
#include <time.h>
#include <unistd.h>

#define DEFAULT_PORT          "7071"
#define TIMEOUT_SECONDS       5
#define ERR_INVALID_STATE     (-1)
#define ERR_HANDSHAKE_FAILED  (-6528006)
#define ERR_NO_RESPONSE       (-6528101)
#define STATUS_STOPPED        0
#define STATUS_PLAYING        1
#define STATUS_DISCONNECTED   200

typedef struct endpoint {
	char hostname[40];
	char address[32];
	char version[32];
	unsigned char login_required;
	unsigned char quad_supported;
	int vendor;
	int product;
} endpoint;

typedef struct vector {
	int count;
	endpoint *items;
} vector;

typedef struct sender {
	int status;
	int view;
	int fps;
	int quality;
	unsigned volume;
	int codec;
	int display_id;
	bool audio_capture, remote_view_always_on, send_multiple_frames, display_extended;
	bool h264;
	int subscription;               /* byte 36: the wrapper reads it for subscribe/unsubscribe */
	bool subscribed;
	int last_error;
	char last_message[256];
	FILE *log;
	/* the session with the receiver */
	int sock;
	bool closing;
	pthread_t reader;
	pthread_mutex_t lock;
	pthread_mutex_t request;
	pthread_cond_t replied;
	bool has_reply;
	char reply[512];
	/* callbacks, each called with the sender as its context */
	void (*started)(void *, int);
	void (*stopped)(void *, int);
	void (*disconnected)(void *);
	void (*video_disconnected)(void *);
	void (*receiver_ack)(void *, unsigned, unsigned);
	void (*message)(void *, int, const char *, const char *);
	void (*remote_view_changed)(void *, bool);
	struct sender *next;
} sender;

_Static_assert(offsetof(sender, subscription) == 36, "the wrapper reads the subscription id at byte 36");
_Static_assert(offsetof(endpoint, vendor) == 108 && sizeof(endpoint) == 116, "the wrapper reads endpoint records at fixed offsets");

static pthread_mutex_t registry_lock = PTHREAD_MUTEX_INITIALIZER;
static sender *registry;
static int next_subscription = 1;

static void trace(sender *s, const char *fmt, ...)
{
	if (!s->log)
		return;
	time_t now = time(NULL);
	struct tm local;
	char stamp[32];
	strftime(stamp, sizeof stamp, "%Y-%m-%d %H:%M:%S", localtime_r(&now, &local));
	fprintf(s->log, "%s  ", stamp);
	va_list args;
	va_start(args, fmt);
	vfprintf(s->log, fmt, args);
	va_end(args);
	fputc('\n', s->log);
	fflush(s->log);
}

static int fail(sender *s, int code, const char *fmt, ...)
{
	va_list args;
	va_start(args, fmt);
	vsnprintf(s->last_message, sizeof s->last_message, fmt, args);
	va_end(args);
	s->last_error = code;
	trace(s, "error %d: %s", code, s->last_message);
	return code;
}

static int succeed(sender *s)
{
	s->last_error = 0;
	s->last_message[0] = 0;
	return 0;
}

/* Splits a line in place at its tabs; returns the number of fields. */
static int split(char *line, char **fields, int max)
{
	int n = 0;
	while (n < max) {
		fields[n++] = line;
		char *tab = strchr(line, '\t');
		if (!tab)
			break;
		*tab = 0;
		line = tab + 1;
	}
	return n;
}

/* Waits for a connect that a signal interrupted to finish on its own. */
static bool connected(int fd)
{
	struct pollfd p = { .fd = fd, .events = POLLOUT };
	int error = 0, r;
	socklen_t size = sizeof error;
	while ((r = poll(&p, 1, TIMEOUT_SECONDS * 1000)) < 0 && errno == EINTR)
		;
	return r == 1 && getsockopt(fd, SOL_SOCKET, SO_ERROR, &error, &size) == 0 && error == 0;
}

static int connect_to(sender *s, const char *address)
{
	const char *port = getenv("MIRROROP_RECEIVER_PORT");
	struct addrinfo hints = { .ai_family = AF_UNSPEC, .ai_socktype = SOCK_STREAM }, *found;
	if (!address || !*address || getaddrinfo(address, port && *port ? port : DEFAULT_PORT, &hints, &found) != 0)
		return fail(s, ERR_HANDSHAKE_FAILED, "invalid receiver address '%s'", address ? address : "");
	int fd = socket(found->ai_family, found->ai_socktype, found->ai_protocol);
	struct timeval timeout = { .tv_sec = TIMEOUT_SECONDS };
	if (fd >= 0) {
		setsockopt(fd, SOL_SOCKET, SO_RCVTIMEO, &timeout, sizeof timeout);
		setsockopt(fd, SOL_SOCKET, SO_SNDTIMEO, &timeout, sizeof timeout);
		if (connect(fd, found->ai_addr, found->ai_addrlen) != 0 && !(errno == EINTR && connected(fd))) {
			close(fd);
			fd = -1;
		}
	}
	freeaddrinfo(found);
	if (fd < 0)
		return fail(s, ERR_HANDSHAKE_FAILED, "cannot reach receiver %s: %s", address, strerror(errno));
	return fd;
}

static int send_line(int fd, const char *fmt, ...)
{
	char line[512];
	va_list args;
	va_start(args, fmt);
	int n = vsnprintf(line, sizeof line - 1, fmt, args);
	va_end(args);
	if (n > (int)sizeof line - 2)
		n = sizeof line - 2;
	line[n++] = '\n';
	ssize_t sent;
	while ((sent = send(fd, line, n, MSG_NOSIGNAL)) < 0 && errno == EINTR)
		;
	return sent == n ? 0 : -1;
}

/* Reads one line (without its '\n'); -1 on end of stream, error or timeout. */
static int read_line(int fd, char *line, size_t size)
{
	size_t n = 0;
	for (;;) {
		char c;
		ssize_t r = recv(fd, &c, 1, 0);
		if (r < 0 && errno == EINTR)    /* Mono's runtime signals (GC) interrupt blocking calls */
			continue;
		if (r <= 0)
			return -1;
		if (c == '\n')
			break;
		if (n + 1 < size)
			line[n++] = c;
	}
	if (n > 0 && line[n - 1] == '\r')
		n--;
	line[n] = 0;
	return 0;
}

/* Turns a reply into a result: OK gives 0 (its fields stay in *fields), ERR gives its code. */
static int parse_reply(sender *s, char *reply, char **fields, int max, int *count)
{
	int n = split(reply, fields, max);
	if (count)
		*count = n;
	if (strcmp(fields[0], "OK") == 0)
		return succeed(s);
	if (strcmp(fields[0], "ERR") == 0 && n >= 2 && atoi(fields[1]) < 0)
		return fail(s, atoi(fields[1]), "%s", n >= 3 ? fields[2] : "receiver refused");
	return fail(s, ERR_NO_RESPONSE, "unexpected reply from receiver");
}

static void notify(sender *s, char *line)
{
	char *f[4];
	int n = split(line, f, 4);
	trace(s, "receiver: %s", f[0]);
	if (strcmp(f[0], "STARTED") == 0) {
		s->status = STATUS_PLAYING;
		s->view = n > 1 ? atoi(f[1]) : s->view;
	} else if (strcmp(f[0], "STOPPED") == 0) {
		s->status = STATUS_STOPPED;
	} else if (strcmp(f[0], "DISCONNECTED") == 0 || strcmp(f[0], "VIDEO_DISCONNECTED") == 0) {
		s->status = STATUS_DISCONNECTED;
	}
	if (!s->subscribed)
		return;
	if (strcmp(f[0], "STARTED") == 0 && s->started)
		s->started(s, n > 1 ? atoi(f[1]) : 0);
	else if (strcmp(f[0], "STOPPED") == 0 && s->stopped)
		s->stopped(s, n > 1 ? atoi(f[1]) : 0);
	else if (strcmp(f[0], "DISCONNECTED") == 0 && s->disconnected)
		s->disconnected(s);
	else if (strcmp(f[0], "VIDEO_DISCONNECTED") == 0 && s->video_disconnected)
		s->video_disconnected(s);
	else if (strcmp(f[0], "ACK") == 0 && n >= 3 && s->receiver_ack)
		s->receiver_ack(s, (unsigned)strtoul(f[1], NULL, 10), (unsigned)strtoul(f[2], NULL, 10));
	else if (strcmp(f[0], "MESSAGE") == 0 && n >= 4 && s->message)
		s->message(s, atoi(f[1]), f[2], f[3]);
	else if (strcmp(f[0], "REMOTE_VIEW") == 0 && n >= 2 && s->remote_view_changed)
		s->remote_view_changed(s, atoi(f[1]) != 0);
}

/* Reads the session: replies go to the waiting request, everything else is a pushed event. A
 * connection lost without a logout counts as a disconnect. */
static void *read_session(void *arg)
{
	sender *s = arg;
	char line[512];
	for (;;) {
		if (read_line(s->sock, line, sizeof line) != 0) {
			if (!s->closing) {
				char event[] = "DISCONNECTED";
				notify(s, event);
			}
			break;
		}
		if (strncmp(line, "OK", 2) == 0 || strncmp(line, "ERR", 3) == 0) {
			pthread_mutex_lock(&s->lock);
			strcpy(s->reply, line);
			s->has_reply = true;
			pthread_cond_signal(&s->replied);
			pthread_mutex_unlock(&s->lock);
		} else {
			notify(s, line);
		}
	}
	return NULL;
}

/* Sends one command on the session and waits for its reply, which is copied into answer. */
static int request(sender *s, char *answer, char **fields, int max, int *count, const char *fmt, ...)
{
	char line[512];
	va_list args;
	va_start(args, fmt);
	vsnprintf(line, sizeof line, fmt, args);
	va_end(args);
	if (s->sock < 0)
		return fail(s, ERR_INVALID_STATE, "not logged in");
	trace(s, "request: %s", line);
	pthread_mutex_lock(&s->request);
	pthread_mutex_lock(&s->lock);
	s->has_reply = false;
	int hr = send_line(s->sock, "%s", line) == 0 ? 0 : -1;
	struct timespec until;
	clock_gettime(CLOCK_REALTIME, &until);
	until.tv_sec += TIMEOUT_SECONDS;
	while (hr == 0 && !s->has_reply)
		if (pthread_cond_timedwait(&s->replied, &s->lock, &until) != 0)
			break;
	bool replied = hr == 0 && s->has_reply;
	strcpy(answer, s->reply);
	pthread_mutex_unlock(&s->lock);
	hr = replied ? parse_reply(s, answer, fields, max, count)
	             : fail(s, ERR_NO_RESPONSE, "no response from receiver to %s", line);
	pthread_mutex_unlock(&s->request);
	return hr;
}

static void end_session(sender *s)
{
	if (s->sock < 0)
		return;
	s->closing = true;
	shutdown(s->sock, SHUT_RDWR);
	pthread_join(s->reader, NULL);
	close(s->sock);
	s->sock = -1;
	s->closing = false;
}

/* Asks one receiver for its record; the address stored is the one asked. */
static int query(sender *s, const char *address, endpoint *e)
{
	int fd = connect_to(s, address);
	if (fd < 0)
		return fd;
	char line[512], *f[8];
	int n, hr;
	if (send_line(fd, "QUERY") != 0 || read_line(fd, line, sizeof line) != 0)
		hr = fail(s, ERR_NO_RESPONSE, "no response from receiver %s", address);
	else if ((hr = parse_reply(s, line, f, 8, &n)) >= 0 && n < 7)
		hr = fail(s, ERR_NO_RESPONSE, "incomplete answer from receiver %s", address);
	close(fd);
	if (hr < 0)
		return hr;
	memset(e, 0, sizeof *e);
	snprintf(e->hostname, sizeof e->hostname, "%s", f[1]);
	snprintf(e->address, sizeof e->address, "%s", address);
	snprintf(e->version, sizeof e->version, "%s", f[2]);
	e->login_required = atoi(f[3]) != 0;
	e->quad_supported = atoi(f[4]) != 0;
	e->vendor = atoi(f[5]);
	e->product = atoi(f[6]);
	return 0;
}

sender *mirror_op_sender_create(void *started, void *stopped, void *disconnected, void *video_disconnected,
                                void *receiver_ack, void *message, void *remote_view_always_on)
{
	sender *s = calloc(1, sizeof *s);
	s->fps = 30;
	s->quality = 100;
	s->volume = 100;
	s->codec = -1;
	s->sock = -1;
	s->started = started;
	s->stopped = stopped;
	s->disconnected = disconnected;
	s->video_disconnected = video_disconnected;
	s->receiver_ack = receiver_ack;
	s->message = message;
	s->remote_view_changed = remote_view_always_on;
	pthread_mutex_init(&s->lock, NULL);
	pthread_mutex_init(&s->request, NULL);
	pthread_cond_init(&s->replied, NULL);
	pthread_mutex_lock(&registry_lock);
	s->subscription = next_subscription++;
	s->next = registry;
	registry = s;
	pthread_mutex_unlock(&registry_lock);
	return s;
}

void mirror_op_sender_destroy(sender *s)
{
	end_session(s);
	pthread_mutex_lock(&registry_lock);
	for (sender **p = &registry; *p; p = &(*p)->next)
		if (*p == s) {
			*p = s->next;
			break;
		}
	pthread_mutex_unlock(&registry_lock);
	if (s->log)
		fclose(s->log);
	pthread_cond_destroy(&s->replied);
	pthread_mutex_destroy(&s->request);
	pthread_mutex_destroy(&s->lock);
	free(s);
}

static void set_subscribed(int subscription, bool subscribed)
{
	pthread_mutex_lock(&registry_lock);
	for (sender *s = registry; s; s = s->next)
		if (s->subscription == subscription)
			s->subscribed = subscribed;
	pthread_mutex_unlock(&registry_lock);
}

void mirror_op_sender_subscribe(int subscription) { set_subscribed(subscription, true); }
void mirror_op_sender_unsubscribe(int subscription) { set_subscribed(subscription, false); }

const char *mirror_op_sender_get_last_error_message(sender *s) { return s->last_message; }
int mirror_op_sender_get_last_error_code(sender *s) { return s->last_error; }
int mirror_op_sender_get_status(sender *s) { return s->status; }
int mirror_op_sender_get_version(void) { return 0x00010000; }
bool mirror_op_sender_supports_extended_desktop(void) { return true; }
bool mirror_op_sender_is_h264_supported(sender *s) { return s->h264; }

void mirror_op_sender_set_audio_capture(sender *s, bool on) { s->audio_capture = on; trace(s, "audio capture %d", on); }
void mirror_op_sender_set_remote_view_always_on(sender *s, bool on) { s->remote_view_always_on = on; trace(s, "remote view %d", on); }
void mirror_op_sender_set_preferred_codec(sender *s, int codec) { s->codec = codec; trace(s, "codec %d", codec); }
void mirror_op_sender_set_fps(sender *s, int fps) { s->fps = fps; trace(s, "fps %d", fps); }
void mirror_op_sender_set_send_multiple_frames(sender *s, bool on) { s->send_multiple_frames = on; trace(s, "multiple frames %d", on); }
void mirror_op_sender_set_volume(sender *s, unsigned volume) { s->volume = volume; trace(s, "volume %u", volume); }
void mirror_op_sender_set_quality(sender *s, int quality) { s->quality = quality; trace(s, "quality %d", quality); }
void mirror_op_sender_set_display_id(sender *s, int id) { s->display_id = id; trace(s, "display %d", id); }

int mirror_op_sender_set_display_extended(sender *s, bool extended)
{
	s->display_extended = extended;
	trace(s, "display extended %d", extended);
	return succeed(s);
}

int mirror_op_sender_set_log(sender *s, const char *file, bool append)
{
	if (s->log)
		fclose(s->log);
	s->log = NULL;
	if (!file)
		return succeed(s);
	s->log = fopen(file, append ? "a" : "w");
	if (!s->log)
		return fail(s, ERR_INVALID_STATE, "cannot open log %s: %s", file, strerror(errno));
	trace(s, "log opened");
	return succeed(s);
}

int mirror_op_sender_login(sender *s, const char *address, const char *username, const char *code)
{
	end_session(s);
	int fd = connect_to(s, address);
	if (fd < 0)
		return fd;
	char line[512], *f[4];
	int n, hr;
	trace(s, "login %s as %s", address, username ? username : "");
	if (send_line(fd, "LOGIN\t%s\t%s", username ? username : "", code ? code : "") != 0 || read_line(fd, line, sizeof line) != 0)
		hr = fail(s, ERR_NO_RESPONSE, "no response from receiver %s", address);
	else
		hr = parse_reply(s, line, f, 4, &n);
	if (hr < 0) {
		close(fd);
		return hr;
	}
	s->h264 = n > 1 && atoi(f[1]) != 0;
	s->status = STATUS_STOPPED;
	struct timeval forever = { 0 };
	setsockopt(fd, SOL_SOCKET, SO_RCVTIMEO, &forever, sizeof forever);
	s->sock = fd;
	pthread_create(&s->reader, NULL, read_session, s);
	return succeed(s);
}

void mirror_op_sender_shutdown(sender *s)
{
	if (s->sock >= 0) {
		char answer[512], *f[2];
		request(s, answer, f, 2, NULL, "LOGOUT");
	}
	end_session(s);
	s->status = STATUS_STOPPED;
	trace(s, "logged out");
}

int mirror_op_sender_get_receiver_endpoint(sender *s, const char *address, endpoint **out)
{
	endpoint e;
	int hr = query(s, address, &e);
	if (hr < 0)
		return hr;
	*out = malloc(sizeof e);
	**out = e;
	return succeed(s);
}

int mirror_op_sender_discover_receivers(sender *s, vector **out)
{
	vector *v = calloc(1, sizeof *v);
	const char *list = getenv("MIRROROP_RECEIVERS");
	char *addresses = strdup(list ? list : ""), *save = NULL;
	for (char *a = strtok_r(addresses, ", ", &save); a; a = strtok_r(NULL, ", ", &save)) {
		endpoint e;
		if (query(s, a, &e) < 0)
			continue;
		v->items = realloc(v->items, (v->count + 1) * sizeof e);
		v->items[v->count++] = e;
	}
	free(addresses);
	trace(s, "discovered %d receiver(s)", v->count);
	*out = v;
	return succeed(s);
}

int mirror_op_sender_endpoint_vector_size(vector *v) { return v->count; }

endpoint *mirror_op_sender_endpoint_vector_at(vector *v, int index)
{
	if (index < 0 || index >= v->count)
		return NULL;
	endpoint *e = malloc(sizeof *e);
	*e = v->items[index];
	return e;
}

void mirror_op_sender_endpoint_vector_free(vector *v)
{
	free(v->items);
	free(v);
}

void mirror_op_sender_endpoint_free(endpoint *e) { free(e); }

int mirror_op_sender_receiver_split_view(sender *s)
{
	char answer[512], *f[2];
	int n;
	if (request(s, answer, f, 2, &n, "VIEW") < 0)
		return -1;
	return n > 1 ? atoi(f[1]) : 0;
}

int mirror_op_sender_get_receiver_resolution(sender *s, int *width, int *height)
{
	char answer[512], *f[3];
	int n, hr = request(s, answer, f, 3, &n, "RESOLUTION");
	if (hr < 0)
		return hr;
	if (n < 3)
		return fail(s, ERR_NO_RESPONSE, "incomplete answer from receiver");
	*width = atoi(f[1]);
	*height = atoi(f[2]);
	return hr;
}

int mirror_op_sender_start(sender *s, int view)
{
	char answer[512], *f[1];
	int hr = request(s, answer, f, 1, NULL, "START\t%d", view);
	if (hr >= 0) {
		s->status = STATUS_PLAYING;
		s->view = view;
	}
	return hr;
}

int mirror_op_sender_pause(sender *s)
{
	char answer[512], *f[1];
	return request(s, answer, f, 1, NULL, "PAUSE");
}

int mirror_op_sender_stop(sender *s)
{
	char answer[512], *f[1];
	int hr = request(s, answer, f, 1, NULL, "STOP");
	if (hr >= 0)
		s->status = STATUS_STOPPED;
	return hr;
}

/* Drops the settings made so far (the log included) back to their defaults. */
int mirror_op_sender_clear(sender *s)
{
	mirror_op_sender_set_log(s, NULL, false);
	s->fps = 30;
	s->quality = 100;
	s->volume = 100;
	s->codec = -1;
	s->audio_capture = s->remote_view_always_on = s->send_multiple_frames = false;
	return succeed(s);
}
