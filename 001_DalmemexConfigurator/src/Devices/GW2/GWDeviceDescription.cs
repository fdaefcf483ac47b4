/*
 * Describes a device as a 16-byte record; Pack = 1 removes padding, so field order and sizes fix
 * the byte layout.
 */
using System;
using System.Runtime.InteropServices;

namespace Dalmemex.Configurator.Devices.GW2
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct GWDeviceDescription
    {
        public UInt16 Size;
        public UInt16 CRC;
        public Byte Address;
        public UInt16 Type;
        public Byte PortA;
        public Byte PortB;
        public UInt16 ConfigCRC;
        /// <summary>
        /// Marshalled inline as exactly five bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public Byte[] Reserved;
    }
}
