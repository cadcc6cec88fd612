/*
 * Shows keyed toast messages one at a time from a queue, each for its own duration. Add runs on
 * the dispatcher thread, drops any queued message with the same key (ignoring case), appends the
 * new one, and schedules Dequeue when no toast is timing or when the shown toast has that key.
 * Dequeue moves the front message into Key, Duration and Message; the Message change shows the
 * toast and restarts the hide timer, whose tick calls Dequeue again. An empty queue blanks
 * Message, which hides the toast and discards the timer. Nothing is queued until Initialized is
 * set true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Threading;

using Caliburn.Micro;

using Crestron.Zalbera.Common;

using zalbera.utilities;

using zalbera.app;

namespace zalbera.dialogs
{
    [Export(typeof(ToastViewModel))]
    public class ToastViewModel : Caliburn.Micro.Toolkit.ComponentModel.ScreenEx
    {
        /// <summary>
        /// Used by the two-argument Add and as Duration while nothing is shown.
        /// </summary>
        private static readonly TimeSpan DefaultDuration = TimeSpan.FromSeconds(5);

        private readonly Dispatcher _dispatcher;

        /// <summary>
        /// Pending messages in display order, touched only on the dispatcher thread because Add
        /// marshals itself there first.
        /// </summary>
        private readonly List<ToastMessage> _messages = new List<ToastMessage>();

        /// <summary>
        /// Null exactly when no toast is being shown; Add uses that to decide whether to start
        /// showing at once.
        /// </summary>
        private DispatcherTimer _hideTimer;

        private bool _show;
        private string _message;
        private TimeSpan _duration;
        private string _key;

        public bool Initialized { get; set; }

        public bool Show
        {
            get { return _show; }
            set { UpdateProperty(ref _show, value); }
        }

        public string Key
        {
            get { return _key; }
            set { UpdateProperty(ref _key, value); }
        }

        public string Message
        {
            get { return _message; }
            set { UpdateProperty(ref _message, value, OnMessageChanged); }
        }

        public TimeSpan Duration
        {
            get { return _duration; }
            set { UpdateProperty(ref _duration, value); }
        }

        public ToastViewModel(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public void Add(string key, string message)
        {
            if (!Initialized)    return;

            Add(key, message, DefaultDuration);
        }

        public void Add(string key, string message, TimeSpan duration)
        {
            if (!Initialized) return;

            if (!_dispatcher.CheckAccess())
            {
                // Re-posts the same call to the dispatcher thread so the queue and timer are never
                // touched from another thread.
                _dispatcher.BeginInvoke(new Action<string, string, TimeSpan>(Add), key, message, duration);
                return;
            }

            // A newer message for a key replaces the pending one rather than queueing twice.
            _messages.RemoveAll(x => x.Key.Equals(key, StringComparison.InvariantCultureIgnoreCase));
            _messages.Add(new ToastMessage { Key = key, Message = message, Duration = duration });
            // Also re-dequeues when the shown toast has the same key, replacing it with the front
            // of the queue: showing A with [B] queued, Add for A gives [B, A] and B is shown next.
            if (null == _hideTimer || (!string.IsNullOrWhiteSpace(Key) && Key.Equals(key, StringComparison.InvariantCultureIgnoreCase)))
            {
                _dispatcher.BeginInvoke(new Action(Dequeue));
            }
        }

        private void Dequeue()
        {
            var item = _messages.FirstOrDefault();
            if (null != item)
            {
                _messages.RemoveAt(0);
                Key = item.Key;
                Duration = item.Duration;
                Message = item.Message;
            }
            else
            {
                Key = string.Empty;
                Duration = DefaultDuration;
                Message = string.Empty;
            }
        }

        private void OnMessageChanged(string old, string @new)
        {
            NotifyOfPropertyChange("Message");

            if (string.IsNullOrWhiteSpace(@new))
            {
                Show = false;
                if (null != _hideTimer)
                {
                    _hideTimer.Stop();
                    _hideTimer = null;
                }
            }
            else
            {
                Show = true;
                if (null == _hideTimer)
                {
                    _hideTimer = new DispatcherTimer(Duration, DispatcherPriority.Background, (s, e) => { Dequeue(); }, _dispatcher);
                }
                // Stopping first restarts the countdown from zero, so a new message always gets
                // its full Duration even if the timer was already running.
                _hideTimer.Stop();
                _hideTimer.Interval = Duration;
                _hideTimer.Start();
            }
        }

        public void OnToastClicked()
        {
            // A click ends the current toast early by showing the next one, or by hiding the toast
            // when the queue is empty.
            _dispatcher.BeginInvoke(new Action(Dequeue));
        }

        private class ToastMessage
        {
            public string Key { get; set; }
            public string Message { get; set; }
            public TimeSpan Duration { get; set; }
        }
    }
}
