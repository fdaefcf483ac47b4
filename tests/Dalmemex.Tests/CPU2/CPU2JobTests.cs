using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Caliburn.Micro;
using Dalmemex.Common;
using Dalmemex.Configurator.Common;
using Dalmemex.Configurator.Contracts;
using Dalmemex.Configurator.Core;
using Dalmemex.Configurator.Devices.Common;
using Dalmemex.Configurator.Devices.Common.ComTask;
using Dalmemex.Configurator.Devices.Common.CP;
using Dalmemex.Configurator.Devices.CPU2.ComTask.ViewModels;
using Dalmemex.Configurator.Devices.CPU2.ViewModels;
using Dalmemex.Configurator.Workspace.ViewModels;
using Dalmemex.Standins;
using Xunit;

namespace Dalmemex.Tests.CPU2
{
    /// <summary>The CPU2 controller's jobs (P1-P8) through CPU2ViewModel as the container makes it.</summary>
    public class CPU2JobTests
    {
        /// <summary>
        /// Null when Wiring has set up no container; every test here needs one.
        /// </summary>
        internal static CPU2ViewModel NewCpu2() => Wiring.Container != null ? (CPU2ViewModel)DeviceViewModelFactory.Create(DeviceType.CPU2) : null;

        internal static IComTask AddTask(CPU2ViewModel cpu, ComTaskType type)
        {
            // HandleAsync is waited out synchronously; the new task is appended, so Last is the
            // one just added.
            cpu.HandleAsync(new OnAddComTaskMessage { Name = type.ToString(), Type = type }, CancellationToken.None).Wait();
            return cpu.ComTaskCollection.Last();
        }

        /// <summary>
        /// First throws if the task does not offer that port, which fails the test early.
        /// </summary>
        internal static ComPortBaseViewModel Port(IComTask task, string name) => task.AvailableComPortCollection.First(p => p.Name == name);

        [Fact]
        public void P1_ControllerSettings_SurviveConfigDat()
        {
            var cpu = NewCpu2();
            cpu.EthPortCollection[0].IpAddress = IPAddress.Parse("10.1.2.3");
            cpu.Sntp1Addr = IPAddress.Parse("10.0.0.5");
            cpu.Sntp2Timeout = 7;
            cpu.UseRedund = true;
            cpu.RedundancyType = RedundancyTypes.iPSwitchNotP2P;

            var back = NewCpu2();
            // Round trip through the config.dat bytes made by Serialize.
            Assert.True(back.ConfigureDeviceFromBytes(cpu.Serialize()));

            Assert.Equal("10.1.2.3", back.EthPortCollection[0].IpAddress.ToString());
            Assert.Equal("10.0.0.5", back.Sntp1AddrStr);
            Assert.Equal(7u, back.Sntp2Timeout);
            Assert.True(back.UseRedund);
            Assert.Equal(RedundancyTypes.iPSwitchNotP2P, back.RedundancyType);
        }

        [Fact]
        public void P2_EveryOfferedComTaskType_IsCreated()
        {
            var cpu = NewCpu2();
            // Distinct, so a type offered twice is added only once.
            foreach (var type in cpu.GetAvailableComTaskTypes().Distinct())
                Assert.Equal(type, AddTask(cpu, type).Type);
            // A CP master must come out as the CPU2-specific view model.
            Assert.IsType<CPU2ComTaskCPMasterViewModel>(cpu.ComTaskCollection.Single(t => t.Type == ComTaskType.CPMaster));
        }

        [Fact]
        public void P3_ConfiguredComTasks_SurviveConfigDat()
        {
            var cpu = NewCpu2();
            var mdb = (ComTaskMdbServerViewModel)AddTask(cpu, ComTaskType.MdbServer);
            mdb.ComPortA = Port(mdb, "COM3");
            mdb.BaudrateCode = BaudrateCodes.Bps19200;
            var user = (ComTaskUserDefViewModel)AddTask(cpu, ComTaskType.UserDef);
            user.ComPortA = Port(user, "COM4");
            user.Parity = Parity.Even;
            user.Handshake = Handshake.RequestToSend;
            var trassa = (ComTaskTrassaViewModel)AddTask(cpu, ComTaskType.Trassa);
            trassa.ComPortA = Port(trassa, "PORT1");
            trassa.IsRedund = true;
            trassa.ComPortB = Port(trassa, "PORT2");
            trassa.Timeout = 250;
            var cfg = cpu.Serialize();

            var back = NewCpu2();
            back.ConfigureDeviceFromBytes(cfg);
            back.ConfigureDeviceFromBytes(cfg); // loaded again: replaces, does not add

            // Three tasks, not six: the second load replaced the first.
            Assert.Equal(3, back.ComTaskCollection.Count);
            // The reload is byte for byte what was saved.
            Assert.Equal(cfg, back.Serialize());
        }

