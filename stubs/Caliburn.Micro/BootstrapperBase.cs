// Stand-in for Caliburn.Micro (not served here): BootstrapperBase (WPF), starting the framework:
// IoC, assemblies, dispatcher, application events and the root window.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    public abstract class BootstrapperBase
    {
        private readonly bool useApplication;
        private bool isInitialized;

        protected BootstrapperBase(bool useApplication = true)
        {
            this.useApplication = useApplication;
        }

        /// <summary>Runs once: points IoC at this bootstrapper, fills AssemblySource, captures the dispatcher, hooks the application and calls Configure.</summary>
        protected void Initialize()
        {
            if (isInitialized)
            {
                return;
            }

            isInitialized = true;
            IoC.GetInstance = GetInstance;
            IoC.GetAllInstances = GetAllInstances;
            IoC.BuildUp = BuildUp;

            foreach (var assembly in SelectAssemblies().Where(a => a != null))
            {
                if (!AssemblySource.Instance.Contains(assembly))
                {
                    AssemblySource.Instance.Add(assembly);
                }
            }

            Execute.InitializeWithDispatcher();

            var application = Application.Current;
            if (useApplication && application != null)
            {
                application.Startup += OnStartup;
                application.Exit += OnExit;
                application.DispatcherUnhandledException += OnUnhandledException;
            }

            Configure();
        }

        protected virtual void Configure() { }

        /// <summary>Without a container: a new instance of a concrete type, else null.</summary>
        protected virtual object GetInstance(Type service, string key)
        {
            if (service == null || service.IsAbstract || service.IsInterface)
            {
                return null;
            }

            return Activator.CreateInstance(service);
        }

        protected virtual IEnumerable<object> GetAllInstances(Type service)
        {
            var instance = GetInstance(service, null);
            return instance == null ? new object[0] : new[] { instance };
        }

        protected virtual void BuildUp(object instance) { }

        /// <summary>The entry assembly and the assembly of this bootstrapper's type.</summary>
        protected virtual IEnumerable<Assembly> SelectAssemblies()
        {
            return new[] { Assembly.GetEntryAssembly(), GetType().Assembly }.Where(a => a != null).Distinct();
        }

        protected virtual void OnStartup(object sender, StartupEventArgs e) { }

        protected virtual void OnExit(object sender, EventArgs e) { }

        protected virtual void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e) { }

        protected void DisplayRootViewFor<TViewModel>(IDictionary<string, object> settings = null)
            => DisplayRootViewFor(typeof(TViewModel), settings);

        /// <summary>Shows the model resolved through IoC in a window; that window becomes the main window when none is set.</summary>
        protected void DisplayRootViewFor(Type viewModelType, IDictionary<string, object> settings = null)
        {
            var model = IoC.GetInstance(viewModelType, null)
                ?? throw new InvalidOperationException("No instance of " + viewModelType + " could be resolved.");
            var windowManager = (IWindowManager)IoC.GetInstance(typeof(IWindowManager), null) ?? new WindowManager();
            windowManager.ShowWindow(model, null, settings);

            var application = Application.Current;
            if (application != null && application.MainWindow == null
                && (model as IViewAware)?.GetView() is DependencyObject view && Window.GetWindow(view) is Window window)
            {
                application.MainWindow = window;
            }
        }
    }
}
