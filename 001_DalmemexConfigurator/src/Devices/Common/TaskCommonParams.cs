/*
 * Two task configuration headers with the same layout: the 64-byte ConfigFileHeader, a 16-bit
 * signal count and 16 reserved 16-bit words, 98 bytes in all.
 */
using System;
using System.Runtime.InteropServices;

namespace Dalmemex.Configurator.Devices.Common
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TaskIsagrafConfig
    {
        public ConfigFileHeader Header;
        public UInt16 NumberOfSignals;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public UInt16[] Reserved;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TaskModbusSlaveConfig
    {
        public ConfigFileHeader Header;
        public UInt16 NumberOfSignals;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public UInt16[] Reserved;
    }
}
