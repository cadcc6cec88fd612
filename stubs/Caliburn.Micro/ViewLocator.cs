// Stand-in for Caliburn.Micro: finding a view for a view model by name, written from what the
// parts call and replace (the delegate fields the toolkit wraps, NameTransformer.AddRule).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace Caliburn.Micro
{
    /// <summary>
    /// Regular-expression rules, tried in the order added; each rule that matches a name gives
    /// one candidate.
    /// </summary>
    public class NameTransformer
    {
        private readonly List<KeyValuePair<Regex, string>> _rules = new List<KeyValuePair<Regex, string>>();

        public void AddRule(string replacePattern, string replaceValue)
        {
            _rules.Add(new KeyValuePair<Regex, string>(new Regex(replacePattern), replaceValue));
        }

        internal IEnumerable<string> Transform(string source)
        {
            return _rules.Where(x => x.Key.IsMatch(source)).Select(x => x.Key.Replace(source, x.Value)).ToList();
        }
    }

    /// <summary>
    /// "N.ViewModels.XViewModel" gives "N.Views.XView", and "N.XViewModel" gives "N.XView"; the
    /// first candidate that names a type in AssemblySource (or the model's assembly) is the view.
    /// Each step is a replaceable delegate, always called through its field.
    /// </summary>
    public static class ViewLocator
    {
        public static readonly NameTransformer NameTransformer = new NameTransformer();

        static ViewLocator()
        {
            NameTransformer.AddRule(@"^(?<ns>.*?)\.ViewModels\.(?<name>.*)ViewModel$", "${ns}.Views.${name}View");
            NameTransformer.AddRule(@"^(?<name>.*)ViewModel$", "${name}View");
        }

        /// <summary>
        /// Receives the model type's full name; the default rules ignore the context.
        /// </summary>
        public static Func<string, object, IEnumerable<string>> TransformName = (name, context) => NameTransformer.Transform(name);

        public static Func<Type, DependencyObject, object, Type> LocateTypeForModelType = (modelType, displayLocation, context) =>
        {
            var assemblies = AssemblySource.Instance.Concat(new[] { modelType.Assembly }).Where(x => x != null).Distinct().ToList();

            return TransformName(modelType.FullName, context)
                .Select(name => assemblies.Select(x => x.GetType(name)).FirstOrDefault(x => x != null))
                .FirstOrDefault(x => x != null);
        };

        /// <summary>
        /// Creates the view and runs its InitializeComponent, which a XAML view without
        /// code-behind does not call itself.
        /// </summary>
        public static Func<Type, UIElement> GetOrCreateViewType = viewType =>
        {
            var view = (UIElement)Activator.CreateInstance(viewType);
            var initialize = viewType.GetMethod("InitializeComponent", Type.EmptyTypes);
            if (initialize != null)
                initialize.Invoke(view, null);
            return view;
        };

        public static Func<Type, DependencyObject, object, UIElement> LocateForModelType = (modelType, displayLocation, context) =>
        {
            var viewType = LocateTypeForModelType(modelType, displayLocation, context);
            if (viewType == null)
            {
                LogManager.GetLog(typeof(ViewLocator)).Warn("View not found for {0}", modelType.FullName);
                return new TextBlock { Text = string.Format("Cannot find view for {0}.", modelType) };
            }

            return GetOrCreateViewType(viewType);
        };

        /// <summary>
        /// A view the model already has for this context is used again while nothing else holds
        /// it.
        /// </summary>
        public static Func<object, DependencyObject, object, UIElement> LocateForModel = (model, displayLocation, context) =>
        {
            var viewAware = model as ViewAware;
            var existing = viewAware == null ? null : viewAware.GetView(context) as FrameworkElement;
            if (existing != null && !(existing is Window) && (existing.Parent == null || existing.Parent == displayLocation))
                return existing;

            return LocateForModelType(model.GetType(), displayLocation, context);
        };
    }
}
