using System.Windows;
using System.Windows.Interactivity;
using Wpf.Toolkit.Extensions;

namespace Wpf.Toolkit.Triggers
{
    /// <summary>
    /// RoutedEvent Trigger
    /// </summary>
    public class RoutedEventTrigger : EventTriggerBase<UIElement>
    {
        /// <summary>
        /// Changing Event while attached moves the handler from the old routed event to the new
        /// one.
        /// </summary>
        public static readonly DependencyProperty EventProperty =
            DependencyProperty.Register("Event", typeof(RoutedEvent), typeof(RoutedEventTrigger),
                new FrameworkPropertyMetadata(null, OnEventChanged));

        /// <summary>
        /// Event Attacher, Getter and Setter
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public static RoutedEvent GetEventProperty(DependencyObject e)
        {
            return (RoutedEvent)e.GetValue(EventProperty);
        }

        /// <summary>
        /// Event Attacher, Getter and Setter
        /// </summary>
        /// <param name="e"></param>
        /// <param name="v"></param>
        public static void SetEventProperty(DependencyObject e, RoutedEvent v)
        {
            e.SetValue(EventProperty, v);
        }

        public RoutedEvent Event
        {
            get { return GetEventProperty(this); }
            set { SetEventProperty(this, value); }
        }

        private static void OnEventChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RoutedEventTrigger) d).OnEventChanged(e.OldValue as RoutedEvent, e.NewValue as RoutedEvent);
        }

        private void OnEventChanged(RoutedEvent old, RoutedEvent @new)
        {
            // When not attached, OnAttached subscribes whatever Event holds at that time.
            if (AssociatedObject == null) return;

            if (old != null)
            {
                // Routed handlers are matched by target and method, so a new delegate for
                // OnEventFired removes the one added earlier.
                WpfExtension.RemoveHandler(AssociatedObject, old, new RoutedEventHandler(OnEventFired));
            }

            if (@new != null)
            {
                WpfExtension.AddHandler(AssociatedObject, @new, new RoutedEventHandler(OnEventFired));
            }
        }

        private void OnEventFired(object sender, RoutedEventArgs e)
        {
            base.InvokeActions(e);
        }

        /// <summary>Returns the event that this trigger is listening for.</summary>
        protected override string GetEventName()
        {
            RoutedEvent @event = Event;
            // Returns an empty string when no routed event is set, so the name is never null.
            // The suffix keeps the base class from also hooking a CLR event of the same name.
            return (null == @event) ? string.Empty : @event.Name + "Event";
        }

        /// <summary>オーナーにアタッチされたときのイベントハンドラです。</summary>
        protected override void OnAttached()
        {
            var routedEvent = Event;
            if (routedEvent != null)
            {
                // Subscribes with the Event value set before attachment, then lets the base class
                // finish attaching.
                AssociatedObject.AddHandler(routedEvent, new RoutedEventHandler(OnEventFired));
            }

            base.OnAttached();
        }

        /// <summary>オーナーからデタッチされたときのイベントハンドラです。</summary>
        protected override void OnDetaching()
        {
            RoutedEvent routedEvent = Event;
            if (routedEvent != null)
            {
                // Event is read at detach time. OnEventChanged keeps the subscription in step with
                // Event, so this removes the handler that is currently registered.
                AssociatedObject.RemoveHandler(routedEvent, new RoutedEventHandler(OnEventFired));
            }

            base.OnDetaching();
        }
    }
}
