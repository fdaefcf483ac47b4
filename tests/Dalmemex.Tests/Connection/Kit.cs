using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dalmemex.Common;
using Dalmemex.Configurator.Common;
using Dalmemex.Configurator.Devices.Common;
using Dalmemex.Standins;

namespace Dalmemex.Tests.Connection
{
    /// <summary>Reaches the program's internal view models; serves a device kind over UDP on 127.0.0.1.</summary>
    internal static class Kit
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static object Get(object o, string name) => o.GetType().GetProperty(name, Any).GetValue(o);

        public static void Set(object o, string name, object value) => o.GetType().GetProperty(name, Any).SetValue(o, value);

        public static object Call(object o, string name, params object[] args)
        {
            try { return o.GetType().GetMethod(name, Any).Invoke(o, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        /// <summary>The connection dialog's model as the saved settings open it.</summary>
        public static object Open(IConnection connection)
        {
            _ = Wiring.Container; // the view model base reads the program's container
            return Activator.CreateInstance(typeof(IConnection).Assembly.GetType("Dalmemex.Configurator.Workspace.ViewModels.ConnectionViewModel"), connection);
        }

        /// <summary>The connection dialog's model with its settings pointed at a stand-in's UDP port.</summary>
        public static object Dialog(IConnection connection, int udpPort)
        {
            var vm = Open(connection);
            Set(vm, "Type", ConnectionType.Ethernet);
            Set(vm, "IPAddress", "127.0.0.1");
            Set(vm, "UdpPort", (ushort)udpPort);
            Set(vm, "Timeout", (ushort)300);
            return vm;
        }

        public static List<string> Log(object vm) => ((IEnumerable<string>)Get(vm, "Log")).ToList();

        public static List<string> Found(object vm) =>
            ((IEnumerable<OnlineAccessableDevice>)Get(vm, "AccessibleDeviceList")).Select(d => d.Type + "@" + d.Address + (d.OverHost ? "h" : "")).ToList();

        /// <summary>
        /// Serves a device of the type: CPU2 (with the config.dat a fresh CPU2 writes), GW2, or a CLP2 module
        /// on its own UDP link or behind a CPU2 host. Returns what to dispose.
        /// </summary>
        public static IDisposable Serve(DeviceType type, byte address, bool overHost, out int port)
        {
            _ = Wiring.Container; // registers the device types
            var cpu = new Cpu2Standin(DeviceType.CPU2, 0, 0);
            port = cpu.UdpPort;
            if (type == DeviceType.CPU2)
            {
                TftpClient.Port = cpu.TftpPort;
                cpu.Files[@"c:\config.dat"] = DeviceViewModelFactory.Create(DeviceType.CPU2).Serialize();
                return cpu;
            }
            ModbusStandin device = type == DeviceType.GW2 ? (ModbusStandin)new Gw2Standin(address) : new Clp2ModuleStandin(type, address);
            if (overHost)
            {
                cpu.Modules[address] = (Clp2ModuleStandin)device;
                return cpu;
            }
            cpu.Dispose();
            var server = new RtuUdpServer(device, 0);
            port = server.Port;
            return server;
        }
    }
}
