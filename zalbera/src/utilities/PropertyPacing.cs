using System;
using System.Windows;
using System.Windows.Threading;
using Crestron.Zalbera.Presentation.Core.Utilities;
using Timer = System.Windows.Threading.DispatcherTimer;

namespace zalbera.utilities
{
    /// <summary>
    /// Helper class for pacing property updates. By default updates while greater
    /// than 500 milliseconds apart will be dispatched immediately, otherwise only
    /// the latest update will be dispatched after the 500 milliseconds pacing
    /// interval (since the previous update).
    /// </summary>
    public class PropertyPacing<T>
    {
        private readonly object _sync = new object();

        public readonly Dispatcher Dispatcher;
        private readonly Timer Timer;
        public readonly TimeSpan Interval;
        public readonly Action<T> Task;

        public TimeSpan LastUpdate { get; private set; }
        public T Value { get; private set; }

        /// <summary>
        /// Helper class for pacing property updates. By default updates while greater
        /// than 500 milliseconds apart will be dispatched immediately, otherwise only
        /// the latest update will be dispatched after the 500 milliseconds pacing
        /// interval (since the previous update).
        /// </summary>
        /// <param name="dispatcher">WPF dispatcher of the updated property.</param>
        /// <param name="task">Property update action the caller should apply.</param>
        public PropertyPacing(Dispatcher dispatcher, Action<T> task)
            : this(dispatcher, task, TimeSpan.FromMilliseconds(500))
        {
        }
        public PropertyPacing(Dispatcher dispatcher, Action<T> task, TimeSpan interval)
        {
            Dispatcher = dispatcher;
            Task = task;
            Interval = interval;
            Timer = new Timer(DispatcherPriority.Background, Dispatcher);
            Timer.Tick += (s, a) => Dispatch();
        }

        /// <summary>
        /// Example with a 500 ms interval: a second update 200 ms after the last dispatch arms the
        /// timer for 300 ms. Further updates re-arm it for whatever remains, and only the last
        /// Value is passed to Task.
        /// </summary>
        public void Update(T value)
        {
            lock (_sync)
            {
                Value = value;
                // LastUpdate is set only when a dispatch happens, so the gap is measured from the
                // last dispatch and not from the last call.
                var elapsed = Time.Elapsed;
                var interval = elapsed - LastUpdate;
                if (interval < Interval)
                {
                    // Stop and Start are needed so the new Interval takes effect; changing
                    // Interval alone does not restart the countdown.
                    Timer.Stop(); // reset
                    Timer.Interval = Interval - interval;
                    Timer.Start();
                }
                else
                {
                    // An update spaced far enough out runs Task on the calling thread, not on the
                    // Dispatcher.
                    Dispatch();
                }
            }
        }

        /// <summary>
        /// The lock is re-entrant, so calling this from inside Update on the same thread does not
        /// deadlock.
        /// </summary>
        private void Dispatch()
        {
            lock (_sync)
            {
                LastUpdate = Time.Elapsed;
                Task(Value);
                Timer.Stop();
            }
        }

        public void Cancel()
        {
            lock (_sync)
            {
                Timer.Stop();
            }
        }
    }
}
