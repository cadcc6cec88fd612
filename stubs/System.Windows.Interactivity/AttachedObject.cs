// Stand-in for System.Windows.Interactivity: the attach/detach bookkeeping that behaviours,
// triggers and trigger actions share. They are Animatable, so subclasses may register dependency
// properties; CreateInstanceCore makes a copy of the actual subclass.
namespace System.Windows.Interactivity
{
    using System.Windows.Media.Animation;

    public abstract class AttachedObject : Animatable, IAttachedObject
    {
        private DependencyObject _associatedObject;

        protected AttachedObject(Type associatedType)
        {
            AssociatedType = associatedType;
        }

        /// <summary>
        /// The type of element this object may be attached to.
        /// </summary>
        protected Type AssociatedType { get; }

        protected DependencyObject AssociatedObject
        {
            get { return _associatedObject; }
        }

        DependencyObject IAttachedObject.AssociatedObject
        {
            get { return _associatedObject; }
        }

        /// <summary>
        /// Attaches to the element and calls OnAttached; attaching again to the same element does
        /// nothing, and an object attached elsewhere must be detached first.
        /// </summary>
        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == _associatedObject)
                return;
            if (_associatedObject != null)
                throw new InvalidOperationException(GetType().Name + " is already attached to another element.");
            if (dependencyObject != null && !AssociatedType.IsInstanceOfType(dependencyObject))
                throw new InvalidOperationException(GetType().Name + " cannot be attached to " + dependencyObject.GetType().Name + ".");
            _associatedObject = dependencyObject;
            OnAttached();
        }

        /// <summary>
        /// Calls OnDetaching while the element is still set, then forgets it.
        /// </summary>
        public void Detach()
        {
            if (_associatedObject == null)
                return;
            OnDetaching();
            _associatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }
}
