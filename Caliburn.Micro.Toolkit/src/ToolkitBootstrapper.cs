/*
 * A MEF-based Caliburn bootstrapper whose static constructor installs the toolkit's trigger and
 * view-locator hooks before the base constructor runs. That constructor enumerates
 * SelectAssemblies, which yields the entry assembly, this assembly and listed plugin DLLs,
 * invoking each one's static Initialize on types named "...Module". It then calls Configure, which
 * builds a composition container over those assemblies, and points IoC at GetInstance,
 * GetAllInstances and BuildUp, which query it. On startup the base shows the root view and the
 * main window is placed at Startup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using Caliburn.Micro.Toolkit.Conventions;
using Caliburn.Micro.Toolkit.Controls.Console;
using CSharp.Toolkit.Logging;
using Wpf.Toolkit.Extensions;

namespace Caliburn.Micro.Toolkit
{
    public class ToolkitBootstrapper<T> : Bootstrapper<T>
    {
        #region Private Fields

        private static readonly ConsoleViewModel _console;
        private CompositionContainer _container;

        // ReSharper disable once ArrangeTypeMemberModifiers
        private static readonly string[] DefaultPluginsTable;

        #endregion

        #region Public Properties

        /// <summary>
        /// Set in OnStartup, so it is null before the application starts.
        /// </summary>
        public static Dispatcher Dispatcher { get; private set; }

        #endregion

        #region Protected Properties

        /// <summary>
        /// Override to change the first window bounds; only a rectangle that passes IsValid is
        /// applied.
        /// </summary>
        protected virtual Rect Startup
        {
            get { return new Rect(10, 10, 960, 540); }
        }

        #endregion

        #region Constuctors


        /// <summary>
        /// Runs once per closed generic type, before the first instance, so the parser and
        /// view-locator hooks exist before the base constructor selects assemblies.
        /// </summary>
        static ToolkitBootstrapper()
        {
            DefaultPluginsTable = new[]
                                      {
                                              "Wpf.Toolkit.dll",
                                              "CSharp.Toolkit.dll",
                                              "Caliburn.Micro.dll"
                                      };

            Log.Info(Module.Tag, "Bootstrapper.Constructor.Static");

            _console = new ConsoleViewModel();

            TriggerFactory.Initialize();
            Conventions.ViewLocator.Initialize();
        }

        public ToolkitBootstrapper()
        {
            Log.Info(Module.Tag, "Bootstrapper.Constructor");
        }

        #endregion

        #region Overrides

        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            Log.Info(Module.Tag, "Bootstrapper.OnStartup");

            Dispatcher = Application.Current.Dispatcher;

            // The base call shows the root view, so MainWindow can only be positioned after it;
            // the value-converter hook is installed after this call.
            base.OnStartup(sender, e);

            ValueConverterManager.Initialize();

            var rect = Startup;
            if (rect.IsValid())
            {
                var window = Application.Current.MainWindow;
                if (window != null)
                {
                    // Manual sizing keeps the explicit Width and Height from being replaced by
                    // content sizing.
                    window.SizeToContent = SizeToContent.Manual;
                    window.Left = rect.Left;
                    window.Top = rect.Top;
                    window.Width = rect.Width;
                    window.Height = rect.Height;
                }
            }
        }

        protected override void OnExit(object sender, EventArgs e)
        {
            Log.Info(Module.Tag, "Bootstrapper.OnExit");
            base.OnExit(sender, e);
        }

        protected virtual IWindowManager CreateWindowManager()
        {
            return new WindowManager();
        }

        protected virtual IEventAggregator CreatEventAggregator()
        {
            return new EventAggregator();
        }

        /// <summary>
        /// Override to add exports; call the base to keep the window manager and event aggregator.
        /// </summary>
        protected virtual void AddExportedValue(CompositionBatch batch)
        {
            batch.AddExportedValue(CreateWindowManager());
            batch.AddExportedValue(CreatEventAggregator());
        }

        protected override void Configure()
        {
            Log.Info(Module.Tag, "Bootstrapper.Configure");

            // AssemblySource.Instance already holds what SelectAssemblies yielded, since the base
            // constructor adds those assemblies before calling Configure.
            var catalogs = AssemblySource.Instance.Select(assembly => new AssemblyCatalog(assembly)).OfType<ComposablePartCatalog>();
            var catalog = new AggregateCatalog(catalogs);

            _container = new CompositionContainer(catalog);

            var batch = new CompositionBatch();

            AddExportedValue(batch);
            // Exporting the container itself lets composed parts import it.
            batch.AddExportedValue(_container);

            _container.Compose(batch);
        }

        /// <summary>
        /// The base constructor drives this iterator, and each assembly's Module types are
        /// initialized just before it is yielded.
        /// </summary>
        protected override IEnumerable<Assembly> SelectAssemblies()
        {
            Log.Info(Module.Tag, "Bootstrapper.SelectAssemblies");

            var assembly = Assembly.GetEntryAssembly();
            Initialize(assembly);
            yield return assembly;

            assembly = Assembly.GetExecutingAssembly();
            Initialize(assembly);
            yield return assembly;

            var dir = Path.GetFullPath(Environment.CurrentDirectory);
            var files = Directory.GetFiles(dir, "*.dll");

            var plugins = DefaultPluginsTable.Concat(PluginsTable);

            var assemblies = files
                .Select(a => LoadAssembly(plugins, a))
                .Where(assembly => assembly != null);

            foreach (var item in assemblies)
            {
                Initialize(item);

                yield return item;
            }
        }

        private static void Initialize(Assembly assembly)
        {
            try
            {
                Log.Info(Module.Tag, "Bootstrapper.SelectAssemblies  assembly={0}", assembly.GetAssemblyName());

                // Only a public static Initialize found by GetMethod is invoked, with no
                // arguments; any exception, including one from GetTypes or from an Initialize with
                // parameters, ends the loop for the rest of this assembly and is logged.
                var modules = assembly.GetTypes().Where(x => x.Name.EndsWith("Module"));

                foreach (var module in modules)
                {
                    var type = module.GetMethod("Initialize");
                    if (type == null || type.IsStatic == false) continue;

                    type.Invoke(null, null);
                }
            }
            catch (Exception ex)
            {
                Log.Error(Module.Tag, "Bootstrapper.Initialize  assembly={0}  EXCEPTION  {1}", assembly.GetAssemblyName(), ex);
            }
        }

        /// <summary>
        /// Subclasses add DLL file names here to load them alongside the default ones.
        /// </summary>
        protected virtual string[] PluginsTable
        {
            get { return new string[0]; }
        }

        private static Assembly LoadAssembly(IEnumerable<string> plugins, string path)
        {
            // Matching is by path suffix, ignoring case, so "My.Wpf.Toolkit.dll" also matches
            // "Wpf.Toolkit.dll".
            if (plugins.Any(x => path.EndsWith(x, StringComparison.InvariantCultureIgnoreCase)) == false)
            {
                return null;
            }

            // A BadImageFormatException, as from a native DLL, yields null and the file is
            // skipped; other load errors propagate out of the iterator.
            try
            {
                return Assembly.LoadFrom(path);
            }
            catch (BadImageFormatException)
            {
            }

            return null;
        }

        protected override object GetInstance(Type service, string key)
        {
            try
            {
                // An explicit key is used as the contract name; otherwise the contract derives
                // from the service type. The first export wins, and none raises
                // ApplicationException.
                var contract = string.IsNullOrWhiteSpace(key) ? AttributedModelServices.GetContractName(service) : key;

                var exports = _container.GetExportedValues<object>(contract);

                if (exports.Any())
                    return exports.First();

                throw new ApplicationException(string.Format("Could not locate any instances of type {0} or key {1}", service.Name, key));
            }
            catch (Exception)
            {
                throw;
            }
        }

        protected override IEnumerable<object> GetAllInstances(Type service)
        {
            var contract = AttributedModelServices.GetContractName(service);

            // Returns an empty sequence when nothing is exported under the contract.
            return _container.GetExportedValues<object>(contract);
        }

        protected override void BuildUp(object instance)
        {
            // Fills the imports of an instance the container did not create.
            _container.SatisfyImportsOnce(instance);
        }

        #endregion
    }
}
