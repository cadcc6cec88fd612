/*
 * Receives the peripheral host's callbacks and acts as a heartbeat watchdog. Start arms a
 * repeating timer, each Heartbeat restarts it, and if it ever elapses the parent adapter's
 * HBFailed is called once. Error reports are passed on to the adapter, and performance metrics are
 * only logged.
 */
using System;
using System.Timers;
using Logger = Crestron.Zalbera.Common.Impl.Logger.Logger2;
using CrestronStreamer = Crestron.Zalbera.Peripheral.AVAdapter.CrestronStreamer;


namespace Crestron.Zalbera.Peripheral.AVAdapter {
    internal class AVAdapter_CB : CrestronStreamer.ICrestronStreamerCallback {
        const string Tag = "AVACB";

        Timer _localTimer = null;
        /// <summary>
        /// Set on the first timeout and never cleared, so each instance reports at most one
        /// heartbeat failure; Initialize creates a new instance for each host.
        /// </summary>
        bool _processHosedTimeout = false;
        readonly object _timerLock = new object();

        AVAdapter _adapter = null;

        public void Start(int intervalMS, AVAdapter parent) {
            Logger.Conferencing.Info($"AVACB::Start",
                @"starting HeartBeat", "interval", intervalMS);

            // lock on timer
            lock (_timerLock) {
                // The parent must be set before the timer starts, since the elapsed handler calls
                // it.
                _adapter = parent;
                // The timer is started here, so a host that never sends a heartbeat is still
                // flagged.
                _localTimer = new Timer(intervalMS);
                // AutoReset keeps the timer firing, but the flag in the handler limits it to one
                // report.
                _localTimer.Elapsed += LocalTimer_Elapsed;
                _localTimer.AutoReset = true;
                _localTimer.Start();
            }
        }

        /// <summary>
        /// Heartbeat from the peripheral host with a timestamp; restarts the timeout timer
        /// </summary>
        /// <param name="dateTime"></param>
        public void Heartbeat(DateTime dateTime) {
            lock (_timerLock) {
                // After a timeout, heartbeats no longer rearm the timer; stopping and starting it
                // is what resets the countdown to the full interval.
                if (!_processHosedTimeout) {
                    _localTimer.Stop();
                    _localTimer.Start();
                }
            }
        }

        /// <summary>
        /// Stop the local timer and job
        /// </summary>
        public void Stop() {
            Logger.Conferencing.Info(Tag, "Stop()");

            if (_localTimer != null) {
                // lock timer
                lock (_timerLock) {
                    _localTimer.Stop();
                    _localTimer.Dispose();
                    _localTimer = null;
                }
            }
        }

        private void LocalTimer_Elapsed(object sender, ElapsedEventArgs e) {
            // Checked before taking the lock, then set inside it; HBFailed is called outside the
            // lock so the restart it triggers cannot wait on this timer's lock.
            if (!_processHosedTimeout) {
                lock (_timerLock) {
                    _processHosedTimeout = true;
                    Logger.Conferencing.Error($"AVACB::LocalTimer_Elapsed", "Failed to hear from peripheralhost process",
                        "timeout", _localTimer.Interval
                    );
                }
                
                // Leads to ProcessPHError with ReportAndRestartWC, which shows a toast and
                // restarts the host.
                _adapter.HBFailed();
            }
        }
        
        /// <summary>
        /// Performance Metrics event
        /// we just log contents
        /// </summary>
        /// <param name="perfMetrics"></param>
        public void PMetricEvent(CrestronStreamer.PerfMetric[] perfMetrics) {
            Logger.Conferencing.Info($"AVACB::PMetricEvent", null,
                "contents", perfMetrics[0].Contents);
        }

        public void ErrorEvent(CrestronStreamer.ErrorReport errorReport) {
            Logger.Conferencing.Warn($"AVACB::ErrorEvent", null,
                "error", errorReport.Contents);

            // Errors that arrive before Start has set the parent are only logged.
            if(_adapter != null)
                _adapter.ProcessPHError(errorReport.ErrorType);
        }
    }
}
