/*
 * Shows any ScreenEx content in a modal confirmation window with OK and Cancel buttons and returns
 * the dialog result to the caller of Launch. If the content implements IConfirmContent, the
 * wrapper subscribes to its events so the content can enable OK, trigger OK or Cancel, relabel the
 * buttons and show a message; the content's Ok and Cancel methods then decide the result. A static
 * locked list records the dialogs currently shown so that CloseAll can close them. Once the dialog
 * is dragged with the mouse, the main window follows it at the offset recorded on first render.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using zalbera.app.Settings;
using zalbera.Properties;
using zalbera.utilities.controls.buttons;
using Caliburn.Micro;
using Caliburn.Micro.Toolkit.ComponentModel;


namespace zalbera.dialogs
{
    /// <summary>
    /// Wraps one content screen; the button view models are created in OnInitialize rather than the
    /// constructor, so the content event handlers must tolerate them being null.
    /// </summary>
    [Export]
    public class ConfirmViewModel : ScreenEx
    {
        /// <summary>
        /// Blocks in ShowDialog until the window closes and returns the value later passed to
        /// TryClose. The dialog is added to OpenDialogs before showing and removed in finally, so
        /// the entry is dropped even if ShowDialog throws.
        /// </summary>
        public static bool? Launch(string title, ScreenEx content, string context = null, bool topmost = false)
        {
            // turn off task bar button for all the windows we launch
            var wm = IoC.Get<IWindowManager>();
            var settings = IoC.Get<zalbera.app.Settings.Settings>();
            // FindResource throws if the style key is not in application resources, so the key
            // must exist before any dialog opens.
            var style = (Style)Application.Current.FindResource("AM22_DialogWindowStyle");
            dynamic dlgSettings = new ExpandoObject();
            dlgSettings.ShowInTaskbar = false;
            dlgSettings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dlgSettings.Style = style;
            dlgSettings.Title = title;
            dlgSettings.Topmost = topmost;
            // Taken from the app settings so right-to-left languages mirror the dialog layout.
            dlgSettings.FlowDirection = settings.GetFlowDirection();

            var viewModel = new ConfirmViewModel(content, context);
            try
            {
                lock (OpenDialogs)
                    OpenDialogs.Add(viewModel);
                return wm.ShowDialog(viewModel, null, dlgSettings);
            }
            finally
            {
                lock (OpenDialogs)
                    OpenDialogs.Remove(viewModel);
            }
        }
        
        /// <summary>
        /// Every read and write happens under a lock on this list itself; it holds only dialogs
        /// whose ShowDialog call has not yet returned.
        /// </summary>
        private static readonly List<ScreenEx> OpenDialogs = new List<ScreenEx>();

        private readonly ScreenEx _content;
        private readonly string _context;
        private SelectButtonViewModel _okButton;
        private SelectButtonViewModel _cancelButton;
        private SelectButtonViewModel _clearUsernameButton;
        private bool _showConfirmMessage;
        private string _confirmMessage;
        private string UsernameViewModel = "zalbera.dialogs.confirm.UsernameViewModel";
        private bool _showClearUsernameButton;
        /// <summary>
        /// Left and top distance of the dialog from the main window, captured in
        /// ConfirmWindowOnContentRendered and reused while dragging.
        /// </summary>
        private double _leftOffSet = 0;
        private double _topOffSet = 0;
        /// <summary>
        /// Set on the first left-button press and never reset, so after one drag every later
        /// location change also moves the main window.
        /// </summary>
        private bool _locationChangedByMouse;

        private ConfirmViewModel(ScreenEx content, string context)
        {
            _content = content;
            _context = context;

            var confirmContent = _content as IConfirmContent;
            if (confirmContent != null)
            {
                // The event can fire before OnInitialize creates OkButton; that update is then
                // dropped, but OnInitialize reads IsOkEnabled directly.
                confirmContent.OkEnabled += (c, e) =>
                {
                    if (OkButton != null)
                        OkButton.IsEnabled = e;
                };
                confirmContent.OkRequested += c => OnOkClicked();
                confirmContent.CancelRequested += c => OnCancelClicked();
                confirmContent.LabelsChanged += c =>
                {
                    if (OkButton != null)
                    {
                        // A blank label falls back to the resource text, and both texts are set so
                        // the caption stays the same when selected.
                        var ok = string.IsNullOrWhiteSpace(c.OkLabel) ? Resources.ok : c.OkLabel;
                        OkButton.UnselectedText = ok;
                        OkButton.SelectedText = ok;
                    }
                    if (CancelButton != null)
                    {
                        var cancel = string.IsNullOrWhiteSpace(c.CancelLabel) ? Resources.cancel : c.CancelLabel;
                        CancelButton.UnselectedText = cancel;
                        CancelButton.SelectedText = cancel;
                    }
                };
                confirmContent.ConfirmMessageChanged += (c, display, message) =>
                {
                    ShowConfirmMessage = display;
                    ConfirmMessage = message;
                };
            }
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            // The view must be a UserControl or the cast throws; window events are only hooked
            // when its parent is a Window.
            var confirmView = (UserControl) view;
            var parent = confirmView.Parent;
            if (parent != null)
            {
                var win = parent as Window;
                if (win != null)
                {
                    win.LocationChanged += ConfirmWindowOnLocationChanged;
                    win.MouseLeftButtonDown += ConfirmWindowOnMouseLeftButtonDown;

                    var owner = Application.Current.MainWindow;
                    win.ContentRendered += ConfirmWindowOnContentRendered;
                }
            }
        }

        private void ConfirmWindowOnContentRendered(object sender, EventArgs e)
        {
            // Example: the dialog at Left 500 over a main window at Left 300 gives an offset of
            // 200.
            var window = (Window)sender;
            var owner = Application.Current.MainWindow;
            _leftOffSet = window.Left - owner.Left;
            _topOffSet = window.Top - owner.Top;
        }

        public void OnCancelButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Handled is set on the preview event so the press is not routed on to the button's
            // own handlers.
            OnCancelClicked();
            e.Handled = true;
        }

        public void OnOkButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OnOkClicked();
            e.Handled = true;
        }

        private void ConfirmWindowOnLocationChanged(object sender, EventArgs e)
        {
            var window = (Window) sender;
            var owner = Application.Current.MainWindow;
            // Continuing the example, dragging the dialog to Left 650 moves the main window to
            // 450, keeping the 200 gap.
            if (_locationChangedByMouse)
            {
                // keep track that my window is in the same place as owners
                owner.Left = window.Left - _leftOffSet;
                owner.Top = window.Top - _topOffSet;
            }
        }

        private void ConfirmWindowOnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _locationChangedByMouse = true;
            ((Window)sender).DragMove();
        }
        
        public static void CloseAll()
        {
            List<ScreenEx> dialogs;
            // Closing a dialog lets its Launch call remove it from OpenDialogs, so a copy is
            // iterated instead of the live list.
            lock(OpenDialogs)
                dialogs = OpenDialogs.ToList();
            foreach (var dialog in dialogs)
            {
                // Failures are swallowed per dialog so one bad close does not stop the rest; false
                // becomes each dialog's result.
                try
                {
                    dialog.TryClose(false);
                }
                catch
                {
                    // ignored
                }
            }
        }

        public ScreenEx Content { get { return _content; } }
        public SelectButtonViewModel OkButton
        {
            get { return _okButton; }
            set { UpdateReference( ref _okButton, value, () => OkButton); }
        }
        public SelectButtonViewModel CancelButton
        {
            get { return _cancelButton; }
            set { UpdateReference( ref _cancelButton, value, () => CancelButton); }
        }

        public SelectButtonViewModel ClearUsernameButton
        {
            get { return _clearUsernameButton; }
            set { UpdateReference( ref _clearUsernameButton, value, () => ClearUsernameButton); }
        }
        
        public bool ShowConfirmMessage
        { 
            get { return _showConfirmMessage; }
            set { UpdateProperty( ref _showConfirmMessage, value, () => ShowConfirmMessage); }
        }
        public string ConfirmMessage
        { 
            get { return _confirmMessage; }
            set { UpdateProperty( ref _confirmMessage, value, () => ConfirmMessage); }
        }

        protected override void OnInitialize()
        {
            var confirmContent = _content as IConfirmContent;
            // Content without IConfirmContent, or with a blank label, gets the default resource
            // text.
            var ok = confirmContent == null || string.IsNullOrWhiteSpace(confirmContent.OkLabel)
                ? Resources.ok 
                : confirmContent.OkLabel;
            OkButton = new SquareSelectButtonViewModel {
                IsEnabled = confirmContent == null || confirmContent.IsOkEnabled,
                ShowHighlight = false,
                ShowIcon = false,
                UnselectedText = ok,
                UnselectedIcon = Geometry.Empty,
                SelectedText = ok,
                SelectedIcon = Geometry.Empty,
                FontWeight = FontWeights.DemiBold
            };
            var cancel = confirmContent == null || string.IsNullOrWhiteSpace(confirmContent.CancelLabel)
                ? Resources.cancel
                : confirmContent.CancelLabel;
            CancelButton = new SquareSelectButtonViewModel {
                IsEnabled = true,
                ShowHighlight = false,
                ShowIcon = false,
                UnselectedText = cancel,
                UnselectedIcon = Geometry.Empty,
                SelectedText = cancel,
                SelectedIcon = Geometry.Empty
            };
            
            base.OnInitialize();

            (_content as IActivate)?.Activate();
        }

        public bool ShowClearUsernameButton
        {
            get { return _showClearUsernameButton; }
            set
            {
                // Notifies on every set, even when the value is unchanged.
                _showClearUsernameButton = value;
                NotifyOfPropertyChange(() => ShowClearUsernameButton);
            }
        }

        /// <summary>
        /// The result is true when the content does not implement IConfirmContent; otherwise the
        /// content's Ok return value is used. The content is deactivated before TryClose, and that
        /// result becomes Launch's return value.
        /// </summary>
        public void OnOkClicked()
        {
            var confirmContent = _content as IConfirmContent;
            bool result;
            if (confirmContent == null)
                result = true;
            else
                result = confirmContent.Ok();
            (_content as IDeactivate)?.Deactivate(false);
            TryClose(result);
        }

        /// <summary>
        /// Mirrors OnOkClicked, but the result is false when the content lacks IConfirmContent;
        /// otherwise it comes from the content's Cancel method.
        /// </summary>
        public void OnCancelClicked()
        {
            var confirmContent = _content as IConfirmContent;
            bool result;
            if (confirmContent == null)
                result = false;
            else
                result = confirmContent.Cancel();
            (_content as IDeactivate)?.Deactivate(false);
            TryClose(result);
        }
    }
}
