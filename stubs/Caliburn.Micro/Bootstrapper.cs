// Stand-in for Caliburn.Micro: the application bootstrapper, written from what the toolkit's
// ToolkitBootstrapper overrides (configuration, container hooks, start and exit).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;

namespace Caliburn.Micro
{
    /// <summary>
    /// Create it before the application starts (as an App.xaml resource or in the App
    /// constructor). The constructor configures the container and hooks IoC to it; the
    /// application's Startup shows TRootModel's view in a window, and Exit is handed on.
    /// </summary>
    public class Bootstrapper<TRootModel>
    {
        public Bootstrapper()
        {
            var application = Application.Current;
            if (application != null)
            {
                Execute.InitializeWithDispatcher();
                application.Startup += OnStartup;
                application.Exit += OnExit;
            }

            foreach (var assembly in SelectAssemblies())
            {
                if (!AssemblySource.Instance.Contains(assembly))
                    AssemblySource.Instance.Add(assembly);
            }

            Configure();
            IoC.GetInstance = GetInstance;
            IoC.GetAllInstances = GetAllInstances;
            IoC.BuildUp = BuildUp;
        }

        protected virtual void Configure()
        {
        }

        protected virtual IEnumerable<Assembly> SelectAssemblies()
        {
            return new[] { Assembly.GetEntryAssembly() };
        }

        protected virtual object GetInstance(Type service, string key)
        {
            return Activator.CreateInstance(service);
        }

        protected virtual IEnumerable<object> GetAllInstances(Type service)
        {
            return new[] { Activator.CreateInstance(service) };
        }

        protected virtual void BuildUp(object instance)
        {
        }

        protected virtual void OnStartup(object sender, StartupEventArgs e)
        {
            IoC.Get<IWindowManager>().ShowWindow(IoC.GetInstance(typeof(TRootModel), null));
        }

        protected virtual void OnExit(object sender, EventArgs e)
        {
        }
    }
}
