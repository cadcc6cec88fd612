/* Stand-in for Crestron.Zalbera.PeripheralHost.Reporting.dll: keeps the error and performance
 * callbacks the host registers and the reporting threshold. The streamer stand-in reports through
 * ReportError and ReportMetric, which fill the structures the host reads (ErrorReportForNative,
 * PerfMetricForNative) and call the registered callback. */
#include <stdio.h>
#include <string.h>
#include <time.h>
#include <stdint.h>

typedef struct {
	void *occurrenceTime;	/* seconds since 1970 */
	int errorType;
	char errorId[64];
	char errorInfo[4096];
} ErrorReportForNative;

typedef struct {
	int metricType;
	char srcPadName[64];
	char sinkPadName[64];
	char elementName[64];
	void *occurrenceTime;	/* seconds since 1970 */
	int metricValueType;
	int metricTimeUnit;
	void *value;
} PerfMetricForNative;

typedef void (*report_callback)(void *data);

static report_callback error_callback;
static report_callback perf_callback;
static int perf_threshold;

void SetErrorCallback(report_callback callback) { error_callback = callback; }
void SetPerfMetricCallback(report_callback callback) { perf_callback = callback; }
void SetPerformanceReportingThreshold(int threshold) { perf_threshold = threshold; }

int ReportError(int errorType, const char *errorId, const char *errorInfo)
{
	ErrorReportForNative report;

	if (!error_callback)
		return 0;
	memset(&report, 0, sizeof report);
	report.occurrenceTime = (void *)(intptr_t)time(NULL);
	report.errorType = errorType;
	snprintf(report.errorId, sizeof report.errorId, "%s", errorId ? errorId : "");
	snprintf(report.errorInfo, sizeof report.errorInfo, "%s", errorInfo ? errorInfo : "");
	error_callback(&report);
	return 1;
}

int ReportMetric(int metricType, const char *elementName, long value)
{
	PerfMetricForNative metric;

	if (!perf_callback)
		return 0;
	memset(&metric, 0, sizeof metric);
	metric.metricType = metricType;
	snprintf(metric.elementName, sizeof metric.elementName, "%s", elementName ? elementName : "");
	snprintf(metric.srcPadName, sizeof metric.srcPadName, "src");
	snprintf(metric.sinkPadName, sizeof metric.sinkPadName, "sink");
	metric.occurrenceTime = (void *)(intptr_t)time(NULL);
	metric.value = (void *)(intptr_t)value;
	perf_callback(&metric);
	return 1;
}
