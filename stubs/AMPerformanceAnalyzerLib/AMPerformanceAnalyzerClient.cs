// Stand-in for AMPerformanceAnalyzerLib's client, which hands named performance events (a button
// enabled, pressed) to the performance analyzer. There is no analyzer: each event goes to the trace
// listeners with its time.
using System;
using System.Diagnostics;
using System.Globalization;

namespace AMPerformanceAnalyzerLib
{
    public static class AMPerformanceAnalyzerClient
    {
        public static void SetPerfEvent(string eventName)
        {
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:O} perf event {1}", DateTime.UtcNow, eventName));
        }
    }
}
