using System.Windows;
using Dalmemex.Configurator.Core;

namespace Dalmemex.Configurator
{
    public partial class App : Application
    {
        private readonly AppBootstrapper bootstrapper;

        public App()
        {
            // The bootstrapper builds the container and shows the shell on Startup.
            bootstrapper = new AppBootstrapper();
        }
    }
}
