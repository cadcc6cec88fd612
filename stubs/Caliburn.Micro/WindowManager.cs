// Stand-in for Caliburn.Micro: the window manager, written from what the parts call (windows and
// dialogs for a view model, with a context and a dictionary of window settings).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Caliburn.Micro
{
    public interface IWindowManager
    {
        void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null);

        bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }

    /// <summary>
    /// The model's view (located with the context) is the window, or the content of a new one.
    /// A screen's DisplayName is the title unless the view sets one; each setting is then set on
    /// the window property of its name. The model is activated before the window shows, asked
    /// CanClose when it closes and deactivated with close once it has closed.
    /// </summary>
    public class WindowManager : IWindowManager
    {
        public virtual void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            CreateWindow(rootModel, false, context, settings).Show();
        }

        public virtual bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            return CreateWindow(rootModel, true, context, settings).ShowDialog();
        }

        protected virtual Window CreateWindow(object rootModel, bool isDialog, object context, IDictionary<string, object> settings)
        {
            var view = ViewLocator.LocateForModel(rootModel, null, context);
            ViewModelBinder.Bind(rootModel, view, context);

            var window = view as Window;
            if (window == null)
            {
                window = new Window
                {
                    Content = view,
                    DataContext = rootModel,
                    SizeToContent = SizeToContent.WidthAndHeight
                };
            }

            var owner = Application.Current == null ? null : Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive) ?? Application.Current.MainWindow;
            if (owner != null && owner != window && owner.IsLoaded)
                window.Owner = owner;

            if (rootModel is Screen && window.ReadLocalValue(Window.TitleProperty) == DependencyProperty.UnsetValue)
                window.SetBinding(Window.TitleProperty, new Binding("DisplayName"));

            if (settings != null)
                ApplySettings(window, settings);

            new WindowConductor(rootModel, window, isDialog);
            return window;
        }

        private static void ApplySettings(object target, IEnumerable<KeyValuePair<string, object>> settings)
        {
            var type = target.GetType();
            foreach (var pair in settings)
            {
                var property = type.GetProperty(pair.Key);
                if (property == null)
                    continue;

                var value = pair.Value;
                if (value != null && !property.PropertyType.IsInstanceOfType(value) && value is IConvertible)
                    value = Convert.ChangeType(value, property.PropertyType);
                property.SetValue(target, value, null);
            }
        }

        /// <summary>
        /// A close the model allows at once goes ahead; one it answers later closes the window
        /// again when the answer is yes. A close it never answers stays refused.
        /// </summary>
        private class WindowConductor
        {
            private readonly object _model;
            private readonly Window _window;
            private bool _closeApproved;

            public WindowConductor(object model, Window window, bool isDialog)
            {
                _model = model;
                _window = window;
                window.SetValue(View.IsDialogProperty, isDialog);

                (model as IActivate)?.Activate();

                window.Closing += OnClosing;
                window.Closed += OnClosed;
            }

            private void OnClosing(object sender, CancelEventArgs e)
            {
                var guard = _model as IGuardClose;
                if (guard == null || _closeApproved)
                    return;

                var answered = false;
                var answer = false;
                var runningSynchronously = true;
                guard.CanClose(result => Execute.OnUIThread(() =>
                {
                    if (runningSynchronously)
                    {
                        answered = true;
                        answer = result;
                    }
                    else if (result)
                    {
                        _closeApproved = true;
                        _window.Close();
                    }
                }));
                runningSynchronously = false;

                e.Cancel = !(answered && answer);
            }

            private void OnClosed(object sender, EventArgs e)
            {
                _window.Closing -= OnClosing;
                _window.Closed -= OnClosed;
                (_model as IDeactivate)?.Deactivate(true);
            }
        }
    }
}
