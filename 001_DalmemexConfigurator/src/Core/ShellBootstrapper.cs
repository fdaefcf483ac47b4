using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Caliburn.Micro;
using Dalmemex.Configurator.Contracts;

namespace Dalmemex.Configurator.Core
{
    /// <summary>
    /// Holds the container of the program and builds it. The WPF start (AppBootstrapper) is a
    /// class of its own: a BootstrapperBase subclass does not load where WPF is missing (Mono),
    /// and every CfgViewModelBase reads Container.
    /// </summary>
    public static class ShellBootstrapper
    {
        /// <summary>
        /// The one container of the program; CfgViewModelBase reads it in its static initialisers.
        /// </summary>
        public static SimpleContainer Container { get; private set; }

        /// <summary>
        /// Creates the container with the window manager and event aggregator, then constructs and
        /// initialises every IModule of this assembly, which register the shell, the connection and
        /// the devices.
        /// </summary>
        public static SimpleContainer BuildContainer()
        {
            Container = new SimpleContainer();
            Container.Singleton<IWindowManager, WindowManager>();
            Container.Singleton<IEventAggregator, EventAggregator>();

            Type[] types;
            try
            {
                types = typeof(ShellBootstrapper).Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // Where WPF is missing (Mono), the view types don't load; the modules do.
                types = ex.Types;
            }
            List<IModule> modules = types
                .Where(IsModule)
                .Select(t => (IModule)Activator.CreateInstance(t, Container))
                .ToList();
            foreach (IModule module in modules)
                module.Initialize();

            return Container;
        }

        static bool IsModule(Type type)
        {
            try
            {
                return type != null && type.IsClass && !type.IsAbstract && typeof(IModule).IsAssignableFrom(type);
            }
            catch (TypeLoadException)
            {
                // A type whose WPF base doesn't load (Mono) is no module.
                return false;
            }
        }
    }
}
