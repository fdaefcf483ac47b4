/*
 * Checks the program's container as the shell builds it: the workspace, connection and event
 * aggregator it hands out, and that the listed device types and the single project type resolve to
 * matching objects.
 */
using Caliburn.Micro;
using Dalmemex.Common;
using Dalmemex.Configurator.Common;
using Dalmemex.Configurator.Contracts;
using Dalmemex.Configurator.Core;
using Dalmemex.Configurator.Devices.Common;
using Dalmemex.Configurator.Project;
using Xunit;

namespace Dalmemex.Tests.Shell
{
    public class WiringTests
    {
        [Fact]
        public void BuildContainer_WiresShellConnectionAndAggregator()
        {
            SimpleContainer container = Wiring.Container;

            // Building through Wiring must leave this same container on ShellBootstrapper, so code
            // resolving from either one sees a single set of registrations.
            Assert.Same(container, ShellBootstrapper.Container);
            IWorkspace workspace = container.GetInstance<IWorkspace>();
            IConnection connection = container.GetInstance<IConnection>();
            Assert.NotNull(workspace);
            // A second resolve returning the same object shows the workspace is registered as a
            // singleton.
            Assert.Same(workspace, container.GetInstance<IWorkspace>());
            Assert.Same(connection, workspace.Connection);
            Assert.IsType<EventAggregator>(container.GetInstance<IEventAggregator>());
            Assert.Equal(ConfiguratorMode.StartPage, workspace.Mode);
        }

        [Fact]
        public void BuildContainer_RegistersEveryDeviceAndTheProjectType()
        {
            SimpleContainer container = Wiring.Container;

            foreach (DeviceType type in new[] { DeviceType.CPU2, DeviceType.GW2, DeviceType.TADIO3, DeviceType.TADIO3AI16, DeviceType.TADIO3DI32,
                DeviceType.TADIO3DO32, DeviceType.TADIO3V2_AI16, DeviceType.TADIO3V2_DI32, DeviceType.TADIO3V2_DO32 })
            {
                // The factory must hand back a view model reporting the requested type; reading
                // Wiring.Container first makes sure the factories are filled.
                Assert.Equal(type, DeviceViewModelFactory.Create(type).Type);
                Assert.True(OnlineAccessableDevice.IsSupported(type));
            }
            ProjectType cpu2Project = Assert.Single(ProjectBaseViewModel.AvailableProjectTypeList);
            // The project is resolved by its GUID key and must be of the type the list advertises.
            Assert.IsType(cpu2Project.Type, container.GetInstance<IProject>(cpu2Project.GUID));
        }
    }
}
