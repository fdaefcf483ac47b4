/*
 * Link type codes, the packed 14-byte signal record and its option bits.
 */
using System.Runtime.InteropServices;
using Dalmemex.Common.IEC60870;

namespace Dalmemex.Configurator.Devices.Common
{
    public enum LinkType
    {
        None = 0,
        T101,
        T104,
        ModbusSlave,
        Isagraf
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SignalEntry
    {
        public ushort ASDU;
        /// <summary>
        /// IOA takes exactly three bytes in the record.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] IOA;

        public byte DataType;

        public ushort Period;
        public uint Options;

        public ushort DataPointId;
    }

    /// <summary>
    /// Single bits combined into SignalEntry.Options, e.g. InUse | BackgroundCycle = 1 | 4 = 5.
    /// </summary>
    public enum SignalOptionFlag : byte
    { 
        InUse                   = 1,
        SpontaneousTransmission = 2,
        BackgroundCycle         = 4,
        TransmitWithTimestamp   = 8
    }

}
