// Stands in for the CPU2 controller (БЦП2) on Ethernet: Modbus RTU over UDP at 0xFD and unit 1,
// a TFTP peer for its files (c:\config.dat, c:\cpdevconf.dat, c:\project.prj ...), and the host
// at 0xFD that routes IXL requests to the TADIO3-family modules on its internal bus. Made with
// DeviceType.SER_WL1 it stands in for the SER_WL1 that "open project from PLC" looks for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Dalmemex.Common;
using Dalmemex.Modbus.Helpers;

namespace Dalmemex.Standins
{
    public sealed class Cpu2Standin : ModbusStandin, IDisposable
    {
        private readonly RtuUdpServer udp;
        private readonly TftpServer tftp;

        // Progress of the bus rescan: DetectExStart sets 0, each DetectExPoll adds 50 up to 100.
        private byte detectProgress = 100;

        /// <param name="udpPort">Modbus UDP port on 127.0.0.1 (0 = a free one, see UdpPort).</param>
        /// <param name="tftpPort">TFTP port on 127.0.0.1 (0 = a free one, see TftpPort).</param>
        public Cpu2Standin(DeviceType type, int udpPort, int tftpPort)
            : base(type, 1)
        {
            Version = "1.0;1.0";
            tftp = new TftpServer(tftpPort);
            udp = new RtuUdpServer(this, udpPort);
        }

        public int UdpPort => udp.Port;

        public int TftpPort => tftp.Port;

        /// <summary>The files of the TFTP peer by name, e.g. c:\config.dat (lock it while transfers may run).</summary>
        public Dictionary<string, byte[]> Files => tftp.Files;

        // The application descriptor GetAppIdEx returns (AppID, 61 bytes).
        public byte AppState { get; set; } = 2;
        public uint AppSize { get; set; }
        public string AppName { get; set; } = "";
        public string KernelVersion { get; set; } = "";
        public uint AppVersion { get; set; }
        public uint CountBoo { get; set; }
        public uint CountAna { get; set; }
        public uint CountTmr { get; set; }
        public uint CountMsg { get; set; }
        public uint DataSize { get; set; }

        /// <summary>GetModuleStates byte per module address (missing = 0, bit 0 = faulted).</summary>
        public Dictionary<byte, byte> ModuleStates { get; } = new Dictionary<byte, byte>();

        /// <summary>The data point table of CmdDataPoint: the value bytes of each point (1 Bool, 2 Int16, 4 Int32/UInt32).
        /// null = no table: a read is answered with status 1.</summary>
        public List<byte[]> Points { get; set; }

        /// <summary>Indexes of the forced points.</summary>
        public HashSet<int> ForcedPoints { get; } = new HashSet<int>();

        /// <summary>The modules on the internal bus by address (GetIDs, IXL routing).</summary>
        public Dictionary<byte, Clp2ModuleStandin> Modules { get; } = new Dictionary<byte, Clp2ModuleStandin>();


        protected override byte[] AnswerFunction(byte function, byte[] data)
        {
            if (function != ModbusServiceCodes.Route)
                return null;
            if (!Modules.TryGetValue(data[0], out var module))
                return new[] { (byte)(function | 0x80), ModbusServiceCodes.GatewayTargetFailed };
            var inner = new byte[data.Length - 2];
            Buffer.BlockCopy(data, 2, inner, 0, inner.Length);
            return Concat(new[] { function, data[0] }, module.Answer(data[1], inner));
        }

        protected override byte[] AnswerService(byte service, byte[] payload)
        {
            switch (service)
            {
                case ModbusServiceCodes.GetAppId:
                    return AppId();
                case ModbusServiceCodes.GetModuleStates:
                    var states = new byte[payload[1]];
                    for (int i = 0; i < states.Length; i++)
                        ModuleStates.TryGetValue((byte)(payload[0] + i), out states[i]);
                    return states;
                case ModbusServiceCodes.DataPoint:
                    return DataPoint(payload);
                case ModbusServiceCodes.GetIds:
                    var ids = new List<byte>();
                    foreach (var module in Modules.Values)
                        if (module.Address >= payload[0] && module.Address < payload[0] + payload[1])
                            ids.AddRange(new[] { module.Address, module.Family });
                    return ids.ToArray();
                case ModbusServiceCodes.DetectStart:
                    detectProgress = 0;
                    return new byte[0];
                case ModbusServiceCodes.DetectPoll:
                    detectProgress = (byte)Math.Min(100, detectProgress + 50);
                    return new[] { detectProgress };
                case ModbusServiceCodes.FindItself:
                    if (!Modules.TryGetValue(payload[0], out var target))
                        return null;
                    var reply = target.Answer(ModbusServiceCodes.Service, new[] { service, payload[0] });
                    return reply[0] == ModbusServiceCodes.Service ? new byte[0] : null;
            }
            return base.AnswerService(service, payload);
        }

        private byte[] AppId()
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(AppState);
            w.Write(AppSize);
            w.Write(Fixed(AppName));
            w.Write(Fixed(KernelVersion));
            w.Write(AppVersion);
            w.Write(CountBoo);
            w.Write(CountAna);
            w.Write(CountTmr);
            w.Write(CountMsg);
            w.Write(DataSize);
            return ms.ToArray();
        }

        private static byte[] Fixed(string text)
        {
            var bytes = new byte[16];
            var t = Encoding.ASCII.GetBytes(text);
            Buffer.BlockCopy(t, 0, bytes, 0, Math.Min(16, t.Length));
            return bytes;
        }

        /// <summary>Read [0][first i32][count] -> [0][per point: forced, value] or [1];
        /// force/release [1][n][n x (u32 index|0x80000000 + value | u32 index)] -> [0], or [1] for an unknown point.</summary>
        private byte[] DataPoint(byte[] request)
        {
            var r = new BinaryReader(new MemoryStream(request));
            if (r.ReadByte() == 0)
            {
                int first = r.ReadInt32(), count = r.ReadByte();
                if (Points == null || first < 0 || first + count > Points.Count)
                    return new byte[] { 1 };
                var ms = new MemoryStream();
                ms.WriteByte(0);
                for (int i = first; i < first + count; i++)
                {
                    ms.WriteByte((byte)(ForcedPoints.Contains(i) ? 1 : 0));
                    ms.Write(Points[i], 0, Points[i].Length);
                }
                return ms.ToArray();
            }
            int n = r.ReadByte();
            for (int k = 0; k < n; k++)
            {
                var entry = r.ReadUInt32();
                var index = (int)(entry & 0x7FFFFFFF);
                if (Points == null || index >= Points.Count)
                    return new byte[] { 1 };
                if ((entry & 0x80000000) != 0)
                {
                    Points[index] = r.ReadBytes(Points[index].Length);
                    ForcedPoints.Add(index);
                }
                else
                {
                    ForcedPoints.Remove(index);
                }
            }
            return new byte[] { 0 };
        }

        public void Dispose()
        {
            udp.Dispose();
            tftp.Dispose();
        }
    }
}
