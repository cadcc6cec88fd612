/*
 * Wraps a content screen in a fixed-style modal window and reports how it closed. Launch builds
 * the window settings and constructs the wrapper. It records the wrapper in a shared static list
 * for the length of the modal ShowDialog call and removes it afterwards, so CloseAll can close
 * whatever is open at that moment. When the window initializes, it creates the dismiss button and
 * activates the content. A dismiss click asks the content, if it implements INotificationContent,
 * for the result passed to TryClose.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using Caliburn.Micro;

using CaliburnEx = Caliburn.Micro.Toolkit;

using zalbera.app;

using Crestron.Zalbera.Common;
using Crestron.Zalbera.Canvas;

using zalbera.app.Settings;

using zalbera.utilities;

namespace zalbera.dialogs
{
    [Export(typeof(NotificationViewModel))]
    public class NotificationViewModel : CaliburnEx.ComponentModel.ScreenEx
    {
        /// <summary>
        /// Shared by every thread that launches or closes dialogs, so it is only read or changed
        /// under a lock on itself.
        /// </summary>
        private static readonly List<CaliburnEx.ComponentModel.ScreenEx> OpenDialogs = new List<CaliburnEx.ComponentModel.ScreenEx>();

        private readonly CaliburnEx.ComponentModel.ScreenEx _content;
        private readonly string _context;

        private zalbera.utilities.controls.buttons.SelectButtonViewModel _dismissButton;

        /// <summary>
        /// Blocks until the dialog closes and returns the window manager's dialog result; context
        /// is stored unchanged for the wrapper's Context property.
        /// </summary>
        public static bool? Launch(string title, CaliburnEx.ComponentModel.ScreenEx content, string context = null)
        {
            var manager = IoC.Get<IWindowManager>();
            var settings = IoC.Get<Settings>();

            // FlowDirection is read from the settings at launch time, so a later change to that
            // setting affects only dialogs launched after it.
            var dialogSettings = new Dictionary<string, object>
            {
                { "ShowInTaskbar", false },
                { "WindowStartupLocation", WindowStartupLocation.CenterOwner },
                { "WindowStyle", WindowStyle.SingleBorderWindow },
                { "ResizeMode", ResizeMode.NoResize },
                { "SizeToContent", SizeToContent.WidthAndHeight },
                { "AllowsTransparency", false },
                { "Background", new SolidColorBrush(Colors.White) },
                { "Title", title },
                { "Left", 10 },
                { "Top", 10 },
                { "Width", 480 },
                { "Height", 270 },
                { "Topmost", false },
                { "FlowDirection", settings.GetFlowDirection() }
            };

            var dialog = new NotificationViewModel(content, context);

            try
            {
                lock (OpenDialogs)
                {
                    OpenDialogs.Add(dialog);
                }

                // The finally block removes the entry even when ShowDialog throws, so the list
                // never keeps a dialog that is no longer shown.
                return manager.ShowDialog(dialog, null, dialogSettings);
            }
            finally
            {
                lock (OpenDialogs)
                {
                    OpenDialogs.Remove(dialog);
                }
            }
        }

        public static void CloseAll() {
            List<CaliburnEx.ComponentModel.ScreenEx> dialogs;
            lock (OpenDialogs) {
                // Closing a dialog ends its ShowDialog call, whose finally removes it from the
                // list; looping over a copy keeps the loop from enumerating a list that changes
                // under it.
                dialogs = OpenDialogs.ToList();
            }
            foreach(var dialog in dialogs) {
                try {
                    // Each dialog closes with a false result; an exception from one is swallowed
                    // so the remaining dialogs still get closed.
                    dialog.TryClose(false);
                } catch { }
            }
        }

        public CaliburnEx.ComponentModel.ScreenEx Content
        {
            get { return _content; }
        }

        public string Context
        {
            get { return _context; }
        }

        public zalbera.utilities.controls.buttons.SelectButtonViewModel DismissButton
        {
            get { return _dismissButton; }
            set { UpdateReference(ref _dismissButton, value); }
        }

        /// <summary>
        /// Private, so instances come only from Launch and are always registered in OpenDialogs
        /// while shown.
        /// </summary>
        private NotificationViewModel(CaliburnEx.ComponentModel.ScreenEx content, string context)
        {
            _content = content;
            _context = context;
        }

        protected override void OnInitialize()
        {
            DismissButton = new utilities.controls.buttons.SquareSelectButtonViewModel()
            {
                IsEnabled = true,
                ShowHighlight = false,
                ShowIcon = false,
                UnselectedText = Properties.Resources.dismiss,
                UnselectedIcon = Geometry.Empty,
                SelectedText = Properties.Resources.dismiss,
                SelectedIcon = Geometry.Empty
            };

            base.OnInitialize();
            (_content as IActivate)?.Activate();
        }

        public void OnDismissClicked()
        {
            var closing = (_content as INotificationContent);

            // Content without INotificationContent counts as dismissed and gives true; otherwise
            // the content's Dismissed answer becomes the result, so false is passed to TryClose
            // when Dismissed returns false.
            var dismiss = (null == closing || closing.Dismissed());

            TryClose(dismiss);
        }
}
}
