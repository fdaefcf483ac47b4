/*
 * Area type codes and the packed 30-byte data point record.
 */
using System;
using System.Runtime.InteropServices;

namespace Dalmemex.Configurator.Devices.Common
{
    public enum DataAreaType : byte
    {
        Undef  = 0,
        Input  = 1,
        Output = 2,
        Memory = 3,
        /// <summary>
        /// These four aliases all equal Input (1), so an AreaType byte of 1 reads back the same
        /// whichever name wrote it.
        /// </summary>
        InputRead   = Input,
        InputReg    = Input,
        Input_Write = Input,
        RD          = Input
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DataPointEntry
    {
        public UInt32 Id;
        public Byte   AreaType;
        public Byte   DataType;
        public UInt32 Offset;
        public UInt32 AdditionalProperties;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public Byte[] Reserved;
    }
}
