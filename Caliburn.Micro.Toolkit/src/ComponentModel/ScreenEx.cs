using System;
using System.Linq;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Caliburn.Micro.Toolkit.ComponentModel
{
  public abstract class ScreenEx : Screen, INotifyDataErrorInfo
  {
    #region Data Members/INotifyDataErrorInfo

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
    /// Unlike the view-model base, a blank message is still returned as an error.
    /// </summary>
    public virtual IEnumerable GetErrors(string name)
    {
      string err;
      lock (_errors)
      {
        if (_errors.TryGetValue(name, out err))
          return new[] {err};
      }

      return Enumerable.Empty<string>();
    }

    public virtual void ClearPropertyError(string name)
    {
      lock (_errors)
      {
        if (!_errors.ContainsKey(name))
          return;
        _errors.Remove(name);
      }

      Execute.OnUIThread(
         () => RaiseErrorsChanged(name));
    }

    public virtual void NotifyOfPropertyError(string message, string name)
    {
      string err;
      lock (_errors)
      {
        // An identical message for the same property raises nothing; any other message replaces the
        // stored one.
        if (_errors.TryGetValue(name, out err) && string.Equals(message, err, StringComparison.CurrentCulture))
          return;

        _errors[name] = message;
      }

      // The event is raised on the UI thread; the dictionary is changed on the caller's thread.
      Execute.OnUIThread(
         () => RaiseErrorsChanged(name));
    }

    private void RaiseErrorsChanged(string name)
    {
      bool any;
      lock (_errors)
        any = _errors.Any();
      HasErrors = any;

      if (ErrorsChanged != null)
        ErrorsChanged(this, new DataErrorsChangedEventArgs(name));
    }

    #endregion
    #region Convenience Methods

    /// <summary>
    /// Update an object's reference property, fire a callback, and refresh the validation state.
    /// </summary>
    /// <typeparam name="T">Type of property.</typeparam>
    /// <param name="property">Reference to the property.</param>
    /// <param name="value">Value to set the property to.</param>
    /// <param name="onChanged">Callback for when property was actually changed.</param>
    /// <param name="validate">Convenience callback to refresh validation that should run when property was actually changed.</param>
    protected void UpdateReference<T>(ref T property, T value, Action<T, T> onChanged, Action<T, T> validate = null) where T : class
    {
      // Reference overloads also deactivate the old screen and activate the new one before
      // callbacks run.
      if (Common.Check.IsReferenceEqual(property, value))
        return;
      T oldValue = property;
      property = value;
      // Activation comes before the notice, so bound views see an already active child.
      ActivateModel(oldValue, value);
      onChanged(oldValue, value);
      if (validate != null)
        validate(oldValue, value);
    }

    /// <summary>
    /// Update an object's reference property, notify of changed property, and refresh the validation state.
    /// </summary>
    /// <typeparam name="T">Type of property.</typeparam>
    /// <param name="property">Reference to the property.</param>
    /// <param name="value">Value to set the property to.</param>
    /// <param name="name">Name of property changed.</param>
    /// <param name="validate">Convenience callback to refresh validation that should run when property was actually changed.</param>
    protected void UpdateReference<T>(ref T property, T value, [CallerMemberName] string name = null, Action<T, T> validate = null) where T : class
    {
      if (Common.Check.IsReferenceEqual(property, value))
        return;
      T oldValue = property;
      property = value;
      ActivateModel(oldValue, value);
      NotifyOfPropertyChange(name);
      if (validate != null)
        validate(oldValue, value);
    }

    /// <summary>
    /// Update an object's value-type property, fire a callback, and refresh the validation state.
    /// </summary>
    /// <typeparam name="T">Type of property.</typeparam>
    /// <param name="property">Reference to the property.</param>
    /// <param name="value">Value to set the property to.</param>
    /// <param name="onChanged">Callback for when property was actually changed.</param>
    /// <param name="validate">Convenience callback to refresh validation that should run when property was actually changed.</param>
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

    /// <summary>
    /// Update an object's value-type property, notify of changed property, and refresh the validation state.
    /// </summary>
    /// <typeparam name="T">Type of property.</typeparam>
    /// <param name="property">Reference to the property.</param>
    /// <param name="value">Value to set the property to.</param>
    /// <param name="name">Name of property changed.</param>
    /// <param name="validate">Convenience callback to refresh validation that should run when property was actually changed.</param>
    protected void UpdateProperty<T>(ref T property, T value, [CallerMemberName] string name = null, Action<T, T> validate = null)
    {
      // Value overloads do no activation, even when the value is a screen.
      if (Common.Check.IsValueEqual(property, value))
        return;
      T oldValue = property;
      property = value;
      NotifyOfPropertyChange(name);
      if (validate != null)
        validate(oldValue, value);
    }

    /// <summary>
    /// Update a string property, fire a callback, and refresh the validation state.
    /// </summary>
    /// <param name="property">Reference to the property.</param>
    /// <param name="value">Value to set the property to.</param>
    /// <param name="onChanged">Callback for when property was actually changed.</param>
    /// <param name="validate">Convenience callback to refresh validation that should run when property was actually changed.</param>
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

    /// <summary>
    /// Update a string property, notify of changed property, and refresh the validation state.
    /// </summary>
    /// <param name="property">Reference to the property.</param>
    /// <param name="value">Value to set the property to.</param>
    /// <param name="name">Name of property changed.</param>
    /// <param name="validate">Convenience callback to refresh validation that should run when property was actually changed.</param>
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
    #region Utility Methods

    /// <summary>
    /// The old value is deactivated with close set to true, so it is closed, not just hidden;
    /// either value may be null or not a screen and is then skipped.
    /// </summary>
    private static void ActivateModel(object old, object @new)
    {
      var deactivable = old as IDeactivate;
      if (deactivable != null)
        deactivable.Deactivate(true);

      var activable = @new as IActivate;
      if (activable != null)
        activable.Activate();
    }

    #endregion
    #region Construction

    protected ScreenEx()
    {
    }

    #endregion
  }
}
