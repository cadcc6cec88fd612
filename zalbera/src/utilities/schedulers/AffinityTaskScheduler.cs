using System.Windows;
using CSharp.Toolkit.Threading;
using Crestron.Zalbera.Common.Impl;

namespace zalbera.utilities.schedulers
{
    /// <summary>
    /// A custom task scheduler that makes sure only one task can run at a time
    /// </summary>
    public class AffinityTaskScheduler : ConcurrencyTaskScheduler
    {
        /// <summary>
        /// The base is given a limit of 1, and this class depends on it to run one task at a time.
        /// </summary>
        public AffinityTaskScheduler()
            : base(1)
        {
        }
    }
}
