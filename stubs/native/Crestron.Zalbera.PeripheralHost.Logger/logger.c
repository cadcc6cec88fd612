/* Stand-in for Crestron.Zalbera.PeripheralHost.Logger.dll, the peripheral host's native logger.
 * Initialize keeps the prefix and the level (0 trace .. 5 fatal); each Log* call at or above that
 * level prints one line "<prefix> <LEVEL> [<channel>] <message>" to standard output. The managed
 * side doubles '%' for the real logger's formatting, so "%%" prints as "%". */
#include <stdint.h>
#include <stdio.h>
#include <pthread.h>

static char prefix[256] = "";
static int min_level = 0;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

uint8_t Initialize(const char *path, const char *logFilePrefix, int logLevel, int rotationSize,
		   int rotationSizeMultiplier, int maxFiles, char *errorMessage, int *length)
{
	snprintf(prefix, sizeof prefix, "%s", logFilePrefix ? logFilePrefix : "");
	min_level = logLevel;
	if (errorMessage && length && *length > 0)
		errorMessage[0] = '\0';
	if (length)
		*length = 0;
	return 1;
}

static void log_line(int level, const char *name, const char *channel, const char *message)
{
	const char *p;

	if (level < min_level)
		return;
	pthread_mutex_lock(&lock);
	printf("%s %s [%s] ", prefix, name, channel ? channel : "");
	for (p = message ? message : ""; *p; p++) {
		putchar(*p);
		if (p[0] == '%' && p[1] == '%')
			p++;
	}
	putchar('\n');
	fflush(stdout);
	pthread_mutex_unlock(&lock);
}

void LogTrace(const char *channel, const char *message) { log_line(0, "TRACE", channel, message); }
void LogDebug(const char *channel, const char *message) { log_line(1, "DEBUG", channel, message); }
void LogInfo(const char *channel, const char *message) { log_line(2, "INFO", channel, message); }
void LogWarn(const char *channel, const char *message) { log_line(3, "WARN", channel, message); }
void LogError(const char *channel, const char *message) { log_line(4, "ERROR", channel, message); }
void LogFatal(const char *channel, const char *message) { log_line(5, "FATAL", channel, message); }
