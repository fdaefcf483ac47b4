/*
 * Byte-sized codes for CP data types and I/O directions.
 */
namespace Dalmemex.Configurator.Devices.Common.CP
{
    public enum DataTypes : byte
    {
        kDataTypeNone   = 0,
        kDataTypeBool   = 1,
        kDataTypeInt8   = 2,
        kDataTypeInt16  = 3,
        kDataTypeInt32  = 4,
        kDataTypeUInt8  = 5,
        kDataTypeUInt16 = 6,
        kDataTypeUInt32 = 7,
        kDataTypeFloat  = 8
    }

    public enum IOModes : byte
    {
        kIOModeSpec  = 0,
        kIOModeIn    = 1,
        kIOModeOut   = 2,
        /// <summary>
        /// Equals kIOModeIn | kIOModeOut, since 1 | 2 = 3.
        /// </summary>
        kIOModeInOut = 3
    }
}
