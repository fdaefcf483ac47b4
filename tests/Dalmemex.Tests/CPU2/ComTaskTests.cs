using System;
using System.Linq;
using Dalmemex.Common;
using Dalmemex.Configurator.Core;
using Dalmemex.Configurator.Devices.Common;
using Dalmemex.Configurator.Devices.Common.ComTask;
using Dalmemex.Configurator.Devices.Common.ZBus;
using Xunit;

namespace Dalmemex.Tests.CPU2
{
    /// <summary>The com task view models: port choice, ZBus master save/load.</summary>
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
            // Reading Wiring.Container first builds the container before any task view model is
            // created.
            Assert.NotNull(Wiring.Container);
            var task = (ComTaskBaseViewModel)Activator.CreateInstance(type);
            var serial = new SerialPortViewModel(0, "COM1", ComPortBaudrates.Bps);
            task.ComPortA = serial;

            // Switching to a non-serial port has to release the serial port held before, so InUse
            // is checked on that old object.
            task.ComPortA = new EthernetPortViewModel(10, "Eth1");
            Assert.False(serial.InUse);
            task.ComPortA = null;
            Assert.Null(task.ComPortA);
        }

        [Fact]
        public void ZBusMaster_SlavesAndPortB_SurviveSaveAndLoad()
        {
            var source = ZBusMaster();
            source.ComPortA = source.AvailableComPortCollection[0];
            source.IsRedund = true;
            source.ComPortB = source.AvailableComPortCollection[1];
            var slave = (ZBusSlaveViewModel)DeviceViewModelFactory.Create(DeviceType.TADIO3V2_DI32);
            slave.Address = 2;
            var slaveCfg = slave.Serialize();
            var cfg = source.Serialize();
            // Serialize ends with the slave count, which is zero here. It is set to 1, and one
            // slave is appended as a ushort length followed by its bytes.
            cfg[cfg.Length - 1] = 1; // NumOfSlaveCfgs, then the slave's size and config
            cfg = cfg.Concat(BitConverter.GetBytes((ushort)slaveCfg.Length)).Concat(slaveCfg).ToArray();

            var back = ZBusMaster();
            back.Deserialize(cfg);

            Assert.True(back.IsRedund);
            Assert.Equal(1, back.ComPortB?.Id);
            // Serializing again must give the same bytes, so the load kept everything, the slave
            // included.
            Assert.Equal(cfg, back.Serialize());
        }

        /// <summary>
        /// The ports get ids 0 and 1, so collection indexes 0 and 1 are COM1 and COM2, and a
        /// ComPortB id of 1 is COM2.
        /// </summary>
        private static ComTaskZBusMasterViewModel ZBusMaster()
        {
            Assert.NotNull(Wiring.Container);
            var task = (ComTaskZBusMasterViewModel)ComTaskViewModelFactory.Create(ComTaskType.ZBusMaster);
            task.AvailableComPortCollection.Add(new SerialPortViewModel(0, "COM1", ComPortBaudrates.Bps));
            task.AvailableComPortCollection.Add(new SerialPortViewModel(1, "COM2", ComPortBaudrates.Bps));
            return task;
        }
    }
}
