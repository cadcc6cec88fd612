// Stand-in for System.Windows.Interactivity: invokes its actions, with the event's arguments, when
// the element raises the CLR event named EventName.
namespace System.Windows.Interactivity
{
    using System.Reflection;

    public class EventTrigger : EventTriggerBase<object>
    {
        private static readonly MethodInfo OnEventMethod = typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic);

        private EventInfo _event;
        private Delegate _handler;

        public string EventName { get; set; }

        protected override string GetEventName()
        {
            return EventName;
        }

        /// <summary>
        /// Subscribes to the event; an element without an event of that name throws.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            var name = GetEventName();
            if (string.IsNullOrEmpty(name))
                return;
            _event = AssociatedObject.GetType().GetEvent(name);
            if (_event == null)
                throw new ArgumentException(string.Format("{0} has no event {1}.", AssociatedObject.GetType().Name, name));
            // Handler types take (object sender, TEventArgs e), which OnEvent accepts.
            _handler = Delegate.CreateDelegate(_event.EventHandlerType, this, OnEventMethod);
            _event.AddEventHandler(AssociatedObject, _handler);
        }

        protected override void OnDetaching()
        {
            if (_event != null)
                _event.RemoveEventHandler(AssociatedObject, _handler);
            _event = null;
            _handler = null;
            base.OnDetaching();
        }

        private void OnEvent(object sender, EventArgs e)
        {
            InvokeActions(e);
        }
    }
}
