using System;
using System.Collections.Generic;
using Caliburn.Micro;
using Dalmemex.Common;
using Dalmemex.Configurator.Common;
using Dalmemex.Configurator.Contracts;
using Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel;
using Dalmemex.Configurator.Devices.Common;
using Dalmemex.Configurator.Devices.Common.ComTask;
using Dalmemex.Configurator.Devices.Common.CP;
using Dalmemex.Configurator.Workspace.ViewModels;
using Dalmemex.Standins;
using Xunit;

namespace Dalmemex.Tests.TADIO3
{
    /// <summary>
    /// The TADIO3AI16/DI32/DO32 jobs (T1-T7, D4/D5 of a CP slave) through the view models the factory makes and
    /// the program's IConnection, over UDP to the CLP2 module stand-in (direct, or behind the CPU2 host at 0xFD).
    /// </summary>
    public class TADIO3JobTests : IDisposable
    {
        private const byte Addr = 5;
        private readonly IConnection conn = Wiring.Container.GetInstance<IConnection>();
        private readonly WorkspaceViewModel shell = (WorkspaceViewModel)Wiring.Container.GetInstance<IWorkspace>();
        private readonly List<IDisposable> servers = new List<IDisposable>();

        public void Dispose()
        {
            conn.Disconnect();
            conn.OverHost = false;
            shell.Device = null;
            servers.ForEach(s => s.Dispose());
        }

        /// <summary>A module stand-in linked directly or behind a CPU2 host; the connected view model, the shell's online device.</summary>
        private CPSlaveViewModel Connect(DeviceType type, out Clp2ModuleStandin module, bool overHost = false)
        {
            conn.Disconnect();
            module = new Clp2ModuleStandin(type, Addr);
            int port;
            if (overHost)
            {
                var host = new Cpu2Standin(DeviceType.CPU2, 0, 0);
                host.Modules[Addr] = module;
                servers.Add(host);
                port = host.UdpPort;
            }
            else
            {
                var server = new RtuUdpServer(module, 0);
                servers.Add(server);
                port = server.Port;
            }
            Wiring.Connect(port, Addr, overHost);
            var vm = (CPSlaveViewModel)DeviceViewModelFactory.Create(type);
            Assert.True(vm.Connect(conn));
            shell.Device = vm;
            return vm;
        }

        /// <summary>Edits a channel as its view does; returns the byte stored.</summary>
        private static byte Edit(object channel)
        {
            switch (channel)
            {
                case ChannelAI3ViewModel ai:
                    ai.SignalTypeNew = MeasuringRange.U0_10;
                    ai.ChangeCmd("SignalTypeNew");
                    return (byte)ai.SignalType;
                case ChannelDIViewModel di:
                    di.MinimumDurationNew = 7;
                    di.ChangeCmd("MinimumDurationNew");
                    return di.MinimumDuration;
                default:
                    var dout = (ChannelDOViewModel)channel;
                    dout.TimeoutBehaviorNew = 2;
                    dout.ChangeCmd("TimeoutBehaviorNew");
                    return dout.TimeoutBehavior;
            }
        }

        // T1/T2, D4/D5: what is written (on an edit, and explicitly) is on the module and comes back the same when read.
        [Theory]
        [InlineData(DeviceType.TADIO3AI16, false)]
        [InlineData(DeviceType.TADIO3DI32, false)]
        [InlineData(DeviceType.TADIO3DO32, true)]
        public void ConfigWrittenComesBackWhenRead(DeviceType type, bool overHost)
        {
            var vm = Connect(type, out var module, overHost);
            Assert.Equal("1.0", vm.VersionSw);

            byte edited = Edit(vm.ComponentList[3]);
            Assert.Equal(edited, module.Config[12 + 3 + 3]);

            vm.WDogTime = 700;
            Assert.True(vm.WriteConfigToDevice(conn));
            var again = (CPSlaveViewModel)DeviceViewModelFactory.Create(type);
            Assert.True(again.ReadConfigFromDevice(conn));
            Assert.Equal(700, again.WDogTime);
            Assert.Equal(module.Config, again.Serialize());
            Assert.Equal(module.Config, vm.Serialize());
        }

        // Outside online access to the module an edit stays in the project: nothing written, the address kept.
        // A re-read does not grow the module list.
        [Fact]
        public void EditOutsideOnlineAccess_StaysInTheProject()
        {
            var online = Connect(DeviceType.TADIO3AI16, out var module);
            Assert.True(online.ReadConfigFromDevice(conn));
            Assert.Single(online.Modules);
            byte[] before = (byte[])module.Config.Clone();

            var design = (CPSlaveViewModel)DeviceViewModelFactory.Create(DeviceType.TADIO3AI16);
            design.Address = 9;
            byte edited = Edit(design.ComponentList[3]);

            Assert.Equal(9, design.Address);
            Assert.Equal(edited, design.Serialize()[12 + 3 + 3]);
            Assert.Equal(before, module.Config);
        }

