// Stand-in for System.Windows.Interactivity: an action that a trigger invokes with a parameter
// (for event triggers, the event's arguments).
namespace System.Windows.Interactivity
{
    public abstract class TriggerAction : AttachedObject
    {
        protected TriggerAction(Type associatedType)
            : base(associatedType)
        {
        }

        internal void CallInvoke(object parameter)
        {
            Invoke(parameter);
        }

        protected abstract void Invoke(object parameter);
    }

    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected TriggerAction()
            : base(typeof(T))
        {
        }

        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }
}
