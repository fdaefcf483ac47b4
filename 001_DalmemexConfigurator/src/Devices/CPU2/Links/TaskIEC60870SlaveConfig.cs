/*
 * Binary layout of an IEC 60870 slave task configuration. Pack = 1 adds no padding, so the struct
 * takes 136 bytes: the 64-byte ConfigFileHeader, then the slave settings.
 */
using System.Runtime.InteropServices;
using Dalmemex.Configurator.Devices.Common;

namespace Dalmemex.Configurator.Devices.CPU2.Links
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TaskIEC60870SlaveConfig
    {
        public ConfigFileHeader Header;

        public byte Id;

        /// <summary>
        /// Marshalling needs 8 entries here and 16 in LineOptions; an array shorter than SizeConst
        /// makes Marshal.StructureToPtr throw.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public uint[] MasterIPList;

        public byte UartNum;
        public byte Type;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public ushort[] LineOptions;

        public byte IOASize;
        public byte ReasonSize;
        public byte AddressCommonSize;

        public ushort NumberOfSignals;
    }
}
