/*
 * File and configuration type codes and the two packed headers that carry them; Cross500FileHeader
 * takes 32 bytes and ConfigFileHeader 64 bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace Dalmemex.Configurator.Devices.Common
{
    public enum Cross500FileTypes : ushort
    {
        Index          = 0,
        HWConfig       = 1,
        CPDeviceConfig = 2
    }

    /// <summary>
    /// Numbering starts at 1, so a CfgType of 0 matches no member; Index is 1 here but 0 in
    /// Cross500FileTypes.
    /// </summary>
    public enum Cross500ConfigType : ushort
    {
        Index               = 1,
        IEC60870_101_Slave  = 2,
        IEC60870_101_Master = 3,
        IEC60870_104_Slave  = 4,
        IEC60870_104_Master = 5,
        ModbusTCPMaster     = 6,
        ModbusSerialMaster  = 7,
        ModbusSlave         = 8,
        DataPoints          = 9,
        Isagraf             = 10,
        IsagrafMaster       = 11,
        ComTasks            = 12,
        IsaTagDPMap         = 13
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Cross500FileHeader
    {
        public UInt32 Signature;
        public UInt32 Size;
        public UInt32 CRC32;
        /// <summary>
        /// 16 bits wide, the same as the ushort base of Cross500FileTypes.
        /// </summary>
        public UInt16 Type;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 18)]
        public Byte[] Reserved;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ConfigFileHeader
    {
        public UInt32 ConfigID;
        public UInt16 CRC16;
        public UInt16 CfgType;
        /// <summary>
        /// 28 16-bit words, 56 bytes; the array must have 28 elements when marshalled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 28)]
        public UInt16[] Reserved;
    }
}
