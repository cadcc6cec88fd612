using System;
using System.Linq;
using Expression = System.Linq.Expressions.Expression;
using System.Reflection;
using System.Windows;
using System.Windows.Interactivity;

namespace Wpf.Toolkit.Triggers
{
    /// <summary>
    /// DataContext Event Trigger: invokes its actions when the element's DataContext raises the
    /// event named EventName ("[DataEvent Name]" in a Caliburn message).
    /// </summary>
    public class DataEventTrigger : TriggerBase<FrameworkElement>
    {
        private static readonly MethodInfo OnDataEventMethod =
            typeof(DataEventTrigger).GetMethod(nameof(OnDataEvent), BindingFlags.Instance | BindingFlags.NonPublic);

        private object _source;
        private EventInfo _event;
        private Delegate _handler;

        public string EventName { get; set; }

        /// <summary>
        /// Follows the DataContext: the event of the current one is the one listened to. A
        /// DataContext without such an event raises nothing.
        /// </summary>
        private void Register(object source)
        {
            Unregister();

            var e = source == null || string.IsNullOrEmpty(EventName) ? null : source.GetType().GetEvent(EventName);
            if (e == null) return;

            // Any handler signature is accepted; the actions get the last argument (the event
            // args), or null for an event without arguments.
            var parameters = e.EventHandlerType.GetMethod("Invoke").GetParameters()
                .Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            Expression argument = parameters.Length == 0
                ? (Expression)Expression.Constant(null)
                : Expression.Convert(parameters.Last(), typeof(object));
            _handler = Expression.Lambda(e.EventHandlerType,
                Expression.Call(Expression.Constant(this), OnDataEventMethod, argument), parameters).Compile();
            e.AddEventHandler(source, _handler);
            _source = source;
            _event = e;
        }

        private void Unregister()
        {
            if (_event != null)
            {
                _event.RemoveEventHandler(_source, _handler);
            }

            _source = null;
            _event = null;
            _handler = null;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Register(e.NewValue);
        }

        private void OnDataEvent(object parameter)
        {
            var element = AssociatedObject;
            if (element == null) return;

            // View models raise events on their worker threads; the actions run on the UI thread.
            if (!element.Dispatcher.CheckAccess())
            {
                element.Dispatcher.BeginInvoke(new Action<object>(OnDataEvent), parameter);
                return;
            }

            base.InvokeActions(parameter);
        }

        protected override void OnAttached()
        {
            AssociatedObject.DataContextChanged += OnDataContextChanged;
            Register(AssociatedObject.DataContext);
            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            AssociatedObject.DataContextChanged -= OnDataContextChanged;
            Unregister();
            base.OnDetaching();
        }
    }
}
