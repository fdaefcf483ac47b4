/*
 * Packed 36-byte file record: the 32-byte Cross500FileHeader, then two 16-bit fields.
 */
using System;
using System.Runtime.InteropServices;

namespace Dalmemex.Configurator.Devices.Common.CP
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CPDeviceConfigFile
    {
        public Cross500FileHeader FileHeader;
        public UInt16             Version;
        public UInt16             ConfigId;
    }
}
