/*
 * Packed 36-byte task header: two bytes, a 16-bit port id field, three 32-bit offset and size
 * pairs, then eight reserved bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace Dalmemex.Configurator.Devices.Common.ComTask
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ComTaskCfgHeader
    {
        public byte Type;
        public byte Id;
        public ushort ComPortIds;
        public uint QOffset;
        public uint QDataSize;
        public uint IOffset;
        public uint IDataSize;
        public uint MOffset;
        public uint MDataSize;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] Reserved;
    }
}
