using System.Windows;
using CSharp.Toolkit.Logging;

namespace Wpf.Toolkit.Extensions
{
    /// <summary>
    /// Helper methods for VisualStateManager.
    /// </summary>
    public static class VisualStateExtension
    {
        /// <summary>
        /// Sets the VisualState to the VisualStateManager of the control with transition.
        /// </summary>
        /// <param name="element">Target control for the VisualStateManager.</param>
        /// <param name="state">VisualState you want to transition.</param>
        public static void SetVisualState(this FrameworkElement element, string state)
        {
            // Uses animated transitions by default.
            element.SetVisualState(state, true);
        }

        /// <summary>
        /// Sets the visual state to the VisualStateManager of the control.
        /// </summary>
        /// <param name="element">Target control for the VisualStateManager.</param>
        /// <param name="state">VisualState you want to transition.</param>
        /// <param name="transition">if true, transit with VisualStateTransition.</param>
        public static void SetVisualState(this FrameworkElement element, string state, bool transition)
        {
            // Looks up states defined on the element itself, not in a control template. The
            // result, false when the state is not found, is ignored.
            VisualStateManager.GoToElementState(element, state, transition);
        }
    }
}
