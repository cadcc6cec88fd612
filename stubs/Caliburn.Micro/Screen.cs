// Stand-in for Caliburn.Micro: the screen life cycle (view attachment, initialize, activate,
// deactivate, close guard) and the one-active conductor, written from what the parts call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Caliburn.Micro
{
    public interface IActivate
    {
        void Activate();
    }

    public interface IDeactivate
    {
        void Deactivate(bool close);
    }

    public interface IGuardClose
    {
        void CanClose(Action<bool> callback);
    }

    /// <summary>
    /// Keeps one view per context; OnViewLoaded runs once per attached view, when it has loaded.
    /// </summary>
    public class ViewAware : PropertyChangedBase
    {
        private static readonly object DefaultContext = new object();
        private readonly Dictionary<object, object> _views = new Dictionary<object, object>();

        public void AttachView(object view, object context = null)
        {
            _views[context ?? DefaultContext] = view;
            OnViewAttached(view, context);
            View.WhenLoaded(view, () => OnViewLoaded(view));
        }

        public virtual object GetView(object context = null)
        {
            object view;
            _views.TryGetValue(context ?? DefaultContext, out view);
            return view;
        }

        protected virtual void OnViewAttached(object view, object context)
        {
        }

        protected virtual void OnViewLoaded(object view)
        {
        }
    }

    /// <summary>
    /// OnInitialize runs once, before the first OnActivate. Activating an active screen and
    /// deactivating an inactive one do nothing.
    /// </summary>
    public class Screen : ViewAware, IActivate, IDeactivate, IGuardClose
    {
        private string _displayName;
        private bool _isActive;
        private bool _isInitialized;

        public Screen()
        {
            _displayName = GetType().FullName;
        }

        public virtual string DisplayName
        {
            get { return _displayName; }
            set
            {
                _displayName = value;
                NotifyOfPropertyChange("DisplayName");
            }
        }

        public bool IsActive
        {
            get { return _isActive; }
            private set
            {
                _isActive = value;
                NotifyOfPropertyChange("IsActive");
            }
        }

        public void Activate()
        {
            if (IsActive)
                return;

            if (!_isInitialized)
            {
                _isInitialized = true;
                OnInitialize();
            }

            IsActive = true;
            OnActivate();
        }

        public void Deactivate(bool close)
        {
            if (!IsActive)
                return;

            IsActive = false;
            OnDeactivate(close);
        }

        public virtual void CanClose(Action<bool> callback)
        {
            callback(true);
        }

        /// <summary>
        /// Closes the window that shows this screen; a dialog gets the given result.
        /// </summary>
        public void TryClose(bool? dialogResult = null)
        {
            View.TryCloseWindow(GetView(), dialogResult);
        }

        protected virtual void OnInitialize()
        {
        }

        protected virtual void OnActivate()
        {
        }

        protected virtual void OnDeactivate(bool close)
        {
        }
    }

    public class Conductor<T> where T : class
    {
        public class Collection
        {
            /// <summary>
            /// Holds every item it has activated; only ActiveItem is active, and only while the
            /// conductor is. Activating another item deactivates the previous one without
            /// closing it.
            /// </summary>
            public class OneActive : Screen
            {
                private readonly List<T> _items = new List<T>();
                private T _activeItem;

                public T ActiveItem
                {
                    get { return _activeItem; }
                }

                public virtual void ActivateItem(T item)
                {
                    if (item != null && ReferenceEquals(item, _activeItem))
                    {
                        if (IsActive)
                            (item as IActivate)?.Activate();
                        return;
                    }

                    (_activeItem as IDeactivate)?.Deactivate(false);

                    if (item != null && !_items.Contains(item))
                        _items.Add(item);

                    _activeItem = item;
                    if (IsActive)
                        (item as IActivate)?.Activate();

                    NotifyOfPropertyChange("ActiveItem");
                }

                public IEnumerable<T> GetChildren()
                {
                    return _items;
                }

                /// <summary>
                /// Asks each item in turn; the first refusal ends the round with false.
                /// </summary>
                public override void CanClose(Action<bool> callback)
                {
                    CanCloseNext(_items.OfType<IGuardClose>().ToList(), 0, callback);
                }

                private static void CanCloseNext(List<IGuardClose> guards, int index, Action<bool> callback)
                {
                    if (index == guards.Count)
                    {
                        callback(true);
                        return;
                    }

                    guards[index].CanClose(result =>
                    {
                        if (result)
                            CanCloseNext(guards, index + 1, callback);
                        else
                            callback(false);
                    });
                }

                protected override void OnActivate()
                {
                    (_activeItem as IActivate)?.Activate();
                }

                /// <summary>
                /// Closing closes every item and forgets them.
                /// </summary>
                protected override void OnDeactivate(bool close)
                {
                    if (!close)
                    {
                        (_activeItem as IDeactivate)?.Deactivate(false);
                        return;
                    }

                    foreach (var item in _items.OfType<IDeactivate>())
                        item.Deactivate(true);
                    _items.Clear();
                    _activeItem = null;
                }
            }
        }
    }
}
