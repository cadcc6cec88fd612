using Crestron.Zalbera.Presentation.Core.Utilities;
using System;
using System.Windows.Threading;

namespace zalbera.utilities
{
    /// <summary>
    /// Can be used to debounce events that must be delayed or dropped otherwise.
    /// </summary>
    /// <typeparam name="T">What event data</typeparam>
    public class PropertyDebounce<T>
    {
        public readonly Dispatcher Dispatcher;
        private readonly DispatcherTimer Timer;
        public readonly TimeSpan Interval;
        public readonly Action<T> Task;

        private readonly object _sync = new object();

        public TimeSpan LastUpdate { get; private set; } = TimeSpan.Zero;
        public T Value { get; private set; }

        /// <summary>
        /// Delay of 500 ms is convenient.
        /// </summary>
        public PropertyDebounce(Dispatcher dispatcher, Action<T> task)
            : this(dispatcher, task, TimeSpan.FromMilliseconds(500))
        {
        }

        /// <param name="task">The action to execute</param>
        /// <param name="interval">If lower than interval ms pass between events, only the last event will fire</param>
        public PropertyDebounce(Dispatcher dispatcher, Action<T> task, TimeSpan interval)
        {
            this.Dispatcher = dispatcher;
            this.Task = task;
            this.Interval = interval;
            // Tick is raised on this dispatcher's thread at Background priority.
            this.Timer = new DispatcherTimer(DispatcherPriority.Background, Dispatcher);
            Timer.Tick += (s, a) => Dispatch();
        }

        /// <param name="start">Start waiting at once, as an Update would.</param>
        public PropertyDebounce(Dispatcher dispatcher, Action<T> task, TimeSpan interval, bool start)
            : this(dispatcher, task, interval)
        {
            if (start)
                Update(default(T));
        }

        /// <summary>
        /// Used to signal occurrence of new data.
        /// </summary>
        public void Update(T value)
        {
            lock (_sync)
            {
                Value = value;

                var elapsed = Time.Elapsed;
                // LastUpdate of zero means nothing is pending, so the first update always starts
                // the timer rather than firing at once.
                var delta = elapsed - LastUpdate;
                // Set LastUpdate (also signals that this item can be fired), only if none is set yet, or the minimum interval between actions isn't passed yet.
                // Abuse "==" from TimeSpan here.
                if (LastUpdate == TimeSpan.Zero || delta < Interval)
                {
                    LastUpdate = elapsed;

                    // (Re)start timer, wait for expiration or updated value.
                    Timer.Stop();
                    // Wait only for the remainder of the interval: with Interval 500 ms and delta
                    // 200 ms, the timer fires 300 ms later. On the first update delta is measured
                    // from zero, so the full interval is used instead.
                    Timer.Interval = delta < Interval ? Interval - delta : Interval;
                    Timer.Start();
                }
                else
                {
                    // Immediately dispatch, the minimum interval has already passed.
                    Dispatch();
                }
            }
        }

        /// <summary>
        /// Fires the action with the given value, removing all others.
        /// </summary>
        public void Apply(T value)
        {
            lock (_sync)
            {
                Value = value;
                Dispatch();
            }
        }

        /// <summary>
        /// Terminate the timer and runs the action.
        /// </summary>
        private void Dispatch()
        {
            lock (_sync)
            {
                // Resetting to zero makes the next Update start a fresh wait instead of firing
                // immediately.
                LastUpdate = TimeSpan.Zero;
                Timer.Stop();
                // Task runs while the lock is held, on the dispatcher thread for timer ticks but
                // on the caller's thread for Update and Apply. The lock is re-entrant, so calls
                // from Update and Apply do not deadlock.
                Task(Value);
            }
        }

        /// <summary>
        /// Stop the timer and forget the pending wait, so the next Update waits a full interval.
        /// </summary>
        public void Reset()
        {
            lock (_sync)
            {
                LastUpdate = TimeSpan.Zero;
                Timer.Stop();
            }
        }

        /// <summary>
        /// Stop the timer.
        /// </summary>
        public void Cancel()
        {
            lock (_sync)
            {
                // LastUpdate is kept, so an Update arriving after the interval fires at once.
                Timer.Stop();
            }
        }
    }

    /// <summary>
    /// A debounce for an action without a value.
    /// </summary>
    public class PropertyDebounce : PropertyDebounce<bool>
    {
        public PropertyDebounce(Dispatcher dispatcher, Action task, TimeSpan interval, bool start)
            : base(dispatcher, _ => task(), interval, start)
        {
        }

        public void Update()
        {
            Update(true);
        }
    }
}
