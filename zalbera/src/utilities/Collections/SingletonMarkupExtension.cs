/*
 * Base for markup extensions that, when used in XAML, supply one shared instance of the derived
 * type T. The instance is created on first access to Singleton, and InitializeSingleton runs then.
 */
using System;
using System.Windows.Markup;

namespace zalbera.utilities.Collections
{
    public abstract class SingletonMarkupExtension<T> : MarkupExtension where T : class, new()
    {

        private static T _singleton;
        public static T Singleton
        {
            get
            {
                if (_singleton == null)
                {
                    _singleton = new T();
                    (_singleton as SingletonMarkupExtension<T>)?.InitializeSingleton();
                }
                return _singleton;
            }
        }

        // For services that need initialization.
        protected virtual void InitializeSingleton() { }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Every XAML use gets the same shared object, not the instance the parser created for
            // the markup.
            return SingletonMarkupExtension<T>.Singleton;
        }

    }
}
