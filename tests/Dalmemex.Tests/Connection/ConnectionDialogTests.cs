using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Dalmemex.Common;
using Dalmemex.Configurator.Common;
using Dalmemex.Configurator.Devices.Common;
using Dalmemex.Modbus.Device;
using Dalmemex.Modbus.Extensions.Clp;
using Dalmemex.Modbus.Extensions.CLP2;
using Dalmemex.Modbus.Extensions.IXL;
using Dalmemex.Modbus.Helpers;
using Dalmemex.Configurator.Workspace.ViewModels;
using Dalmemex.Standins;
using Sharp7;
using Xunit;
using static Dalmemex.Tests.Connection.Kit;

namespace Dalmemex.Tests.Connection
{
    /// <summary>
    /// The connection dialog (jobs C1-C11) over UDP to the stand-ins. The ZBus search (C4), the RTU sweep (C6),
    /// "Modbus ASCII" (C7) and the module rescan behind a host (C8) open a serial port or list through
    /// Application.Current.Dispatcher, which Mono has not: for C6/C8 the type decoding is tested below the view model.
    /// </summary>
    public class ConnectionDialogTests : IDisposable
    {
        /// <summary>
        /// Resolved from the container on each access. The tests and Dispose rely on getting the
        /// same connection each time, since they read back what the dialog stored in it.
        /// </summary>
        private static IConnection Shared => Wiring.Container.GetInstance<IConnection>();

        // The dialog disposes the shared connection's master without releasing it: leave it released for other tests.
        public void Dispose()
        {
            Shared.Disconnect();
            // Cleared so that a later test's direct connection is not left marked as behind a
            // host.
            Shared.OverHost = false;
        }

        [Fact]
        public async Task C8_C1_C11_EthernetSearchListsHostAndTheSettingsKeepIt()
        {
            using (var cpu = new Cpu2Standin(DeviceType.CPU2, 0, 0))
            {
                var vm = Dialog(Shared, cpu.UdpPort);
                // Call returns object, so the async search is cast to Task and awaited before the
                // list and log are read.
                await (Task)Call(vm, "SearchAccessibleDevices");
                // Kit.Found renders each entry as Type@Address, with an "h" suffix only for
                // devices behind a host. The CPU2 answers as a direct device at 253.
                Assert.Equal(new[] { "CPU2@253" }, Found(vm));
                // The final log line is the dialog's "device search finished" message.
                Assert.Equal("Поиск устройств завершён.", Log(vm).Last());

                // Open applies no test settings, so everything this second model shows comes from
                // what the first search saved.
                var reopened = Open(Shared);
                Assert.Equal(new[] { "CPU2@253" }, Found(reopened));
                Assert.Equal((ushort)cpu.UdpPort, Get(reopened, "UdpPort"));
                Assert.Equal(SerialPort.GetPortNames(), (IEnumerable<string>)Get(reopened, "AvailableSerialPortNames"));
                Set(reopened, "Type", ConnectionType.ModbusRTU);
                // Changing the connection type empties the found list, and the new type is saved
                // too, so a third model opens as RTU.
                Assert.Empty(Found(reopened));
                Assert.Equal(ConnectionType.ModbusRTU, Get(Open(Shared), "Type"));
            }
        }

        [Fact]
        public void C11_RecentDevicesKeepOnlyRegisteredTypes()
        {
            // The settings class is internal to the program assembly, so its static Default
            // instance is reached by reflection.
            var settings = typeof(IConnection).Assembly.GetType("Dalmemex.Configurator.Properties.Connection").GetProperty("Default").GetValue(null);
            Set(settings, "RecentDeviceCollection", new List<OnlineAccessableDevice>
            {
                new OnlineAccessableDevice(DeviceType.PND_X396, 3, false),
                new OnlineAccessableDevice(DeviceType.GW2, 7, false)
            });
            // The PND_X396 entry is dropped when the dialog opens, while the registered GW2
            // survives. The seeded collection therefore passes through a filter on load.
            Assert.Equal(new[] { "GW2@7" }, Found(Open(Shared)));
        }

        /// <summary>The S7 search makes its own S7Client: this connection points it at the stand-in's port.</summary>
        private sealed class S7Connection : Dalmemex.Configurator.Workspace.Connection, IConnection
        {
            public int Port;

