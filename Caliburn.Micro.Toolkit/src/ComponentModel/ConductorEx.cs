/*
 * Adds change-tracking setters to a Caliburn.Micro one-active conductor. Each setter skips a value
 * the check reports as unchanged, stores the new value, then reports the change either through an
 * onChanged callback or as a property-change notification. The reference overloads also deactivate
 * the replaced object and activate its replacement before reporting. Every overload ends with an
 * optional validate callback.
 */
using System;
using System.Runtime.CompilerServices;

namespace Caliburn.Micro.Toolkit.ComponentModel
{
  /// <summary>
  /// A one-active conductor with ScreenEx's update helpers: activating an item deactivates the
  /// previous one, which stays among the children.
  /// </summary>
  /// <typeparam name="T">Type of the conducted items.</typeparam>
  public abstract class ConductorEx<T> : Conductor<T>.Collection.OneActive where T : class
  {
    #region Convenience Methods

    /// <summary>
    /// As ScreenEx: the old value is deactivated with close and the new one activated before the
    /// callback runs.
    /// </summary>
    protected void UpdateReference<TP>(ref TP property, TP value, Action<TP, TP> onChanged, Action<TP, TP> validate = null) where TP : class
    {
      // When the check reports the two values as equal, the method returns before assigning, so
      // neither activation nor the callback runs.
      if (Common.Check.IsReferenceEqual(property, value))
        return;
      // The old value is kept before the field is overwritten, because the activation step and
      // both callbacks each receive the old and new pair.
      TP oldValue = property;
      property = value;
      // Activation runs after the field is assigned but before onChanged. The callback therefore
      // sees the new item already activated and the old one deactivated.
      ActivateModel(oldValue, value);
      onChanged(oldValue, value);
      if (validate != null)
        validate(oldValue, value);
    }

    /// <summary>
    /// CallerMemberName fills in the calling property's name, so a setter can leave the name out.
    /// </summary>
    protected void UpdateReference<TP>(ref TP property, TP value, [CallerMemberName] string name = null, Action<TP, TP> validate = null) where TP : class
    {
      if (Common.Check.IsReferenceEqual(property, value))
        return;
      TP oldValue = property;
      property = value;
      ActivateModel(oldValue, value);
      NotifyOfPropertyChange(name);
      if (validate != null)
        validate(oldValue, value);
    }

    /// <summary>
    /// Unlike UpdateReference, neither value is activated or deactivated here.
    /// </summary>
    protected void UpdateProperty<TP>(ref TP property, TP value, Action<TP, TP> onChanged, Action<TP, TP> validate = null)
    {
      if (Common.Check.IsValueEqual(property, value))
        return;
      TP oldValue = property;
      property = value;
      onChanged(oldValue, value);
      if (validate != null)
        validate(oldValue, value);
    }

    protected void UpdateProperty<TP>(ref TP property, TP value, [CallerMemberName] string name = null, Action<TP, TP> validate = null)
    {
      if (Common.Check.IsValueEqual(property, value))
        return;
      TP oldValue = property;
      property = value;
      NotifyOfPropertyChange(name);
      if (validate != null)
        validate(oldValue, value);
    }

    /// <summary>
    /// Strings have their own overloads, so equality goes through the string check instead of the
    /// generic value check.
    /// </summary>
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
    #region Utility Methods

    /// <summary>
    /// A side that is null, or does not implement the interface, is skipped.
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

    protected ConductorEx()
    {
    }

    #endregion
  }
}