        // T3: the inputs reach the channels, the outputs reach the module.
        [Fact]
        public void LiveIO()
        {
            var ai = Connect(DeviceType.TADIO3AI16, out var aiModule);
            aiModule.AnalogInputs[2] = 8192;
            Assert.True(ai.ReadData());
            Assert.Equal(50f, ((ChannelAI3ViewModel)ai.ComponentList[2]).Data);

            var di = Connect(DeviceType.TADIO3DI32, out var diModule);
            diModule.DigitalInputs = 1u << 10;
            Assert.True(di.ReadData());
            Assert.Equal(true, ((ChannelDIViewModel)di.ComponentList[10]).Data);
            Assert.Equal(false, ((ChannelDIViewModel)di.ComponentList[9]).Data);

            var dout = Connect(DeviceType.TADIO3DO32, out var doModule);
            ((ChannelDOViewModel)dout.ComponentList[9]).ChangeChannelStateCmd();
            Assert.True(dout.ReadData());
            Assert.Equal(new byte[] { 0, 2, 0, 0 }, doModule.Outputs);
        }

        // A module word of 64 four-byte values holds 256 bytes.
        [Fact]
        public void ModuleWordDataSize() => Assert.Equal(256, CPSlaveViewModel.CPGetDataSize(0x3F04));

        // T4/T5: locate and reboot reach the module.
        [Fact]
        public void LocateAndReboot()
        {
            var vm = Connect(DeviceType.TADIO3DI32, out var module);
            vm.FindItselfVisCmd();
            vm.ResetCmd();
            Assert.Equal(1, module.FindItselfCount);
            Assert.Equal(1, module.RebootCount);
        }

        private static bool Step(object channel, string step) =>
            (bool)typeof(ChannelAI3ViewModel).GetMethod(step, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(channel, null);

        // T6: the wizard's steps in NextPage's order (private: NextPage needs PresentationFramework) and what the module got;
        // a step the module refuses reports failure.
        [Fact]
        public void AI16ChannelCalibration()
        {
            var vm = Connect(DeviceType.TADIO3AI16, out var module);
            var channel = (ChannelAI3ViewModel)vm.ComponentList[4];
            channel.SignalType = MeasuringRange.I0_20;
            Assert.True(Step(channel, "StartCalibration0"));
            Assert.Equal((byte)MeasuringRange.I0_20, module.Config[15 + 4]);
            Assert.True(Step(channel, "FinishCalibration0"));
            Assert.True(Step(channel, "StartCalibration100"));
            Assert.True(Step(channel, "FinishCalibration100"));
            Assert.True(Step(channel, "CalibrationStop"));
            Assert.Equal(new[] { new byte[] { 1, 4, 0 }, new byte[] { 1, 4, 1 } }, module.Calibrations);

            module.RefuseNext = 4;
            Assert.False(Step(channel, "FinishCalibration0"));
            module.RefuseNext = 4;
            Assert.False(Step(channel, "StartCalibration0"));
        }

        // T7: the CP master writes each module's ISaGRAF-compatible map between its description and its config.
        [Theory]
        [InlineData(DeviceType.TADIO3AI16, new byte[] { 4, 34, 34, 34, 34, 0, 0, 8, 0, 16, 0, 24, 0 })]
        [InlineData(DeviceType.TADIO3DI32, new byte[] { 4, 0x63, 0x63, 0x63, 0x63, 0, 0, 1, 0, 2, 0, 3, 0 })]
        [InlineData(DeviceType.TADIO3DO32, new byte[] { 4, 0xA1, 0xA1, 0xA1, 0xA1, 0, 0, 1, 0, 2, 0, 3, 0 })]
        public void ISaGRAFCompatMapInCPMasterConfig(DeviceType type, byte[] map)
        {
            var vm = (CPSlaveViewModel)DeviceViewModelFactory.Create(type);
            var master = new ComTaskCPMasterViewModel();
            master.AddDevice(vm);
            byte[] record = master.Serialize();
            int head = System.Runtime.InteropServices.Marshal.SizeOf(typeof(CPDeviceDescription));
            Assert.Equal(map, new ArraySegment<byte>(record, head, map.Length));
            Assert.Equal(vm.Serialize(), new ArraySegment<byte>(record, head + map.Length, record.Length - head - map.Length));
        }

        // Device answers with its Error bit, then stops answering: live data shows both, config read/write fail,
        // the view model keeps its config.
        [Theory]
        [InlineData(DeviceType.TADIO3AI16, (int)DeviceStatus.NoAnswer)]
        [InlineData(DeviceType.TADIO3DI32, DeviceOnlineStatus.Warning)]
        public void NoAnswerShowsOnline(DeviceType type, int status)
        {
            var vm = Connect(type, out var module);
            module.Status = (byte)Status.Error;
            Assert.True(vm.ReadData());
            Assert.Equal(status, vm.OnlineStatus);
            vm.OnlineStatus = 0;
            servers.ForEach(s => s.Dispose());
            Assert.False(vm.ReadData());
            Assert.Equal(status, vm.OnlineStatus);
            byte[] before = vm.Serialize();
            Assert.False(vm.ReadConfigFromDevice(conn));
            Assert.False(vm.WriteConfigToDevice(conn));
            Assert.Equal(before, vm.Serialize());
        }
    }
}