            S7Client IConnection.S7Client
            {
                get { return S7Client; }
                set { if (value != null) value.PLCPort = Port; S7Client = value; }
            }
        }

        [Theory]
        [InlineData(true, "Найдено устройство: 127.0.0.1")]
        [InlineData(false, "Устройства не найдены.")]
        public async Task C5_S7SearchReportsAPlcOnlyWhenItAnswers(bool answers, string expected)
        {
            var plc = new S7PlcStandin(0) { ModuleTypeName = "CPU 315-2 PN/DP" };
            var conn = new S7Connection { Port = plc.Port };
            if (!answers)
                plc.Dispose();
            var vm = Dialog(conn, 0);
            // Dialog sets Ethernet, and the test then switches Type to Serial before running the
            // S7 search.
            Set(vm, "Type", ConnectionType.Serial);
            await (Task)Call(vm, "SearchAccessibleDevices");
            plc.Dispose();
            Assert.Contains(expected, Log(vm));
            // The client stays set only when the PLC answered, which shows the search clears it on
            // failure.
            Assert.Equal(answers, conn.S7Client != null);
            // IsWaiting must drop back after the search in both outcomes, including the no-answer
            // one.
            Assert.False((bool)Get(vm, "IsWaiting"));
        }

        [Theory]
        [InlineData(DeviceType.TADIO3AI16, false)]
        [InlineData(DeviceType.TADIO3, true)]
        public void C6_C8_ModuleTypeDecodesAsTheSearchesDecodeIt(DeviceType type, bool overHost)
        {
            using (Serve(type, 9, overHost, out int port))
            {
                ModbusMaster m = Wiring.Connect(port, 9).ModbusMaster;
                byte address, ver, cfg;
                if (overHost)
                {
                    // GetIDs as C8's rescan runs it behind host 253.
                    address = m.GetIDs(0x00, 80).Single().Key;
                    // Host address 253 routes the ID and config requests through the CPU2 to the
                    // module.
                    m.ModuleGetId(253, address, out ver);
                    cfg = m.ModuleGetModuleConfig(253, address)[0];
                }
                else
                {
                    // GetID as C6's sweep runs it.
                    ModbusMasterClp.GetID(m, 9, out address, out ver);
                    cfg = ModbusMasterClp2.GetModuleConfig(m, address)[0];
                }
                Assert.Equal(9, address);
                Assert.Equal(120, ver);
                // The type is the version in the high byte and the first config byte in the low
                // byte, so version 120 gives 120 << 8 = 0x7800 plus the config byte.
                Assert.Equal(type, (DeviceType)(ushort)(ver << 8 | cfg));
                Assert.True(OnlineAccessableDevice.IsSupported(type));
            }
        }

        [Fact]
        public void C9_ConnectHandsMasterAddressAndTypeToTheConnection()
        {
            using (var cpu = new Cpu2Standin(DeviceType.CPU2, 0, 0))
            {
                // The module is placed in the CPU2's module table at address 5, so it can be
                // reached only through the host.
                var module = cpu.Modules[5] = new Clp2ModuleStandin(DeviceType.TADIO3AI16, 5);
                var vm = Dialog(Shared, cpu.UdpPort);
                Set(vm, "SelectedAccessibleDevice", new OnlineAccessableDevice(DeviceType.TADIO3AI16, 5, true));
                Assert.True((bool)Call(vm, "ConnectToAccessibleDevice"));
                Assert.Equal(5, Shared.ModbusAddress);
                Assert.Equal(DeviceType.TADIO3AI16, Shared.DeviceType);
                Assert.True(Shared.OverHost);
                Assert.Equal(module.Config, Shared.GetModuleConfig(5));
            }
        }

