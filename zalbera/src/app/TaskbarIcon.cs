/*
 * Wraps a WinForms NotifyIcon as a tray icon whose settable properties pass every change to a
 * BackgroundTaskQueue named "taskbar-icon" instead of writing fields in the setter. Change
 * callbacks then push values into the NotifyIcon: its visibility, the displayed icon, and a
 * tooltip built from Tooltip and Status. A blink step chooses between ActiveIcon and NormalIcon
 * using a bit mask, and the Toast overloads show balloon tips.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Caliburn.Micro.Toolkit.ComponentModel;
using CSharp.Toolkit.Tasks;

namespace zalbera.app
{
    public class TaskbarIcon : PropertyChangedBaseEx, IDisposable
    {
        #region Fields
        private const string Tag = "zalbera.taskbar";
        /// <summary>
        /// Every public setter, and the private CurrentIcon setter, hands its update to this queue
        /// rather than assigning the field directly.
        /// </summary>
        private readonly BackgroundTaskQueue _tasks = new BackgroundTaskQueue("taskbar-icon");

        private System.Threading.Timer _blinkTimer;
        private TimeSpan _blinkInterval = TimeSpan.FromMilliseconds(250);
        private uint _blinkPeriod = 14;
        private uint _blinkMask = 0x33;
        private readonly NotifyIcon _trayIcon = new NotifyIcon();

        /// <summary>
        /// Starts at uint.MaxValue so the first increment in OnBlinkTimer wraps to 0, making the
        /// first step use bit 0 of the mask.
        /// </summary>
        private uint _blinkIndex = uint.MaxValue;
        private string _tooltip;
        private string _status;
        private Icon _normalIcon;
        private Icon _activeIcon;
        private bool _show;
        private bool _blink;
        private Icon _currentIcon;
        #endregion

        #region Properties
        public TimeSpan BlinkInterval
        {
            get => _blinkInterval;
            set => _tasks.Queue(() => {
                UpdateProperty(ref _blinkInterval, value);
            });
        }

        public uint BlinkPeriod
        {
            get => _blinkPeriod;
            set => _tasks.Queue(() => {
                UpdateProperty(ref _blinkPeriod, value);
            });
        }

        public uint BlinkMask
        {
            get => _blinkMask;
            set => _tasks.Queue(() => {
                UpdateProperty(ref _blinkMask, value);
            });
        }

        public event Action<MouseEventArgs> Clicked;
        public event Action<MouseEventArgs> DoubleClicked;
        private void RaiseClicked(MouseEventArgs args) { Clicked?.Invoke(args); }
        private void RaiseDoubleClicked(MouseEventArgs args) { DoubleClicked?.Invoke(args); }
        #endregion

        #region Toast Fields / Properties
        private TimeSpan _toastDuration = TimeSpan.FromSeconds(1.0);
        private string _toastTitle = "ZalbeRa";

        public string ToastTitle
        {
            get => _toastTitle;
            set => _tasks.Queue(() => {
                UpdateProperty(ref _toastTitle, value);
            });
        }

        public TimeSpan ToastDuration
        {
            get => _toastDuration;
            set => _tasks.Queue(() => {
                UpdateProperty(ref _toastDuration, value);
            });
        }
        #endregion

        public TaskbarIcon()
        {
            // Re-raises the tray icon's mouse events as Clicked and DoubleClicked, passing only
            // the MouseEventArgs and dropping the sender.
            _trayIcon.MouseClick += (s, a) => RaiseClicked(a);
            _trayIcon.MouseDoubleClick += (s, a) => RaiseDoubleClicked(a);
        }

        #region Properties
        public bool Show
        {
            get => _show;
            set => _tasks.Queue(() => {
                UpdateProperty(ref _show, value, OnShowChanged);
            });
        }

        public bool Blink
        {
            get => _blink;
            set => _tasks.Queue(() => {
                UpdateProperty(ref _blink, value, OnBlinkChanged);
            });
        }

        /// <summary>
        /// Blinking is wanted only while both Blink and Show are true, and every other combination
        /// goes to StopBlinkTimer. OnShowChanged also calls this, so hiding the icon stops blinking
        /// as well.
        /// </summary>
        private void OnBlinkChanged(bool old, bool @new)
        {
            if (@new && Show)
            {
                StartBlinkTimer();
            }
            else
            {
                StopBlinkTimer();
            }
            NotifyOfPropertyChange(nameof(Blink));
        }

        private void StartBlinkTimer()
        {
        }
        private void StopBlinkTimer()
        {
        }

        /// <summary>
        /// Advances the step counter and takes it modulo BlinkPeriod, so the pattern repeats every
        /// BlinkPeriod steps, and BlinkPeriod must be nonzero. The step's bit is then tested in
        /// BlinkMask. For example, at index 3 val is 8, and ActiveIcon is chosen only if bit 3 of
        /// the mask is set; otherwise NormalIcon is used.
        /// </summary>
        private void OnBlinkTimer()
        {
            _blinkIndex += 1;
            uint index = _blinkIndex % BlinkPeriod;
            uint val = (uint)(1 << (int)index);
            CurrentIcon = (BlinkMask & val) == val ? ActiveIcon : NormalIcon;
        }

        private void OnShowChanged(bool old, bool @new)
        {
            if (_trayIcon != null)
            {
                _trayIcon.Visible = @new;
                NotifyOfPropertyChange(nameof(Show));
                // Re-runs the blink decision with the current Blink value, so a change in
                // visibility starts or stops blinking to match.
                OnBlinkChanged(!Blink, Blink);
            }
        }

        public string Tooltip
        {
            get => _tooltip;
            set => _tasks.Queue(() => {
                UpdateProperty(ref _tooltip, value, OnTooltipChanged);
            });
        }

        public string Status
        {
            get => _status;
            set => _tasks.Queue(() => {
                UpdateProperty(ref _status, value, OnStatusChanged);
            });
        }

        private Icon CurrentIcon
        {
            get => _currentIcon;
            set => _tasks.Queue(() => {
                UpdateReference(ref _currentIcon, value, OnCurrentIconChanged);
            });
        }

        public Icon NormalIcon
        {
            get => _normalIcon;
            set => _tasks.Queue(() => {
                UpdateReference(ref _normalIcon, value, OnNormalIconChanged);
            });
        }

        public Icon ActiveIcon
        {
            get => _activeIcon;
            set => _tasks.Queue(() => {
                UpdateReference(ref _activeIcon, value, OnActiveIconChanged);
            });
        }

        private void OnCurrentIconChanged(Icon old, Icon @new)
        {
            if (_trayIcon != null)
            {
                _trayIcon.Icon = @new;
            }
        }

        private void OnActiveIconChanged(Icon old, Icon @new)
        {
            NotifyOfPropertyChange(nameof(ActiveIcon));
        }
        /// <summary>
        /// A new normal icon also becomes the displayed icon, set through the queued CurrentIcon
        /// setter.
        /// </summary>
        private void OnNormalIconChanged(Icon old, Icon @new)
        {
            CurrentIcon = @new;
            NotifyOfPropertyChange(nameof(NormalIcon));
        }

        private void OnTooltipChanged(string old, string @new)
        {
            NotifyOfPropertyChange(nameof(Tooltip));
            UpdateText(@new, Status);
        }

        private void OnStatusChanged(string old, string @new)
        {
            NotifyOfPropertyChange(nameof(Status));
            UpdateText(Tooltip, @new);
        }

        /// <summary>
        /// Joins tooltip and status with a middle dot, or uses whichever one is non-blank. When
        /// both are null or whitespace it falls back to a fixed default name.
        /// </summary>
        private void UpdateText(string tooltip, string status)
        {
            bool hasTooltip = !string.IsNullOrWhiteSpace(tooltip);
            bool hasStatus = !string.IsNullOrWhiteSpace(status);
            string text;
            if (hasTooltip && hasStatus)
            {
                text = $"{tooltip} · {status}";
            }
            else if (hasTooltip)
            {
                text = tooltip;
            }
            else
            {
                text = hasStatus ? status : "Crestron ZalbeRa";
            }
            // Cuts text that is longer than 63 characters. For example, a 70-character string
            // keeps its first 60 characters and adds "...", giving exactly 63. The else branch
            // applies only if the ellipsis were not shorter than the limit.
            if (text.Length > MaxNotifyIconTextLength)
            {
                if (MaxNotifyIconTextLength - EllipsisText.Length > 0)
                {
                    text = text.Substring(0, MaxNotifyIconTextLength - EllipsisText.Length) + EllipsisText;
                }
                else
                {
                    text = text.Substring(0, MaxNotifyIconTextLength);
                }
            }
            _trayIcon.Text = text;
        }

        #region Toast
        public void Toast(string message)
        {
            Toast(ToastDuration, ToastTitle, message);
        }

        public void Toast(string title, string message)
        {
            Toast(ToastDuration, title, message);
        }

        /// <summary>
        /// Rounds the duration to a whole number of seconds, raises 0 to 1, and passes the result
        /// as the balloon timeout. For example, 0.4 s becomes 1 and 1.6 s becomes 2.
        /// </summary>
        public void Toast(TimeSpan duration, string title, string message)
        {
            int timeout = (int)Math.Round(duration.TotalSeconds);
            if (timeout == 0) { timeout = 1; }
            _trayIcon?.ShowBalloonTip(timeout, title, message, ToolTipIcon.None);
        }
        #endregion
        #endregion

        #region Methods
        /// <summary>
        /// Upper bound on the tray text length, enforced by UpdateText.
        /// </summary>
        private const int MaxNotifyIconTextLength = 63;
        private const string EllipsisText = "...";
        /// <summary>
        /// Releases the tray icon and the icon held in _normalIcon.
        /// </summary>
        public void Dispose()
        {
            _trayIcon?.Dispose();
            _normalIcon?.Dispose();
        }
        #endregion
    }
}
