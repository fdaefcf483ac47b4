/*
 * Status bits and the packed 12-byte standard configuration of a CP device.
 */
using System;
using System.Runtime.InteropServices;
using Dalmemex.Configurator.Devices.Common;

namespace Dalmemex.Configurator.Devices.Common.CP
{
    /// <summary>
    /// Each member is one bit (bits 2 to 7), so several can be OR-ed into the Status byte, e.g.
    /// WdOn | SyncReq = 8 + 32 = 40; bits 0 and 1 have no name here.
    /// </summary>
    public enum CPDevCfgStdStatusBits : byte
    {
        Spec       = 4,
        WdOn       = 8,
        FreezeReq  = 16,
        SyncReq    = 32,
        UnlockReq  = 64,
        BitLockReq = 128
    }

    // Must be same structure is as in Cross500CPDevice for CPU2
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CPDeviceConfigStandart
    {
        public UInt16  Type;
        public Byte    Status;
        public UInt16   WatchdogFact;
        public UInt16  T_SDR_min;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public Byte[]  Reserved;
    }
}
