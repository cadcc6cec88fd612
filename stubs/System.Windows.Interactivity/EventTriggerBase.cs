// Stand-in for System.Windows.Interactivity: a trigger that fires on an event, named by
// GetEventName. Subclasses subscribe to their event themselves.
namespace System.Windows.Interactivity
{
    public abstract class EventTriggerBase : TriggerBase
    {
        protected EventTriggerBase(Type associatedType)
            : base(associatedType)
        {
        }

        protected abstract string GetEventName();
    }

    public abstract class EventTriggerBase<T> : EventTriggerBase
    {
        protected EventTriggerBase()
            : base(typeof(DependencyObject))
        {
        }
    }
}
