using System;
using System.Linq;
using Caliburn.Micro;
using Dalmemex.Common;
using Dalmemex.Configurator.Contracts;
using Dalmemex.Configurator.Core;
using Dalmemex.Configurator.Devices.Common;
using Dalmemex.Configurator.Devices.Common.ComTask;
using Dalmemex.Configurator.Workspace.ViewModels;
using Xunit;

namespace Dalmemex.Tests.CPU2
{
    /// <summary>The com task view models: port choice, debug page.</summary>
    public class ComTaskTests
    {
        [Theory]
        [InlineData(typeof(ComTaskAsyncIOViewModel))]
        [InlineData(typeof(ComTaskCCPUViewModel))]
        [InlineData(typeof(ComTaskCPMasterViewModel))]
        [InlineData(typeof(ComTaskCrossViewModel))]
        [InlineData(typeof(ComTaskMdbServerViewModel))]
        [InlineData(typeof(ComTaskMdbMServerViewModel))]
        [InlineData(typeof(ComTaskUserDefViewModel))]
        [InlineData(typeof(ComTaskTrassaViewModel))]
        [InlineData(typeof(ComTaskZBusMasterViewModel))]
        public void ComPortA_ClearedOrNotSerial_FreesThePort(Type type)
        {
            Assert.NotNull(Wiring.Container);
            var task = (ComTaskBaseViewModel)Activator.CreateInstance(type);
            var serial = new SerialPortViewModel(0, "COM1", ComPortBaudrates.Bps);
            task.ComPortA = serial;

            task.ComPortA = new EthernetPortViewModel(10, "Eth1");
            Assert.False(serial.InUse);
            task.ComPortA = null;
            Assert.Null(task.ComPortA);
        }

        [Fact]
        public void CCPU_DebugMode_ShowsTagViewer()
        {
            var shell = (WorkspaceViewModel)Wiring.Container.GetInstance<IWorkspace>();
            var task = (ComTaskBaseViewModel)ComTaskViewModelFactory.Create(ComTaskType.CROSS, "CCPU");
            try
            {
                shell.Mode = ConfiguratorMode.Debug;
                Assert.Equal("Debugging.TagViewer", task.SelectedOption);
            }
            finally
            {
                shell.Mode = ConfiguratorMode.StartPage;
            }
        }
    }
}
