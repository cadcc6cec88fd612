/*
 * A stopwatch control that shows elapsed minutes, seconds and microseconds along with frame and
 * update rates, driven once per frame by WPF's CompositionTarget.Rendering. All timing state is
 * static, so every instance shares one stopwatch. Instances hook the static events when loaded and
 * unhook when unloaded, and the static code reaches the UI only through those events. Starting
 * adds OnRender to Rendering. Each frame then feeds two Metric averagers: one runs every frame,
 * and the other runs every Nth frame, where N is the throttle multiplier picked with the slow
 * button. Only those Nth frames refresh the time display.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace zalbera.dialogs.stopwatch
{

    /// <summary>
    ///     This is a simple wpf stopwatch designed for measuring optimization, by working with nanosecond precision. It using a
    ///     CompositionTarget handler to update everything at the WPF
    ///     Monitor refresh rate.
    /// 
    ///     New feature: Throttle UI Updates - Now, with the click of a button, you can throttle back the updates.
    /// </summary>
    public partial class StopwatchView : UserControl
    {
        #region private static properties and methods used by the App to manipulate the stopwatch timer.

        #region private constants and static fields

        private const string TimeFormat = "mm\\:ss\\.ffffff";
        private const string IntervalFormat = "0.00";
        private const string FramesPerSecondFormat = "0.00";

        /// <summary>
        /// Throttle multipliers that the slow button cycles through in order; _muliplierIndex is
        /// the current position.
        /// </summary>
        private static readonly uint[] Mulipliers = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 12, 15, 20, 25, 40, 50, 80, 100, 120 };
        private static uint _muliplierIndex;
        /// <summary>
        /// Starting at -1 means the first UpdateCounter call always sees a change and raises the
        /// minute and second events.
        /// </summary>
        private static int _minutes = -1;
        private static int _seconds = -1;
        private static bool _running;
        private static Stopwatch _stopwatch = new Stopwatch();
        /// <summary>
        /// False after every reset until the next frame; that frame only records start timestamps
        /// for both metrics instead of measuring an interval.
        /// </summary>
        private static bool _hasSamples;
        private static readonly Metric _renderMetric = new Metric();
        private static readonly Metric _updateMetric = new Metric();
        private static uint _updateRateMultiplier = 1;
        private static readonly string PrecisionText;

        #endregion

        #region .ctor()

        /// <summary>
        /// Nanoseconds per tick is 1e9 divided by ticks per second; a frequency of 10,000,000 gives
        /// 100, shown as "high precision @ 100.000 nsec". ResetCounters runs before any instance
        /// has subscribed, so its events are not raised here.
        /// </summary>
        static StopwatchView()
        {
            double nanosecondsPerTick = 1E9 / Stopwatch.Frequency;
            PrecisionText = string.Format("{0}{1:#,0.000} nsec",
                Stopwatch.IsHighResolution ? "high precision @ " : string.Empty, nanosecondsPerTick);
            ResetCounters();
        }

        /// <summary>
        /// Subscribing on Loaded rather than here means only controls that are in the visual tree
        /// hold handlers on the static events.
        /// </summary>
        public StopwatchView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        #endregion

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            Precision.Text = PrecisionText;
            RateChanged += OnRateChanged;
            RenderRateChanged += OnRenderRateChanged;
            UpdateRateChanged += OnUpdateRateChanged;
            MinutesChanged += OnMinutesChanged;
            SecondsChanged += OnSecondsChanged;
            MillisecondsChanged += OnMillisecondsChanged;
            RunningStateChanged += OnRunningStateChanged;
            // UpdateCounter raises minutes and seconds only when they change, so a newly loaded
            // control fills its text directly from the current elapsed time.
            InitializeCounter();
        }

        /// <summary>
        /// Removing the handlers keeps the static events from holding an unloaded control alive and
        /// pushing text into it.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            RateChanged -= OnRateChanged;
            RenderRateChanged -= OnRenderRateChanged;
            UpdateRateChanged -= OnUpdateRateChanged;
            MinutesChanged -= OnMinutesChanged;
            SecondsChanged -= OnSecondsChanged;
            MillisecondsChanged -= OnMillisecondsChanged;
            RunningStateChanged -= OnRunningStateChanged;
        }

        /// <summary>
        /// Runs once per WPF frame while the stopwatch is running; the stopwatch's elapsed time is
        /// the timestamp for both metrics.
        /// </summary>
        private static void OnRender(object sender, EventArgs eventArgs)
        {
            TimeSpan now = _stopwatch.Elapsed;
            if (_hasSamples)
            {
                Update(now);
            }
            else
            {
                _renderMetric.Start(now);
                _updateMetric.Start(now);
                UpdateCounter(now);
            }
            _hasSamples = true;
        }

        #region event declarations

        private static event Action<string> RateChanged;
        private static event Action<string, string> RenderRateChanged;
        private static event Action<string, string, string, string> UpdateRateChanged;
        private static event Action<string> MinutesChanged;
        private static event Action<string> SecondsChanged;
        private static event Action<string> MillisecondsChanged;
        private static event Action<string> RunningStateChanged;

        #endregion


        /// <summary>
        /// Advances the multiplier index and wraps it; an index of 18 becomes 19, which is out of
        /// range, so it returns to 0 and the multiplier to 1. If the multiplier times the average
        /// frame interval exceeds 999 ms, it also returns to 1. At 16.7 ms, 50 gives 835 and is
        /// kept, but 80 gives 1336, so the cycle runs from 1 to 50 and back. The label reads "rate"
        /// at 1 and "1|N" otherwise.
        /// </summary>
        static void UpdateRate()
        {
            uint index = ++_muliplierIndex >= Mulipliers.Length ? (_muliplierIndex = 0) : _muliplierIndex;
            uint multiplier = Mulipliers[index];
            double interval = _renderMetric.Interval;
            // Before any frame is measured, the interval is 0, so a 60 Hz frame time is assumed
            // for the limit check.
            interval = interval > 0 ? interval : 16.7; // 16.7ms is 60 frames - should be the monitor refresh rate
            if (interval * multiplier > 999)
            {
                index = _muliplierIndex = 0;
                multiplier = Mulipliers[index];
            }
            _updateRateMultiplier = multiplier;
            RateChanged.Invoke(_updateRateMultiplier == 1 ? "rate" : $"1|{_updateRateMultiplier}");
        }

        void OnRateChanged(string rate)
        {
            SlowButton.Text = rate;
        }

        void OnRenderRateChanged(string interval, string fps)
        {
            RenderInterval.Text = interval;
            RenderFps.Text = fps;
        }

        void OnUpdateRateChanged(string renderInterval, string renderFps, string updateInterval, string updatefps)
        {
            RenderInterval.Text = renderInterval;
            RenderFps.Text = renderFps;
            UpdateInterval.Text = updateInterval;
            UpdateFps.Text = updatefps;
        }

        /// <summary>
        /// The render metric updates every frame. Its Count, already incremented, decides when a
        /// full update happens: with multiplier 3, counts 3, 6 and 9 update the second metric and
        /// the time display, and the other frames only report render rates. With multiplier 1,
        /// every frame is a full update.
        /// </summary>
        static void Update(TimeSpan now)
        {
            // Primary sampling every monitor refresh.
            _renderMetric.Update(now);

            string renderInterval = _renderMetric.Interval.ToString("0.00");
            string renderFps = _renderMetric.FramesPerSecond.ToString("0.00");


            // Should skip _updateRateMultipler updates.
            if (_renderMetric.Count % _updateRateMultiplier != 0)
            {
                if (RenderRateChanged != null)
                {
                    RenderRateChanged(renderInterval, renderFps);
                }
                return;
            }

            // Secondary sampling after  _updateRateMultipler updates.
            _updateMetric.Update(now);
            string updateInterval = _updateMetric.Interval.ToString("0.00");
            string updateFps = _updateMetric.FramesPerSecond.ToString("0.00");
            if (UpdateRateChanged != null)
            {
                UpdateRateChanged(renderInterval, renderFps, updateInterval, updateFps);
            }
            UpdateCounter(now);
        }

        /// <summary>
        /// Reports zero rates and shows the current elapsed time. Clearing _hasSamples makes the
        /// next frame restart both metrics from its own timestamp, so time spent stopped is not
        /// counted as a frame interval.
        /// </summary>
        private static void ResetCounters()
        {
            _hasSamples = false;
            _renderMetric.Reset();
            _updateMetric.Reset();
            if (UpdateRateChanged != null)
            {
                UpdateRateChanged("0.00", "0.00", "0.00", "0.00");
            }
            UpdateCounter(_stopwatch.Elapsed);
        }

        void OnMinutesChanged(string min)
        {
            MinuteTextBlock.Text = min;
        }

        void OnSecondsChanged(string sec)
        {
            SecondTextBlock.Text = sec;
        }

        void OnMillisecondsChanged(string msec)
        {
            MillisecondTextBlock.Text = msec;
        }

        /// <summary>
        /// TotalMilliseconds times 1000 is total microseconds, and modulo 1,000,000 leaves the
        /// microseconds within the current second: 83.2500123 s gives 83,250,012 and then "250012".
        /// Minutes are TimeSpan.Minutes, so whole hours are not shown.
        /// </summary>
        void InitializeCounter()
        {
            TimeSpan now = _stopwatch.Elapsed;
            MinuteTextBlock.Text = now.Minutes.ToString("00");
            SecondTextBlock.Text = now.Seconds.ToString("00");
            long usec = (long) (now.TotalMilliseconds*1E3)%1000000;
            MillisecondTextBlock.Text = usec.ToString("000000");
        }

        /// <summary>
        /// Minutes and seconds are raised only when they differ from the cached values, and the
        /// cache updates even with no subscribers; microseconds are raised on every call.
        /// </summary>
        static void UpdateCounter(TimeSpan timestamp)
        {
            int minutes = timestamp.Minutes;
            if (_minutes != minutes)
            {
                string text = minutes.ToString("00");
                if (MinutesChanged != null)
                {
                    MinutesChanged(text);
                }
                _minutes = minutes;
            }
            int seconds = timestamp.Seconds;
            if (_seconds != seconds)
            {
                string text = seconds.ToString("00");
                if (SecondsChanged != null)
                {
                    SecondsChanged(text);
                }
                _seconds = seconds;
            }
            long usec = (long) (timestamp.TotalMilliseconds*1E3)%1000000;
            string usecs = usec.ToString("000000");
            if (MillisecondsChanged != null)
            {
                MillisecondsChanged(usecs);
            }
        }

        void OnRunningStateChanged(string state)
        {
            StartStopButton.Text = state;
        }

        /// <summary>
        /// On start, the stopwatch resumes from its paused elapsed time, but the metrics are reset,
        /// so rates are measured only from this run. On stop, the frame handler is removed before
        /// stopping, so no frame runs against a stopped clock; the final time is then shown.
        /// </summary>
        static void ToggleCounter()
        {
            _running = !_running;

            if (_running)
            {
                if (RunningStateChanged != null)
                {
                    RunningStateChanged("stop");
                }
                _stopwatch.Start();
                ResetCounters();
                CompositionTarget.Rendering += OnRender;
                return;
            }

            CompositionTarget.Rendering -= OnRender;
            _stopwatch.Stop();
            if (RunningStateChanged != null)
            {
                RunningStateChanged("start");
            }
            UpdateCounter(_stopwatch.Elapsed);
        }

        #endregion

        #region mouse handlers

        private void Grid_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            VisualStateManager.GoToElementState(StartBorder, "StartStopNormal", true);
            ToggleCounter();
            // Marking the event handled stops parent elements from processing the same click.
            e.Handled = true;
        }

        private void Grid_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            VisualStateManager.GoToElementState(StartBorder, "StartStopPressed", true);
            e.Handled = true;
        }

        private void Start_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            VisualStateManager.GoToElementState(StartBorder, "StartStopMouseOver", true);
            ToggleCounter();
            e.Handled = true;
        }

        private void Start_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            VisualStateManager.GoToElementState(StartBorder, "StartStopPressed", true);
            e.Handled = true;
        }

        private void Start_OnMouseEnter(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToElementState(StartBorder, "StartStopMouseOver", true);
            e.Handled = true;
        }

        private void Start_OnMouseLeave(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToElementState(StartBorder, "StartStopNormal", true);
            e.Handled = true;
        }

        private void Reset_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            VisualStateManager.GoToElementState(ResetBorder, "ResetMouseOver", true);
            // A fresh Stopwatch starts at zero and is started at once if the counter is running,
            // so a reset while running keeps counting from zero; the metrics restart as well.
            _stopwatch = new Stopwatch();
            if (_running)
            {
                _stopwatch.Start();
            }
            ResetCounters();
            e.Handled = true;
        }

        private void Reset_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            VisualStateManager.GoToElementState(ResetBorder, "ResetPressed", true);
            e.Handled = true;
        }

        private void Reset_OnMouseEnter(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToElementState(ResetBorder, "ResetMouseOver", true);
            e.Handled = true;
        }

        private void Reset_OnMouseLeave(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToElementState(ResetBorder, "ResetNormal", true);
            e.Handled = true;
        }

        private void Slow_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            VisualStateManager.GoToElementState(SlowBorder, "SlowPressed", true);
            e.Handled = true;
        }

        private void Slow_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            VisualStateManager.GoToElementState(SlowBorder, "SlowMouseOver", true);
            UpdateRate();
            e.Handled = true;
        }

        private void Slow_OnMouseEnter(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToElementState(SlowBorder, "SlowMouseOver", true);
            e.Handled = true;
        }

        private void Slow_OnMouseLeave(object sender, MouseEventArgs e)
        {
            // On leave, the button's visual state shows whether throttling is active, meaning the
            // multiplier is above 1.
            VisualStateManager.GoToElementState(SlowBorder, _updateRateMultiplier > 1 ? "SlowActive" : "SlowNormal", true);
            e.Handled = true;
        }

        #endregion
    }

    /// <summary>
    /// Moving average of the time between timestamps over the last 60 samples, kept in a ring
    /// buffer with a running total so each update is constant time.
    /// </summary>
    internal class Metric
    {
        #region .ctor()

        public Metric()
        {
            _timestamp = TimeSpan.Zero;
            _total = 0;
            _index = 0;
            _interval = 0;
            _framesPerSecond = 0;
        }

        #endregion

        public double FramesPerSecond { get { return _framesPerSecond; } }

        public double Interval { get { return _interval; } }

        public uint Count { get { return _index; } }

        /// <summary>
        /// Sets the baseline timestamp that the next Update measures from.
        /// </summary>
        public void Start(TimeSpan timestamp)
        {
            _timestamp = timestamp;
        }

        /// <summary>
        /// Rate is the milliseconds since the previous timestamp, stored in slot index mod 60. From
        /// the 61st update on, the slot being overwritten holds the sample from 60 updates earlier,
        /// so it is subtracted from the total first. The first update divides by 1, and updates 60
        /// and later divide by 60. For example, at the 61st update the old index 60 maps to slot 0,
        /// the new index 61 exceeds 60, and the first sample leaves the total. An interval of 16.7
        /// ms gives 59.88 frames per second.
        /// </summary>
        public void Update(TimeSpan timestamp)
        {
            double rate = timestamp.TotalMilliseconds - _timestamp.TotalMilliseconds;
            uint index = _index;
            uint q = index%MaxQueue;
            double total = _total;
            total += rate;
            if (++index > MaxQueue)
            {
                total -= _rates[q];
            }
            double interval = total/(index >= MaxQueue ? MaxQueue : index);
            _rates[q] = rate;
            _total = total;
            _index = index;
            _interval = interval;
            _framesPerSecond = 1000/_interval;
            _timestamp = timestamp;
        }

        /// <summary>
        /// The ring buffer is not cleared, but with the index back at 0 no slot is subtracted until
        /// 60 new samples have overwritten them all.
        /// </summary>
        public void Reset()
        {
            _timestamp = TimeSpan.Zero;
            _total = 0;
            _index = 0;
            _interval = 0;
            _framesPerSecond = 0;
        }

        #region private constants and readonly fields

        private const uint MaxQueue = 60; // avearge over 60 samples.

        private readonly double[] _rates = new double[MaxQueue];

        #endregion

        #region private fields

        private TimeSpan _timestamp;
        private double _total;
        private uint _index;
        private double _interval;
        private double _framesPerSecond;

        #endregion
    }
}
