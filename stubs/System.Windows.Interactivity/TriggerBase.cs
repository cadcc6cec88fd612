// Stand-in for System.Windows.Interactivity: a trigger decides when to invoke its actions; its
// actions are attached to the same element as the trigger.
namespace System.Windows.Interactivity
{
    public abstract class TriggerBase : AttachedObject
    {
        private readonly TriggerActionCollection _actions = new TriggerActionCollection();

        protected TriggerBase(Type associatedType)
            : base(associatedType)
        {
        }

        public TriggerActionCollection Actions
        {
            get { return _actions; }
        }

        /// <summary>
        /// Invokes every action, in order, with the parameter.
        /// </summary>
        protected void InvokeActions(object parameter)
        {
            foreach (var action in _actions)
                action.CallInvoke(parameter);
        }

        protected override void OnAttached()
        {
            _actions.Attach(AssociatedObject);
        }

        protected override void OnDetaching()
        {
            _actions.Detach();
        }
    }

    public abstract class TriggerBase<T> : TriggerBase where T : DependencyObject
    {
        protected TriggerBase()
            : base(typeof(T))
        {
        }

        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }
}
