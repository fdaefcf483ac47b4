// Stands in for Caliburn.Micro's BootstrapperBase (WPF platform part, not served), in its usual shape:
// Initialize installs the WPF platform provider, runs Configure, hands IoC to the derived class and
// hooks the application's Startup.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace Caliburn.Micro
{
    public abstract class BootstrapperBase
    {
        protected void Initialize()
        {
            PlatformProvider.Current = new XamlPlatformProvider();
            Configure();
            IoC.GetInstance = GetInstance;
            IoC.GetAllInstances = GetAllInstances;
            IoC.BuildUp = BuildUp;
            Application.Current.Startup += OnStartup;
        }

        protected abstract void Configure();

        protected abstract void OnStartup(object sender, StartupEventArgs e);

        protected abstract object GetInstance(Type service, string key);

        protected abstract IEnumerable<object> GetAllInstances(Type service);

        protected abstract void BuildUp(object instance);

        /// <summary>
        /// Shows the view of the model of the given type (got from IoC) as the application's window.
        /// </summary>
        protected Task DisplayRootViewForAsync<TViewModel>()
        {
            IWindowManager windowManager = (IWindowManager)IoC.GetInstance(typeof(IWindowManager), null);
            windowManager.ShowWindow(IoC.GetInstance(typeof(TViewModel), null));
            return Task.CompletedTask;
        }
    }
}
