using Caliburn.Micro;
using Dalmemex.Configurator.Common;
using Dalmemex.Configurator.Contracts;
using Dalmemex.Configurator.Core;
using Xunit;

namespace Dalmemex.Tests.Shell
{
    public class WiringTests
    {
        [Fact]
        public void BuildContainer_WiresShellConnectionAndAggregator()
        {
            SimpleContainer container = Wiring.Container;

            Assert.Same(container, ShellBootstrapper.Container);
            IWorkspace workspace = container.GetInstance<IWorkspace>();
            IConnection connection = container.GetInstance<IConnection>();
            Assert.NotNull(workspace);
            Assert.Same(workspace, container.GetInstance<IWorkspace>());
            Assert.Same(connection, workspace.Connection);
            Assert.IsType<EventAggregator>(container.GetInstance<IEventAggregator>());
            Assert.Equal(ConfiguratorMode.StartPage, workspace.Mode);
        }
    }
}
