/*
 * Holds the log tag and an Initialize hook the bootstrapper's module scan invokes.
 */
using CSharp.Toolkit.Logging;

namespace Caliburn.Micro.Toolkit
{
    internal static class Module
    {
        internal const string Tag = "Caliburn.Micro.Toolkit";

        public static void Initialize()
        {
        }
    }
}
