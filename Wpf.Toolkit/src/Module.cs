using Wpf.Toolkit.Behaviors;

namespace Wpf.Toolkit
{
    /// <summary>
    /// Module Tag Initializer
    /// </summary>
    internal static class Module
    {
        /// <summary>
        /// Module Tag Text
        /// </summary>
        internal const string Tag = "Wpf.Toolkit";

        /// <summary>
        /// Initializes the behaviors of this module.
        /// </summary>
        public static void Initialize()
        {
            // Runs the static setup of each behavior this module provides, in this fixed order.
            ElementClickedBehavior.Initialize();
            VisualStateBehavior.Initialize();
            SizeObserverBehavior.Initialize();
        }
    }
}
