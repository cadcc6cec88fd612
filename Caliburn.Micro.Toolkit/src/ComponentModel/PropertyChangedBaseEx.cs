/*
 * Adds per-property validation errors and change helpers to a property-changed base. Errors live
 * in a dictionary that holds one message per property name, guarded by a lock so any thread may
 * set or clear them. Each real change then posts RaiseErrorsChanged to the UI thread, which
 * recomputes HasErrors from the dictionary and raises ErrorsChanged. The update helpers assign a
 * field only when the value differs, then notify or call back, then run the optional validate
 * callback.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace Caliburn.Micro.Toolkit.ComponentModel
{
  public abstract class PropertyChangedBaseEx : PropertyChangedBase, INotifyDataErrorInfo
  {
    #region Data Members/INotifyDataErrorInfo

    /// <summary>
    /// Set only by RaiseErrorsChanged, and raises PropertyChanged only when the flag actually
    /// flips.
    /// </summary>
    public bool HasErrors
    {
      get { return _hasErrors; }
      private set { UpdateProperty(ref _hasErrors, value, "HasErrors"); }
    }

    public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
    private readonly IDictionary<string, string> _errors = new Dictionary<string, string>();
    private bool _hasErrors;

    #endregion
    #region INotifyDataErrorInfo Implementation

    /// <summary>
    /// name must be non-null, since the dictionary rejects null keys.
    /// </summary>
    public virtual IEnumerable GetErrors(string name)
    {
      string err;
      bool found;
      lock (_errors)
        found = _errors.TryGetValue(name, out err);
      // A missing entry or a blank message yields an empty array rather than null.
      if (!found || string.IsNullOrWhiteSpace(err))
        return new string[0];

      return new[] {err};
    }

    public virtual void ClearPropertyError(string name)
    {
      lock (_errors)
      {
        // Nothing was stored for this name, so no event is raised.
        if (!_errors.Remove(name))
          return;
      }

      Execute.OnUIThread(
         () => RaiseErrorsChanged(name));
    }

    public virtual void NotifyOfPropertyError(string message, string name)
    {
      string err;
      lock (_errors)
      {
        // Reporting the same message again for the same name does nothing; a different message
        // replaces the old one.
        if (_errors.TryGetValue(name, out err) && string.Equals(message, err, StringComparison.CurrentCulture))
          return;

        _errors[name] = message;
      }

      Execute.OnUIThread(
         () => RaiseErrorsChanged(name));
    }

    private void RaiseErrorsChanged(string name)
    {
      bool hasErrors;
      // Reads the dictionary when the posted call runs, so HasErrors reflects every change made up
      // to then, not just the one that queued it.
      lock (_errors)
        hasErrors = _errors.Any();
      HasErrors = hasErrors;

      if (ErrorsChanged != null)
        ErrorsChanged(this, new DataErrorsChangedEventArgs(name));
    }

    #endregion
    #region Convenience Methods

    protected void UpdateReference<T>(ref T property, T value, Action<T, T> onChanged, Action<T, T> validate = null) where T : class
    {
      if (Common.Check.IsReferenceEqual(property, value))
        return;
      T oldValue = property;
      property = value;
      onChanged(oldValue, value);
      if (validate != null)
        validate(oldValue, value);
    }

    /// <summary>
    /// CallerMemberName fills name with the calling property's name; for example, Title changing
    /// from null to x notifies "Title" and then calls validate(null, x).
    /// </summary>
    protected void UpdateReference<T>(ref T property, T value, [CallerMemberName] string name = null, Action<T, T> validate = null) where T : class
    {
      if (Common.Check.IsReferenceEqual(property, value))
        return;
      T oldValue = property;
      property = value;
      NotifyOfPropertyChange(name);
      if (validate != null)
        validate(oldValue, value);
    }

    protected void UpdateProperty<T>(ref T property, T value, Action<T, T> onChanged, Action<T, T> validate = null)
    {
      if (Common.Check.IsValueEqual(property, value))
        return;
      T oldValue = property;
      property = value;
      onChanged(oldValue, value);
      if (validate != null)
        validate(oldValue, value);
    }

    protected void UpdateProperty<T>(ref T property, T value, [CallerMemberName] string name = null, Action<T, T> validate = null)
    {
      if (Common.Check.IsValueEqual(property, value))
        return;
      T oldValue = property;
      property = value;
      NotifyOfPropertyChange(name);
      if (validate != null)
        validate(oldValue, value);
    }

    protected void UpdateProperty(ref string property, string value, Action<string, string> onChanged, Action<string, string> validate = null)
    {
      if (Common.Check.IsStringEqual(property, value))
        return;
      var oldValue = property;
      property = value;
      onChanged(oldValue, value);
      if (validate != null)
        validate(oldValue, value);
    }

    protected void UpdateProperty(ref string property, string value, [CallerMemberName] string name = null, Action<string, string> validate = null)
    {
      if (Common.Check.IsStringEqual(property, value))
        return;
      var oldValue = property;
      property = value;
      NotifyOfPropertyChange(name);
      if (validate != null)
        validate(oldValue, value);
    }

    #endregion
    #region Construction

    protected PropertyChangedBaseEx()
    {
    }

    #endregion
  }
}
