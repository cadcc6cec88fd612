using System;
using System.Linq;

namespace zalbera.utilities.Types
{
    /// <summary>
    /// Contains extensions to the <see cref="Type"/> class.
    /// </summary>
    internal static class TypeExtensions
    {
        /// <summary>
        /// Determines if a <paramref name="type"/> implements a given <paramref name="interfaceType"/>.
        /// </summary>
        /// <param name="type">The type that may or may not implement the given <paramref name="interfaceType"/>.</param>
        /// <param name="interfaceType">The interface that the given <paramref name="type"/> may or may not implement.</param>
        /// <returns><c>true</c> when <paramref name="type"/> implements <paramref name="interfaceType"/>.</returns>
        internal static bool ImplementsInterface(this Type type, Type interfaceType)
        {
            // Compares exact Type objects. An open generic interface does not match its closed
            // forms, and an interface type is not considered to implement itself.
            return type.GetInterfaces().Any(item => item == interfaceType);
        }
    }
}
