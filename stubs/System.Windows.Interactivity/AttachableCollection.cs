// Stand-in for System.Windows.Interactivity: a collection attached to one element whose items are
// attached to that element while they are in it.
namespace System.Windows.Interactivity
{
    using System.Collections.Generic;
    using System.Collections.Specialized;

    /// <summary>
    /// A duplicate item is already in _items when it is added again, so here it is skipped
    /// silently; the library's collection throws InvalidOperationException when an item is added
    /// twice.
    /// </summary>
    public abstract class AttachableCollection<T> : FreezableCollection<T>, IAttachedObject where T : DependencyObject, IAttachedObject
    {
        // The items as last seen, since a Reset (Clear) does not say what was removed.
        private readonly List<T> _items = new List<T>();
        private DependencyObject _associatedObject;

        protected AttachableCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        public DependencyObject AssociatedObject
        {
            get { return _associatedObject; }
        }

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == _associatedObject)
                return;
            if (_associatedObject != null)
                throw new InvalidOperationException(GetType().Name + " is already attached to another element.");
            _associatedObject = dependencyObject;
            foreach (var item in _items)
                item.Attach(dependencyObject);
        }

        public void Detach()
        {
            foreach (var item in _items)
                item.Detach();
            _associatedObject = null;
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var item in _items)
            {
                if (!Contains(item) && _associatedObject != null)
                    item.Detach();
            }
            foreach (var item in this)
            {
                if (!_items.Contains(item) && _associatedObject != null)
                    item.Attach(_associatedObject);
            }
            _items.Clear();
            _items.AddRange(this);
        }
    }

    public sealed class BehaviorCollection : AttachableCollection<Behavior>
    {
        protected override Freezable CreateInstanceCore()
        {
            return new BehaviorCollection();
        }
    }

    public sealed class TriggerCollection : AttachableCollection<TriggerBase>
    {
        protected override Freezable CreateInstanceCore()
        {
            return new TriggerCollection();
        }
    }

    public class TriggerActionCollection : AttachableCollection<TriggerAction>
    {
        protected override Freezable CreateInstanceCore()
        {
            return new TriggerActionCollection();
        }
    }
}
