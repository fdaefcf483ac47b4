/*
 * Packed 10-byte port record: type and id bytes, then exactly eight reserved bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace Dalmemex.Configurator.Devices.Common.ComTask
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ComPortCfg
    {
        public byte Type;
        public byte Id;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] Reserved;

    }
}
