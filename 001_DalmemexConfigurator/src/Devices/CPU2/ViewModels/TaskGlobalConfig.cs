/*
 * Packed layouts that make up the CPU2 global configuration record. CPU2_GlobalConfig embeds the
 * smaller structs inline, including fixed arrays of them, so its size is the plain sum 2 + 40 + 8
 * + 4 + 2 + 40 + 2 + 1 + 9 + 32 + 16 + 2 = 158 bytes. Each ByValArray must hold at least its
 * SizeConst elements when marshalled, or marshalling throws.
 */
using System;
using System.Runtime.InteropServices;
using Dalmemex.Configurator.Devices.Common;

namespace Dalmemex.Configurator.Devices.CPU2.ViewModels
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CPU2_ComTasksConfigEx
    {
        public byte FlowSpeed;

        public byte TaskType;

        public byte Param;

        public byte Delays;
    }

    /// <summary>
    /// 20 bytes: five 4-byte addresses kept as byte arrays, unlike the uint address in
    /// CPU2_SNTP_Config.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CPU2_TcpIPConfig
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] TargetIP;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] NetMask;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] DefaultGateway;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] DNSServer;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] PingAddr;
    }

    /// <summary>
    /// 9 bytes; Pack = 1 puts AddrCPU2 right after the one-byte flag with no gap.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CPU2_TimeSyncCfg
    {
        public byte SyncEnabled;
        public uint AddrCPU2;
        public uint SyncInterval;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CPU2_SNTP_Config
    {
        public uint IpAddress;
        public uint Port;
        public uint Timeout;
        public uint UpdateDelay;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CPU2_GlobalConfig
    {
        public byte Version;

        public byte Length;

        /// <summary>
        /// Two whole CPU2_TcpIPConfig blocks lie inline here, 40 bytes, each with its own five
        /// 4-byte arrays.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public CPU2_TcpIPConfig[] IPConfig;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public uint[] IPTasks;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] RedundIP;

        public ushort wFlags;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public CPU2_ComTasksConfigEx[] Tasks;

        public ushort WatchDogTimeout;

        public byte RTCPresent;

        public CPU2_TimeSyncCfg TimeSyncCfg;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public CPU2_SNTP_Config[] SNTPConfig;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] Reserved;

        /// <summary>
        /// The last two bytes of the 158-byte record.
        /// </summary>
        public ushort Crc16;
    }
}
