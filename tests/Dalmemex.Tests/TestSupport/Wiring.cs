using System;
using Caliburn.Micro;
using Dalmemex.Common;
using Dalmemex.Configurator.Common;
using Dalmemex.Configurator.Core;
using Dalmemex.Modbus.Device;
using Dalmemex.Modbus.Transport;
using Dalmemex.Standins;
using Xunit;

// The program's IConnection, its static factories and TftpClient.Port are process-wide: run tests one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dalmemex.Tests
{
    public static class Wiring
    {
        // The modules register into static factories: build the program's container once per run.
        private static readonly Lazy<SimpleContainer> container = new Lazy<SimpleContainer>(ShellBootstrapper.BuildContainer);

        public static SimpleContainer Container => container.Value;

        /// <summary>The program's IConnection on an RTU-over-UDP master to a stand-in on 127.0.0.1, as the connection dialog leaves it.</summary>
        public static IConnection Connect(int port, byte address, bool overHost = false)
        {
            var conn = Container.GetInstance<IConnection>();
            var udp = new ModbusTransportUdp { ReadTimeout = 300, Retries = 1 };
            udp.OpenSocket("127.0.0.1", (ushort)port);
            conn.ModbusMaster?.Dispose();
            conn.ModbusMaster = ModbusMasterRtu.Create(udp);
            conn.ModbusAddress = address;
            conn.OverHost = overHost;
            conn.IPAddress = "127.0.0.1";
            return conn;
        }

        /// <summary>The same, to the CPU2 stand-in at unit 1, with the TFTP client pointed at it.</summary>
        public static IConnection Connect(Cpu2Standin plc)
        {
            TftpClient.Port = plc.TftpPort;
            return Connect(plc.UdpPort, 1);
        }
    }
}
