using System;

namespace Dalmemex.ZBUS
{
    /// <summary>
    /// Frame kinds numbered 0-6 in declaration order. Token is 0, so a zeroed byte reads as Token.
    /// </summary>
    public enum ZBusFrameType : byte
    {
        /// <summary>
        /// Zero value, and therefore the default of an uninitialised field of this type.
        /// </summary>
        Token = 0,
        /// <summary>
        /// The request and reply kinds that follow take consecutive values: 1 for this one, 2 for
        /// Reply, and so on.
        /// </summary>
        RequestFDLStatusWithReply,
        Reply,
        /// <summary>
        /// Value 3. The next members continue as SDA 4, SDN 5 and SRD 6.
        /// </summary>
        ShortAcknowledge,
        SDA,
        SDN,
        SRD

    }

    /// <summary>
    /// Type tags numbered 0-9 in declaration order. kDataTypeNone is 0, so a zeroed tag means no
    /// type.
    /// </summary>
    public enum ZBusDataType : byte
    {
        /// <summary kZBData__Type_NONE="">
        /// data type for None
        /// </summary>
        kDataTypeNone = 0,
        /// <summary kZBData__Type_BOOL="">
        /// data type for Boolean
        /// </summary>
        kDataTypeBool,
        /// <summary kZBData__Type_INT8="">
        /// data type for Signed 8-bits
        /// </summary>
        kDataTypeInt8,
        /// <summary kZBData__Type_INT16="">
        /// data type for Singed 16-bits
        /// </summary>
        kDataTypeInt16,
        /// <summary kZBData__Type_INT32="">
        /// data type for Singed 32-bits
        /// </summary>
        kDataTypeInt32,
        /// <summary kZBData__Type_UINT8="">
        /// data type for Unsigned 8-bits
        /// </summary>
        kDataTypeUInt8,
        /// <summary kZBData__Type_UINT16="">
        /// data type for Unsingned 16-bits
        /// </summary>
        kDataTypeUInt16,
        /// <summary kZBData__Type_UINT32="">
        /// data type for Unsingned 32-bits
        /// </summary>
        kDataTypeUInt32,
        /// <summary kZBData__Type_FLOAT="">
        /// data type for Float
        /// </summary>
        kDataTypeFloat,
        /// <summary kZBData__Type_STRING="">
        /// data type for ASCII string
        /// </summary>
        kDataTypeString
    }

    /// <summary>
    /// Direction of an I/O item, numbered 0-3. kIOModeInOut (3) has both low bits set, one for In
    /// (1) and one for Out (2).
    /// </summary>
    public enum ZBusIOMode : byte
    {
        /// <summary>
        /// Zero value, so it is also the default.
        /// </summary>
        kIOModeSpec = 0,
        /// <summary>
        /// Value 1.
        /// </summary>
        kIOModeIn,
        /// <summary>
        /// Value 2.
        /// </summary>
        kIOModeOut,
        /// <summary>
        /// Value 3, the combination of In and Out.
        /// </summary>
        kIOModeInOut,
    }

}
