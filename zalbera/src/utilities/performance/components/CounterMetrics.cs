/*
 * Reads the machine's performance counter categories once and shares that list with every derived
 * metrics class. Its constructors pass the category's name and help text to the base as category
 * and tooltip, with instance "System" unless one is given.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace zalbera.utilities.performance.components
{
    /// <summary>
    /// Counters for built-in performance counter categories.
    /// </summary>
    public abstract class CounterMetrics : Metrics
    {
        #region Source

        private static readonly object _sync = new object();
        private static IEnumerable<PerformanceCounterCategory> _categories;

        /// <summary>
        /// The first call fills the cache under the lock, and every later call returns that same
        /// cached list.
        /// </summary>
        protected static IEnumerable<PerformanceCounterCategory> GetCategories()
        {
            lock (_sync)
            {
                if (_categories == null)
                    _categories = PerformanceCounterCategory.GetCategories();

                return _categories;
            }
        }

        #endregion

        protected CounterMetrics(PerformanceCounterCategory category, string name) : this(category, name, "System") { }
        /// <summary>
        /// A null category leaves both the category name and the tooltip null, without throwing.
        /// </summary>
        protected CounterMetrics(PerformanceCounterCategory category, string name, string instance) : base(category?.CategoryName, name, instance, category?.CategoryHelp) { }
    }
}
