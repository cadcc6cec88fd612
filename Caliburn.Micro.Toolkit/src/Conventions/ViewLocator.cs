/*
 * Wraps Caliburn's view-name transformation so that a string context beginning with "@" selects a
 * context-specific view name, and routes ViewModelBinder.Bind through a forwarding method. The
 * nested CaliburnMethods class captures Caliburn's original delegates in its static constructor.
 * The outer static constructor then installs the replacements, so every case this code does not
 * handle goes to the originals. Computed names are cached per name and context expression.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using CSharp.Toolkit.Extensions;

namespace Caliburn.Micro.Toolkit.Conventions
{
    public static class ViewLocator
    {
        // ReSharper disable once InconsistentNaming
        private const string ContextQualifierExpression = @"^\s*@(?<Context>.+)\s*";

        private static readonly Regex RegexContextQualifier = new Regex(ContextQualifierExpression , RegexOptions.Compiled);
        /// <summary>
        /// Holds only results from a matching context; expressions that fall back to Caliburn are
        /// not cached.
        /// </summary>
        private static readonly Dictionary<string, string[]> TransformNameCache = new Dictionary<string, string[]>();

        public static class CaliburnMethods
        {
            // ReSharper disable UnusedMember.Local
            // ReSharper disable UnusedVariable
            // ReSharper disable ObjectCreationAsStatement
            internal static readonly Func<object, DependencyObject, object, UIElement> LocateForModel;
            internal static readonly Func<Type, UIElement> GetOrCreateViewType;
            internal static readonly Func<Type, DependencyObject, object, UIElement> LocateForModelType;
            internal static readonly Func<Type, DependencyObject, object, Type> LocateTypeForModelType;
            internal static readonly Func<string, object, IEnumerable<string>> TransformName;
            internal static readonly Action<object, DependencyObject, object> Bind;
            // ReSharper restore UnusedVariable
            // ReSharper restore ObjectCreationAsStatement
            // ReSharper restore UnusedMember.Local

            internal static void Initialize()
            {
            }

            static CaliburnMethods()
            {
                LocateForModel = Micro.ViewLocator.LocateForModel;
                GetOrCreateViewType = Micro.ViewLocator.GetOrCreateViewType;
                LocateForModelType = Micro.ViewLocator.LocateForModelType;
                LocateTypeForModelType = Micro.ViewLocator.LocateTypeForModelType;
                TransformName = Micro.ViewLocator.TransformName;
                Bind = ViewModelBinder.Bind;
            }
        }

        static ViewLocator()
        {
            // Must run first: it forces CaliburnMethods to capture the original delegates before
            // they are overwritten below; otherwise the captured TransformName would be this
            // class's own method and would call itself.
            CaliburnMethods.Initialize();

            Micro.ViewLocator.TransformName = TransformName;
            ViewModelBinder.Bind = Bind;
        }

        private static void Bind(object viewModel, DependencyObject view, object context)
        {
            CaliburnMethods.Bind(viewModel, view, context);
        }

        private static IEnumerable<string> TransformName(string name, object context)
        {
            // Null or non-string contexts keep Caliburn's default behaviour.
            if (context == null || context is string == false) return CaliburnMethods.TransformName(name, context);

            return TransformName(name, (string) context);
        }

        private static IEnumerable<string> TransformName(string name, string expression)
        {
            if (string.IsNullOrEmpty(expression)) return CaliburnMethods.TransformName(name, expression);

            var cacheKey = name + expression;

            string[] results;

            if (TransformNameCache.TryGetValue(cacheKey, out results) == false)
            {
                var match = RegexContextQualifier.Matches(expression).Cast<Match>().FirstOrDefault();
                if (match == null) return CaliburnMethods.TransformName(name, expression);

                var context = match.Groups["Context"].Value;
                // The part LastOf takes at '.', with every "ViewModel" removed, is prefixed with
                // the context and substituted into the name with ReplaceLastOf.
                var lastOf = name.LastOf('.').Replace("ViewModel", string.Empty);
                var s = context + lastOf;
                var t = name.ReplaceLastOf('.', s);

                // Only this one candidate is returned; Caliburn's own transformed names are not
                // added.
                results = new[] { t };

                TransformNameCache[cacheKey] = results;
            }

            return results;
        }

        private static Type LocateTypeForModelType(Type modelType, DependencyObject displayLocation, object context)
        {
            return CaliburnMethods.LocateTypeForModelType(modelType, displayLocation, context);
        }

        private static UIElement LocateForModelType(Type modelType, DependencyObject displayLocation, object context)
        {
            return CaliburnMethods.LocateForModelType(modelType, displayLocation, context);
        }

        private static UIElement LocateForModel(object model, DependencyObject displayLocation, object context)
        {
            return CaliburnMethods.LocateForModel(model, displayLocation, context);
        }

        private static UIElement GetOrCreateViewType(Type viewType)
        {
            return CaliburnMethods.GetOrCreateViewType(viewType);
        }

        /// <summary>
        /// Calling it runs the static constructor, which installs the replacement delegates.
        /// </summary>
        public static void Initialize()
        {
        }
    }
}
