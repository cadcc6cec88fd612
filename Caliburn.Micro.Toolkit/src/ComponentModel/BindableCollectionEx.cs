/*
 * Extends Caliburn's bindable collection in three ways. It acts as its own collection-view
 * factory, so WPF builds the view below for it. It logs and swallows failures when an item is
 * replaced. It offers update helpers that assign a field and notify only when the value really
 * changes.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Data;
using CSharp.Toolkit.Logging;
using Caliburn.Micro.Toolkit.Common;

namespace Caliburn.Micro.Toolkit.ComponentModel
{
  public class BindableCollectionEx<U> : BindableCollection<U>, ICollectionViewFactory
  {
    #region ICollectionViewFactory Implementation

    public virtual ICollectionView CreateView()
    {
      return new CollectionViewEx(this);
    }

    #endregion
    #region Private Classes

    private class CollectionViewEx : ListCollectionView
    {
      public CollectionViewEx(IList collection)
        : base(collection)
      {
      }

      public override bool MoveCurrentTo(object item)
      {
        // A null item returns false and leaves the current item where it is, so a binding cannot
        // clear the selection this way.
        return (item != null) && base.MoveCurrentTo(item);
      }

      public override bool MoveCurrentToPosition(int position)
      {
        // Positions below zero, such as -1 for before-first, return false without moving.
        return (position > -1) && base.MoveCurrentToPosition(position);
      }
    }

    #endregion
    #region BindableCollection<U> Overrides

    protected override void SetItemBase(int index, U item)
    {
      try
      {
        base.SetItemBase(index, item);
      }
      catch (Exception e)
      {
        // The failure is logged with the runtime type, item type, index and item, and is not
        // rethrown, so the caller sees no exception.
        var s = string.Format("{0}::BindableCollectionEx<{1}>.SetItemBase  EXCEPTION  index= {2}  item= {3}"
            , GetType().Name, typeof(U).Name, index, item);
        Log.Error("Caliburn.Micro.Toolkit", "{0}  {1}", s, e);
      }
    }

    #endregion
    #region Convenience Methods

    /// <summary>
    /// onChanged must be non-null; it receives the old and new values after the field is assigned,
    /// and only when they differ.
    /// </summary>
    protected void UpdateReference<T>(ref T property, T value, Action<T, T> onChanged) where T : class
    {
      if (Check.IsReferenceEqual(property, value))
        return;
      T oldValue = property;
      property = value;
      onChanged(oldValue, value);
    }

    protected void UpdateReference<T>(ref T property, T value, string name) where T : class
    {
      if (Check.IsReferenceEqual(property, value))
        return;
      property = value;
      NotifyOfPropertyChange(name);
    }

    protected void UpdateProperty<T>(ref T property, T value, Action<T, T> onChanged)
    {
      if (Check.IsValueEqual(property, value))
        return;
      T oldValue = property;
      property = value;
      onChanged(oldValue, value);
    }

    protected void UpdateProperty<T>(ref T property, T value, string name)
    {
      if (Check.IsValueEqual(property, value))
        return;
      property = value;
      NotifyOfPropertyChange(name);
    }

    /// <summary>
    /// Strings are compared ordinally, with two nulls counting as equal; for example, updating "a"
    /// to "a" returns with no callback.
    /// </summary>
    protected void UpdateProperty(ref string property, string value, Action<string, string> onChanged)
    {
      if (Check.IsStringEqual(property, value))
        return;
      var oldValue = property;
      property = value;
      onChanged(oldValue, value);
    }

    protected void UpdateProperty(ref string property, string value, string name)
    {
      if (Check.IsStringEqual(property, value))
        return;
      property = value;
      NotifyOfPropertyChange(name);
    }

    #endregion
    #region Construction

    public BindableCollectionEx()
    {
    }

    #endregion
  }
}
