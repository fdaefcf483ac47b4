/*
 * Packed 16-byte device description: 2 + 2 + 1 + 2 + 1 + 1 + 2 bytes of fields, then 5 reserved
 * bytes, which Reserved must supply when marshalled.
 */
using System;
using System.Runtime.InteropServices;

namespace Dalmemex.Configurator.Devices.Common.CP
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CPDeviceDescription
    {
        public UInt16 Size;
        public UInt16 CRC;
        public Byte   Address;
        public UInt16 Type;
        public Byte   PortA;
        public Byte   PortB;
        public UInt16 ConfigCRC;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public Byte[] Reserved;
    }
}
