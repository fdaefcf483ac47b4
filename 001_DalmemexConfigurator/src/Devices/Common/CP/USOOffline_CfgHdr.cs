/*
 * Packed 24-byte configuration header: eight bytes of fields, then four reserved 32-bit words,
 * which must be supplied in full when marshalled.
 */
using System;
using System.Runtime.InteropServices;

namespace Dalmemex.Configurator.Devices.Common.CP
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USOOffline_CfgHdr
    {
        public UInt16 Size;
        public Byte   Addr;
        public Byte   Type;
        public Byte   ExType;
        public Byte   WDogTime;
        public UInt16 LinkTimeout;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public UInt32[] Reserved;
    }
}
