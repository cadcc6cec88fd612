// Stand-in for System.Windows.Interactivity: a behaviour adds logic to the element it is attached
// to, in OnAttached and OnDetaching.
namespace System.Windows.Interactivity
{
    public abstract class Behavior : AttachedObject
    {
        protected Behavior(Type associatedType)
            : base(associatedType)
        {
        }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior()
            : base(typeof(T))
        {
        }

        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }
}