        [Fact]
        public void C10_CheckShowsTheDeviceClockUntilItStopsAnswering()
        {
            var cpu = new Cpu2Standin(DeviceType.CPU2, 0, 0);
            var vm = Dialog(Shared, cpu.UdpPort);
            Set(vm, "SelectedAccessibleDevice", new OnlineAccessableDevice(DeviceType.CPU2, 0xFD, false));
            // CheckConnectionCmd toggles: the first call turns the clock display on, and the
            // second call below turns it off.
            Call(vm, "CheckConnectionCmd");
            Assert.True((bool)Get(vm, "ShowTime"));
            cpu.Time = new DateTime(2021, 3, 4, 5, 6, 7);
            // The DispatcherTimer's tick, as a Windows run raises it every 500 ms.
            Call(vm, "DispatcherTimer_Tick", null, EventArgs.Empty);
            Assert.InRange((DateTime)Get(vm, "Time"), cpu.Time.AddSeconds(-3), cpu.Time);
            // The dialog reports 1 while the device answers and 0 once a tick gets no reply.
            Assert.Equal(1, Get(vm, "OnlineStatus"));

            cpu.Dispose();
            Call(vm, "DispatcherTimer_Tick", null, EventArgs.Empty);
            Assert.Equal(0, Get(vm, "OnlineStatus"));
            Call(vm, "CheckConnectionCmd");
            Assert.False((bool)Get(vm, "ShowTime"));
        }

        /// <summary>A CPU2 host whose bus rescan stops at 50 % and whose GetVer reply is Ver, when set.</summary>
        private sealed class OddHost : ModbusStandin
        {
            public byte[] Ver;

            public OddHost() : base(DeviceType.CPU2, 1) { }

            /// <summary>
            /// Every plain function code gets a null answer; only the service requests below get
            /// replies.
            /// </summary>
            protected override byte[] AnswerFunction(byte function, byte[] data) => null;

            protected override byte[] AnswerService(byte service, byte[] payload)
            {
                if (service == ModbusServiceCodes.DeviceInfo)
                    return Ver ?? base.AnswerService(service, payload);
                // DetectPoll reports a fixed progress of 50 on every poll, so a rescan waiting for
                // completion would never see it rise. Any other service gets an empty payload.
                return service == ModbusServiceCodes.DetectPoll ? new byte[] { 50 } : new byte[0];
            }
        }

        [Fact]
        public async Task C8_RescanEndsWhenTheHostsProgressStalls()
        {
            using (var server = new RtuUdpServer(new OddHost(), 0))
            {
                var vm = Dialog(Shared, server.Port);
                // ReScan makes the search poll the host's bus rescan, which OddHost holds at 50.
                Set(vm, "ReScan", true);
                var search = (Task)Call(vm, "SearchAccessibleDevices");
                // WhenAny returns whichever task finished first; the search must win, finishing
                // within 10 seconds despite the stalled progress.
                Assert.Same(search, await Task.WhenAny(search, Task.Delay(10000)));
                Assert.Equal(new[] { "CPU2@253" }, Found(vm));
            }
        }

        [Fact]
        public async Task SearchesEndOnAnEmptyVersionReply()
        {
            // An empty DeviceInfo reply takes the place of the version bytes the searches expect.
            using (var server = new RtuUdpServer(new OddHost { Ver = new byte[0] }, 0))
            {
                var vm = Dialog(Shared, server.Port);
                await (Task)Call(vm, "SearchAccessibleDevices");
                Assert.False((bool)Get(vm, "IsWaiting"));
                Assert.Contains("Устройства не найдены.", Log(vm));

                // The open-from-PLC model runs its own search over the same shared connection and
                // must survive the same empty reply.
                var plc = new OpenProjectFromPLCViewModel(Shared) { IPAddress = "127.0.0.1", UdpPort = (ushort)server.Port };
                await plc.SearchAccessibleDevices();
                Assert.False(plc.IsWaiting);
                // ParamAvailable comes back true after that search ends with nothing found.
                Assert.True(plc.ParamAvailable);
                Assert.Contains("Устройства не найдены.", plc.Log);
            }
        }

        [Fact]
        public async Task EthernetSearchFindsNothingWithoutAnAnswer()
        {
            var cpu = new Cpu2Standin(DeviceType.CPU2, 0, 0);
            // Disposed before the search. UdpPort still yields the port number, but nothing
            // answers on it.
            cpu.Dispose();
            var vm = Dialog(Shared, cpu.UdpPort);
            await (Task)Call(vm, "SearchAccessibleDevices");
            Assert.Empty(Found(vm));
            Assert.Contains("Устройства не найдены.", Log(vm));
        }
    }
}
