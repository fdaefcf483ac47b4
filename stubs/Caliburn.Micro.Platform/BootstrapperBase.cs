// Stands in for Caliburn.Micro's BootstrapperBase (WPF platform part, not served), in its usual shape:
// Initialize installs the WPF platform provider, runs Configure, hands IoC to the derived class and
// hooks the application's Startup and Exit.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace Caliburn.Micro
{
    public abstract class BootstrapperBase
    {
        private bool isInitialized;

        protected BootstrapperBase()
        {
        }

        protected void Initialize()
        {
            if (isInitialized)
                return;
            isInitialized = true;
            PlatformProvider.Current = new XamlPlatformProvider();
            Configure();
            IoC.GetInstance = GetInstance;
            IoC.GetAllInstances = GetAllInstances;
            IoC.BuildUp = BuildUp;
            Application.Current.Startup += OnStartup;
            Application.Current.Exit += OnExit;
        }

        protected virtual void Configure()
        {
        }

        protected virtual void OnStartup(object sender, StartupEventArgs e)
        {
        }

        protected virtual void OnExit(object sender, EventArgs e)
        {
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

        /// <summary>
        /// Shows the view of the model of the given type (got from IoC) as the application's window.
        /// </summary>
        protected Task DisplayRootViewForAsync(Type viewModelType, IDictionary<string, object> settings = null)
        {
            IWindowManager windowManager = (IWindowManager)IoC.GetInstance(typeof(IWindowManager), null);
            windowManager.ShowWindow(IoC.GetInstance(viewModelType, null), null, settings);
            return Task.CompletedTask;
        }

        protected Task DisplayRootViewForAsync<TViewModel>(IDictionary<string, object> settings = null)
        {
            return DisplayRootViewForAsync(typeof(TViewModel), settings);
        }
    }
}
