/*
 * Packed 51-byte gateway configuration: three parallel five-slot port arrays (one of bytes, two of
 * 32-bit values), a one-byte Modbus slave count and two 16-bit CRC fields.
 */
using System.Runtime.InteropServices;
using Dalmemex.Configurator.Devices.Common;

namespace Dalmemex.Configurator.Devices.GW2
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct GWConfig
    {
        public byte Address;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public byte[] PortTask;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public uint[] PortBr;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public uint[] PortParam;

        public byte NumOfMbSlave;
        public ushort MbSlavesConfigCRC;

        public ushort CRC;
    }
}
