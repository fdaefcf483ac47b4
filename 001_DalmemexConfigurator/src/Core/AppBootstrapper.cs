/*
 * Starts the WPF program through Caliburn.Micro: the constructor calls Initialize, which runs
 * Configure to build the container held by ShellBootstrapper. Each instance lookup, lookup of all
 * instances and property build-up is then handed to that shared container. At startup the view
 * model registered for IWorkspace is shown as the root view.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Caliburn.Micro;
using Dalmemex.Configurator.Contracts;

namespace Dalmemex.Configurator.Core
{
    /// <summary>
    /// Starts the WPF application: builds the program's container and shows the shell.
    /// </summary>
    internal class AppBootstrapper : BootstrapperBase
    {
        public AppBootstrapper()
        {
            Initialize();
        }

        protected override void Configure()
        {
            // The returned container is not kept here; the overrides below read
            // ShellBootstrapper.Container.
            ShellBootstrapper.BuildContainer();
        }

        protected override object GetInstance(Type service, string key)
        {
            return ShellBootstrapper.Container.GetInstance(service, key);
        }

        protected override IEnumerable<object> GetAllInstances(Type service)
        {
            return ShellBootstrapper.Container.GetAllInstances(service);
        }

        protected override void BuildUp(object instance)
        {
            ShellBootstrapper.Container.BuildUp(instance);
        }

        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            DisplayRootViewForAsync<IWorkspace>();
        }
    }
}
