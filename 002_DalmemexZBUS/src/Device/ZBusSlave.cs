/*
 * Holds one bus slave's state, which the master mutates: address, protocol state, timeout count,
 * parameter and configuration blocks, output and input images, and the last diagnostic bytes.
 * Static helpers decode a 16-bit configuration module word into direction, item count and data
 * type, and compute its byte size from a type-size table.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
namespace Dalmemex.ZBUS.Device
{
    public sealed class ZBusSlave
    {
        public ZBusSlave(byte address)
        {
            this.Address = address;
        }

        public byte Address { get; private set; } = 0;

        private ZBusSlaveState state = ZBusSlaveState.PowerOn;
        public ZBusSlaveState State { get { return this.state; } set { this.state = value; } }
        public byte TimeoutCnt { get; set; } = 0;
        /// <summary>
        /// The arrays start empty, not null, so the master's Length checks work before any
        /// configuration.
        /// </summary>
        public byte[] Prm { get; set; } = new byte[0];
        public byte[] IOCfg { get; set; } = new byte[0];
        public byte[] QData { get; set; } = new byte[0];
        public byte[] IData { get; set; } = new byte[0];
        //- информация диагностики Start
        public DiagByte1Bits DiagByte1 { get; set; } = 0;
        public DiagByte2Bits DiagByte2 { get; set; } = 0;
        public DiagByte3Bits DiagByte3 { get; set; } = 0;
        public byte DiagByte4 { get; set; } = 0;
        public byte DiagByte5 { get; set; } = 0;
        public byte DiagByte6 { get; set; } = 0;
        public byte[] ExtDiagData { get; set; } = new byte[0];
        public byte ExtDiagDataLen { get; set; } = 0;
        /// <summary>
        /// Set when the slave reports waiting diagnostics, and cleared once a diagnostic read
        /// succeeds.
        /// </summary>
        public bool DiagPending { get; set; } = false;
        #region IOCfg Description

        /// <summary>
        /// The top two bits select the direction, so 0xC000 gives 3.
        /// </summary>
        public static ZBusIOMode GetIOMode(ushort module)
        {
            return (ZBusIOMode)((module & 0xC000) >> 14);
        }

        /// <summary>
        /// Bits 8 to 13 plus one, which gives 1 to 64 items. For example, 0x0500 gives 6.
        /// </summary>
        public static byte GetNumberOfData(ushort module)
        {
            return ((byte)(((module & 0x3F00) >> 8) + 1));
        }

        public static ZBusDataType GetDataType(ushort module)
        {
            return ((ZBusDataType)(module & 0xFF));
        }

        /// <summary>
        /// Booleans pack eight to a byte, so 10 bools take (10+7)/8 = 2 bytes. Other types take the
        /// item count times the type size.
        /// </summary>
        public static int GetDataSize(ushort module)
        {
            byte numberOfData = GetNumberOfData(module);
            ZBusDataType dataType = GetDataType(module);
            if (dataType == ZBusDataType.kDataTypeBool)
            {
                return (numberOfData + 7) / 8;
            }
            else
                return numberOfData * GetDataTypeSize(dataType);
        }

        /// <summary>
        /// A type code beyond the table makes the index throw. The exception is caught, and the
        /// type counts as 0 bytes.
        /// </summary>
        public static byte GetDataTypeSize(ZBusDataType dataType)
        {
            byte dataSize = 0;
            try
            {
                dataSize = DataTypesDescription[(byte)dataType].SizeInBytes;
            }
            catch (Exception) { }
            return dataSize;
        }

        #endregion

        #region Predefined

        #region data types
        /// <summary>
        /// Lookups index this list by the type's numeric value, so each entry's position must equal
        /// its ZBusDataType value.
        /// </summary>
        private static readonly IList<ZBusDataTypeDesc> DataTypesDescription = new List<ZBusDataTypeDesc>(new []
        {
            new ZBusDataTypeDesc(ZBusDataType.kDataTypeNone, 0),
            new ZBusDataTypeDesc(ZBusDataType.kDataTypeBool, 1),
            new ZBusDataTypeDesc(ZBusDataType.kDataTypeInt8, 1),
            new ZBusDataTypeDesc(ZBusDataType.kDataTypeInt16, 2),
            new ZBusDataTypeDesc(ZBusDataType.kDataTypeInt32, 4),
            new ZBusDataTypeDesc(ZBusDataType.kDataTypeUInt8, 1),
            new ZBusDataTypeDesc(ZBusDataType.kDataTypeUInt16, 2),
            new ZBusDataTypeDesc(ZBusDataType.kDataTypeUInt32, 4),
            new ZBusDataTypeDesc(ZBusDataType.kDataTypeFloat, 4)
        });
        #endregion
        #endregion

    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ZBusDataTypeDesc
    {
        public ZBusDataType Type;
        public byte SizeInBytes;
        public ZBusDataTypeDesc(ZBusDataType type, byte sizeInBytes)
        {
            this.Type = type;
            this.SizeInBytes = sizeInBytes;
        }
    }
}
