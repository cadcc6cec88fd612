// Stand-in for Caliburn.Micro: PropertyChangedBase and BindableCollection<T>, written from
// what the parts call (change notices by name and by expression, range updates).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Caliburn.Micro
{
    /// <summary>
    /// Raises PropertyChanged on the calling thread; WPF bindings marshal scalar changes
    /// themselves.
    /// </summary>
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every call raises the event at once, unlike Caliburn.Micro, whose PropertyChangedBase
        /// has a public IsNotifying switch that silences these notices when false.
        /// </summary>
        public virtual void NotifyOfPropertyChange(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public void NotifyOfPropertyChange<TProperty>(Expression<Func<TProperty>> property)
        {
            NotifyOfPropertyChange(GetMemberName(property.Body));
        }

        internal static string GetMemberName(Expression body)
        {
            var unary = body as UnaryExpression;
            if (unary != null)
                body = unary.Operand;
            return ((MemberExpression)body).Member.Name;
        }
    }

    /// <summary>
    /// Every change runs on the UI thread (through Execute), since WPF collection views refuse
    /// changes from other threads. AddRange and RemoveRange raise one Reset for the whole range.
    /// </summary>
    public class BindableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// In this stub the switch is a private field that only ChangeRange turns off, unlike
        /// Caliburn.Micro, where IsNotifying is a public property callers can set.
        /// </summary>
        private bool _isNotifying = true;

        public void NotifyOfPropertyChange(string propertyName)
        {
            Execute.OnUIThread(() => OnPropertyChanged(new PropertyChangedEventArgs(propertyName)));
        }

        public virtual void AddRange(IEnumerable<T> items)
        {
            Execute.OnUIThread(() => ChangeRange(items, item => InsertItemBase(Count, item)));
        }

        public virtual void RemoveRange(IEnumerable<T> items)
        {
            Execute.OnUIThread(() => ChangeRange(items, item =>
            {
                var index = IndexOf(item);
                if (index >= 0)
                    RemoveItemBase(index);
            }));
        }

        private void ChangeRange(IEnumerable<T> items, Action<T> change)
        {
            _isNotifying = false;
            try
            {
                foreach (var item in items)
                    change(item);
            }
            finally
            {
                _isNotifying = true;
            }
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void InsertItem(int index, T item)
        {
            Execute.OnUIThread(() => InsertItemBase(index, item));
        }

        protected override void SetItem(int index, T item)
        {
            Execute.OnUIThread(() => SetItemBase(index, item));
        }

        protected override void RemoveItem(int index)
        {
            Execute.OnUIThread(() => RemoveItemBase(index));
        }

        protected override void ClearItems()
        {
            Execute.OnUIThread(() => base.ClearItems());
        }

        private void InsertItemBase(int index, T item)
        {
            base.InsertItem(index, item);
        }

        protected virtual void SetItemBase(int index, T item)
        {
            base.SetItem(index, item);
        }

        private void RemoveItemBase(int index)
        {
            base.RemoveItem(index);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (_isNotifying)
                base.OnPropertyChanged(e);
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_isNotifying)
                base.OnCollectionChanged(e);
        }
    }
}
