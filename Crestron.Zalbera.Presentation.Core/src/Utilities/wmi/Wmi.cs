/*
 * Wraps System.Management so callers can name a WMI class or pass a query and receive each result
 * object through a callback. The Value overloads read a property and cast it to string, ulong or
 * uint. They return the supplied default when the object or name is missing or when the read or
 * cast throws. The class-name helpers catch and log errors, while the query helpers let exceptions
 * reach the caller. Searchers, collections and class objects are disposed in using blocks when
 * their enumeration or callback finishes.
 */
using System;
using System.Collections.Generic;
using System.Management;
using Crestron.Zalbera.Common.Impl.Logger;

namespace Crestron.Zalbera.Presentation.Core.Utilities.wmi
{
    internal static class Wmi
    {
        internal const string TAG = "wmi";

        internal static string Value(this ManagementBaseObject management, string property, string @default)
        {
            if (management == null || string.IsNullOrWhiteSpace(property))
                return @default;

            try
            {
                // A property that exists but holds null comes back as null, not @default, because
                // casting null to string succeeds.
                return (string)management[property];
            }
            catch (Exception ex)
            {
                Log.Error(TAG, "Value  property= {0}  EXCEPTION  {1}", property, ex);
            }

            return @default;
        }

        internal static ulong Value(this ManagementBaseObject management, string property, ulong @default)
        {
            if (management == null || string.IsNullOrWhiteSpace(property))
                return @default;

            try
            {
                // The unboxing cast needs a value boxed as exactly ulong; a null or differently
                // typed value throws, is logged, and the default is returned.
                return (ulong)management[property];
            }
            catch (Exception ex)
            {
                Log.Error(TAG, "Value  property= {0}  EXCEPTION  {1}", property, ex);
            }

            return @default;
        }

        internal static uint Value(this ManagementBaseObject management, string property, uint @default)
        {
            if (management == null || string.IsNullOrWhiteSpace(property))
                return @default;

            try
            {
                // Follows the same exact-type unboxing rule as the ulong overload, here with uint.
                return (uint)management[property];
            }
            catch (Exception ex)
            {
                Log.Error(TAG, "Value  property= {0}  EXCEPTION  {1}", property, ex);
            }

            return @default;
        }

        /// <summary>
        /// Calls handle for every object the query returns, not only the first; exceptions from the
        /// search or from handle propagate to the caller.
        /// </summary>
        internal static void QuerySingleton(this string query, Action<ManagementBaseObject> handle)
        {
            using (var searcher = new ManagementObjectSearcher(query))
            {
                using (var collection = searcher.Get())
                {
                    foreach (var management in collection)
                    {
                        handle(management);
                    }
                }
            }
        }

        /// <summary>
        /// As an iterator it runs nothing until enumerated. The searcher and collection stay open
        /// until enumeration ends or the enumerator is disposed, and null results from handle are
        /// dropped.
        /// </summary>
        internal static IEnumerable<T> QueryInstances<T>(this string query, Func<ManagementBaseObject, T> handle) where T : class
        {
            using (var searcher = new ManagementObjectSearcher(query))
            {
                using (var collection = searcher.Get())
                {
                    foreach (var management in collection)
                    {
                        var property = handle(management);
                        if (property != null)
                            yield return property;
                    }
                }
            }
        }

        /// <summary>
        /// Passes only the first instance of the named class to handle. Errors, including ones
        /// thrown by handle, are logged and swallowed, and a class with no instances never calls
        /// handle.
        /// </summary>
        internal static void Singleton(this string name, Action<ManagementBaseObject> handle)
        {
            ManagementClass management = null;
            try
            {
                using (management = new ManagementClass(name))
                {
                    management.Singleton(handle);
                }
            }
            catch (Exception ex)
            {
                Log.Error(TAG, "Singleton  name= {0}  EXCEPTION  {1}", name, ex);
            }
        }

        /// <summary>
        /// Enumerates the instances while the class object is still open; errors are logged
        /// and yield an empty sequence.
        /// </summary>
        internal static IEnumerable<T> Instances<T>(this string name, Func<ManagementBaseObject, T> handle) where T : class
        {
            try
            {
                using (var management = new ManagementClass(name))
                {
                    // The List copy drains the lazy iterator before the using block disposes the
                    // class object.
                    return new List<T>(management.Instances(handle));
                }
            }
            catch (Exception ex)
            {
                Log.Error(TAG, "Instances  name= {0}  EXCEPTION  {1}", name, ex);
            }

            return new T[0];
        }

        private static IEnumerable<T> Instances<T>(this ManagementClass management, Func<ManagementBaseObject, T> handle) where T : class
        {
            using (var instances = management.GetInstances())
            {
                foreach (ManagementBaseObject instance in instances)
                {
                    var property = handle(instance);
                    if (property != null)
                        yield return property;
                }
            }
        }

        private static void Singleton(this ManagementClass management, Action<ManagementBaseObject> handle)
        {
            using (var collection = management.GetInstances())
            {
                foreach (ManagementBaseObject property in collection)
                {
                    handle(property);
                    break;
                }
            }
        }
    }
}