        [Fact]
        public void P3_NewAndReloadedComTasks_OfferTheirPorts()
        {
            var cpu = NewCpu2();
            var mdb = (ComTaskMdbServerViewModel)AddTask(cpu, ComTaskType.MdbServer);
            mdb.ComPortA = mdb.AvailableComPortCollectionA.First(p => p.Name == "COM3");
            mdb.BaudrateCode = BaudrateCodes.Bps19200;
            var trassa = (ComTaskTrassaViewModel)AddTask(cpu, ComTaskType.Trassa);
            // A port taken by one task is no longer offered to another task's A list.
            Assert.DoesNotContain(mdb.ComPortA, trassa.AvailableComPortCollectionA);
            Assert.NotEmpty(trassa.AvailableComPortCollectionB);

            var back = NewCpu2();
            back.ConfigureDeviceFromBytes(cpu.Serialize());

            var reopened = back.ComTaskCollection.OfType<ComTaskMdbServerViewModel>().Single();
            Assert.Equal(BaudrateCodes.Bps19200, reopened.BaudrateCode);
            // The reloaded selection must be an entry of its own list, not only a port of the same
            // name.
            Assert.Contains(reopened.ComPortA, reopened.AvailableComPortCollectionA);
            Assert.Equal("COM3", reopened.ComPortA.Name);
        }

        [Fact]
        public void P4_RemovedComTask_FreesItsPorts()
        {
            var cpu = NewCpu2();
            var trassa = (ComTaskTrassaViewModel)AddTask(cpu, ComTaskType.Trassa);
            var a = trassa.ComPortA = Port(trassa, "PORT1");
            trassa.IsRedund = true;
            var b = trassa.ComPortB = Port(trassa, "PORT2");

            // Removed through the workspace, which must also detach it from the CPU and release
            // its ports.
            Wiring.Container.GetInstance<IWorkspace>().RemoveExplorerItem(trassa);

            Assert.Empty(cpu.ComTaskCollection);
            Assert.DoesNotContain(trassa, cpu.ChildItems);
            Assert.False(a.InUse || b.InUse);
        }

        [Fact]
        public void P5P6_CPMasterModules_SavedToCpdevconfAndLoadedBack()
        {
            var cpu = NewCpu2();
            // COM3 shares its port id with PORT3: the modules must still find the CP master.
            var mdb = (ComTaskMdbServerViewModel)AddTask(cpu, ComTaskType.MdbServer);
            mdb.ComPortA = Port(mdb, "COM3");
            var master = (CPU2ComTaskCPMasterViewModel)AddTask(cpu, ComTaskType.CPMaster);
            master.ComPortA = Port(master, "PORT3");
            foreach (var type in new[] { DeviceType.TADIO3DI32, DeviceType.kDeviceTypeR24A8, DeviceType.TADIO3AI16 })
            {
                var module = (CPSlaveViewModel)DeviceViewModelFactory.Create(type);
                // Gives 1, 2 and 3 in turn, as the check on the loaded modules shows.
                module.Address = cpu.GetMinimumFreeAddress();
                master.AddDevice(module);
            }
            var dir = TempDir();
            // Writes config.dat and cpdevconf.dat into dir.
            Assert.True(cpu.SaveConfig(dir));

            var back = NewCpu2();
            back.LoadConfig(dir);

            Assert.Equal(2, back.ComTaskCollection.Count);
            var modules = back.ComTaskCollection.OfType<CPU2ComTaskCPMasterViewModel>().Single().SlaveDeviceCollection;
            Assert.Equal(new[] { "TADIO3DI32@1", "kDeviceTypeR24A8@2", "TADIO3AI16@3" }, modules.Select(m => m.Type + "@" + m.Address));
            // The module list rebuilt from the loaded files gives the saved cpdevconf.dat bytes
            // again.
            Assert.Equal(File.ReadAllBytes(dir + "/cpdevconf.dat"), back.GetCPDevicesCfg());
        }

        [Fact]
        public void D6_DebugMode_ShowsEveryTasksTagViewer()
        {
            var cpu = NewCpu2();
            var types = new[] { ComTaskType.MdbServer, ComTaskType.UserDef, ComTaskType.MasterIO, ComTaskType.AsyncIO, ComTaskType.AsyncTrassa, ComTaskType.CROSS };
            var tasks = types.Select(t => (ComTaskBaseViewModel)AddTask(cpu, t)).ToList();
            // A CROSS task made by the factory and attached to no CPU must switch too.
            tasks.Add((ComTaskBaseViewModel)ComTaskViewModelFactory.Create(ComTaskType.CROSS, "CCPU"));
            var shell = (WorkspaceViewModel)Wiring.Container.GetInstance<IWorkspace>();
            try
            {
                shell.Mode = ConfiguratorMode.Debug;
                Assert.All(tasks, t => Assert.Equal("Debugging.TagViewer", t.SelectedOption));
            }
            finally
            {
                // Restored in finally, so the debug mode does not outlast the test when an assert
                // fails.
                shell.Mode = ConfiguratorMode.StartPage;
            }
        }

