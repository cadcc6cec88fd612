/*
 * Looks up application resources by key from any thread by running the lookup on the UI
 * dispatcher. It falls back to a default when the key is blank, missing or of another type, or
 * when the lookup throws.
 */
using System;
using System.Windows;

namespace zalbera.utilities
{
    public static class AppResources
    {
        /// <summary>
        /// Creates the default on the dispatcher thread, so dispatcher-bound objects such as
        /// geometries belong to the UI thread.
        /// </summary>
        static T Empty<T>() where T : class, new()
        {
            var app = Application.Current;
            if (app.Dispatcher.CheckAccess())
                return new T();
            return app.Dispatcher.Invoke(() => new T());
        }

        /// <summary>
        /// The default is built before the lookup, even when the resource is found.
        /// </summary>
        public static T GetAppResource<T>(this string name) where T : class, new()
        {
            return GetAppResource(name, Empty<T>());
        }

        public static T GetAppResource<T>(this string name, T @default) where T : class
        {
            try
            {
                var app = Application.Current;
                if (app.Dispatcher.CheckAccess())
                    return GetAppResourceInternal(name, @default);
                return (T)app.Dispatcher.Invoke((Func<string, T, T>)((n, d) => GetAppResourceInternal(n, d)), name, @default);
            }
            catch
            {
            }
            return @default;
        }

        static T GetAppResourceInternal<T>(this string name, T @default) where T : class
        {
            T value = null;
            try
            {
                if (!string.IsNullOrWhiteSpace(name))
                    value = (T)Application.Current.FindResource(name);
            }
            catch
            {
                return @default;
            }
            return value ?? @default;
        }
    }
}
