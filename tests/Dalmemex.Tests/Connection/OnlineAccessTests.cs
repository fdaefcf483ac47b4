/*
 * Online access tests. They connect the shell, resolved from the container, to a device served by
 * Kit.Serve: first the connection dialog sets address, type and OverHost on Shell.Connection, then
 * the shell builds the device. Polling is checked through the private readDataTimer's IsEnabled,
 * and the shell's ReadData is called directly in place of a timer tick. Each test ends with
 * DisconnectCmd, so the shared shell starts the next test released.
 */
using System.Diagnostics;
using System.Threading.Tasks;
using Caliburn.Micro;
using Dalmemex.Common;
using Dalmemex.Configurator.Common;
using Dalmemex.Configurator.Contracts;
using Dalmemex.Configurator.Core;
using Dalmemex.Configurator.Devices.Common;
using Dalmemex.Configurator.Workspace;
using Xunit;
using static Dalmemex.Tests.Connection.Kit;

namespace Dalmemex.Tests.Connection
{
    /// <summary>
    /// Online access (D1-D3) through the connection dialog and the shell's ConnectToDevice / DisconnectCmd.
    /// Below the window: SetOnlineAccessMode and ReadDataAsync show a MessageBox, so Mono cannot run them;
    /// the timer is started but never ticks here, and its read step (ReadData) is called instead.
    /// </summary>
    public class OnlineAccessTests
    {
        private static IWorkspace Shell => Wiring.Container.GetInstance<IWorkspace>();

        /// <summary>
        /// The order matters: the dialog's connect stores the device type on Shell.Connection,
        /// ConnectToDevice reads that type to build the device, and the device is then set on the
        /// shell.
        /// </summary>
        private static IDevice Connect(DeviceType type, byte address, bool overHost, int port)
        {
            var vm = Dialog(Shell.Connection, port);
            Set(vm, "SelectedAccessibleDevice", new OnlineAccessableDevice(type, address, overHost));
            Assert.True((bool)Call(vm, "ConnectToAccessibleDevice"));
            var device = (IDevice)Call(Shell, "ConnectToDevice", Shell.Connection.DeviceType);
            Set(Shell, "Device", device);
            return device;
        }

        /// <summary>
        /// Reads the shell's private timer field and its IsEnabled property by reflection, so no
        /// tick has to occur.
        /// </summary>
        private static bool Polling => (bool)Get(Shell.GetType().GetField("readDataTimer", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(Shell), "IsEnabled");

        [Theory]
        [InlineData(DeviceType.CPU2, 0xFD, false)]
        [InlineData(DeviceType.GW2, 7, false)]
        [InlineData(DeviceType.TADIO3AI16, 5, false)]
        [InlineData(DeviceType.TADIO3DI32, 5, true)]
        [InlineData(DeviceType.TADIO3DO32, 5, true)]
        [InlineData(DeviceType.TADIO3, 5, true)]
        public void D1_EachRegisteredKindConnectsAndPolls(DeviceType type, byte address, bool overHost)
        {
            using (Serve(type, address, overHost, out int port))
            {
                var device = Connect(type, address, overHost, port);
                Assert.Equal(type, device.Type);
                // Each connected device kind must also show as a folder in the explorer.
                Assert.IsAssignableFrom<IExplorerFolder>(device);
                Assert.True(Polling);
                Call(Shell, "DisconnectCmd");
            }
        }

        [Fact]
        public async Task D2_PollingShowsOnlineUntilTheDeviceStopsAnswering()
        {
            // Not in a using block, because the server is disposed halfway to silence the module.
            var server = Serve(DeviceType.TADIO3AI16, 5, false, out int port);
            var device = Connect(DeviceType.TADIO3AI16, 5, false, port);
            Assert.True(await (Task<bool>)Call(Shell, "ReadData"));
            // On the device, 0 means online; after the failed read below the status is non-zero.
            Assert.Equal(0, device.OnlineStatus);
            server.Dispose();
            Assert.False(await (Task<bool>)Call(Shell, "ReadData"));
            Assert.NotEqual(0, device.OnlineStatus);
            Call(Shell, "DisconnectCmd");
        }

        [Fact]
        public void D3_DisconnectDuringAReadWaitsForTheReadOnly()
        {
            using (Serve(DeviceType.TADIO3AI16, 5, false, out int port))
            {
                Connect(DeviceType.TADIO3AI16, 5, false, port);
                // A tick's read as ReadDataAsync (a MessageBox in its body: no run under Mono) starts it; its
                // continuation waits for the UI thread, which is the one that disconnects here.
                Shell.GetType().GetField("isReading", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(Shell, true);
                // ReadData is started before the disconnect, so DisconnectCmd meets a read that is
                // still running.
                var read = (Task<bool>)Call(Shell, "ReadData");
                var watch = Stopwatch.StartNew();
                Call(Shell, "DisconnectCmd");
                // DisconnectCmd must return within 2 seconds, without waiting on the read's
                // continuation.
                Assert.InRange(watch.ElapsedMilliseconds, 0, 2000);
                // Result blocks until the read ends, and that read still reports success.
                Assert.True(read.Result);
            }
        }

        [Fact]
        public void D3_DisconnectStopsPollingAndReleasesTheConnection()
        {
            using (Serve(DeviceType.GW2, 7, false, out int port))
            {
                Connect(DeviceType.GW2, 7, false, port);
                Call(Shell, "DisconnectCmd");
                Assert.False(Polling);
                Assert.Null(Get(Shell, "Device"));
                Assert.Equal(ConfiguratorMode.StartPage, Shell.Mode);
                // Disconnect releases the master and resets the device type to Unknown, leaving
                // the shared connection free for the next test.
                Assert.Null(Shell.Connection.ModbusMaster);
                Assert.Equal(DeviceType.Unknown, Shell.Connection.DeviceType);
            }
        }
    }
}