        [Fact]
        public void RemoteIO_AddedGateways_GetTheLowestFreeAddresses()
        {
            var task = (ComTaskRemoteIOViewModel)ComTaskViewModelFactory.Create(ComTaskType.REMOTEIO);
            task.AddNewRemoteIODeviceCmd(DeviceType.GW2);
            task.AddNewRemoteIODeviceCmd(DeviceType.GW2);

            // Each new gateway takes the lowest free address: 1, then 2.
            Assert.Equal(new[] { 1, 2 }, task.SlaveDeviceCollection.Select(d => (int)d.Address));
            Assert.Equal(task.SlaveDeviceCollection, task.ChildItems);
        }

        [Fact]
        public void P7P8_IdentityDiagnosticsAndReboot_AgainstStandin()
        {
            var source = NewCpu2();
            var asyncIO = (ComTaskAsyncIOViewModel)AddTask(source, ComTaskType.AsyncIO);
            asyncIO.ComPortA = Port(asyncIO, "COM5");
            using (var plc = Standin(source))
            {
                // The version string is split at ';' into the CPU and CCPU firmware versions.
                plc.Version = "2.7;3.1";
                plc.AppName = "PUMPS";
                var cpu = NewCpu2();

                Assert.True(cpu.Connect(Wiring.Connect(plc)));

                Assert.Equal("2.7", cpu.FwVersionCPU);
                Assert.Equal("3.1", cpu.FwVersionCCPU);
                // StartsWith, as more may follow the name.
                Assert.StartsWith("PUMPS", cpu.AppName);
                Assert.Equal("Run", cpu.AppState);
                Assert.Equal(ComTaskType.AsyncIO, cpu.ComTaskCollection.Single().Type);

                cpu.Reboot();
                Assert.Equal(1, plc.RebootCount);
            }
        }

        [Fact]
        public void Rules_NoFreeModuleAddress_GivesZero()
        {
            var cpu = NewCpu2();
            var master = (CPU2ComTaskCPMasterViewModel)AddTask(cpu, ComTaskType.CPMaster);
            // After 239 modules the next free address is reported as 0, with no exception.
            for (int i = 0; i < 239; i++)
            {
                var module = (CPSlaveViewModel)DeviceViewModelFactory.Create(DeviceType.TADIO3);
                module.Address = cpu.GetMinimumFreeAddress();
                master.AddDevice(module);
            }
            Assert.Equal(0, cpu.GetMinimumFreeAddress());
        }

        [Theory]
        [InlineData(0, typeof(NotSupportedConfigVersionException))]
        [InlineData(20, typeof(BrokenConfigException))]
        [InlineData(140, typeof(BrokenConfigException))]
        public void Rules_BadConfigDat_IsRejected(int offset, Type error)
        {
            var cfg = NewCpu2().Serialize();
            if (offset == 0)
            {
                // Only the version byte is wrong: the CRC over all but the last two bytes is
                // recomputed, so the load fails on the version and not as broken.
                cfg[0] = 3;
                var crc = Dalmemex.Modbus.Helpers.ModbusUtility.CalculateCrc(cfg, cfg.Length - 2);
                cfg[cfg.Length - 2] = crc[0];
                cfg[cfg.Length - 1] = crc[1];
            }
            else
                cfg[offset] ^= 0xFF; // at 140 this leaves one CRC byte zero

            Assert.Throws(error, () => NewCpu2().ConfigureDeviceFromBytes(cfg));
        }

        internal static string TempDir()
        {
            // A unique directory under the temp path; it is not removed.
            var dir = Path.Combine(Path.GetTempPath(), "h13-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>A CPU2 stand-in holding the configuration files the source view model saves.</summary>
        internal static Cpu2Standin Standin(CPU2ViewModel source)
        {
            var plc = new Cpu2Standin(DeviceType.CPU2, 0, 0);
            var dir = TempDir();
            source.SaveConfig(dir);
            plc.Files[@"c:\config.dat"] = File.ReadAllBytes(Path.Combine(dir, "config.dat"));
            plc.Files[@"c:\cpdevconf.dat"] = File.ReadAllBytes(Path.Combine(dir, "cpdevconf.dat"));
            return plc;
        }
    }
}
