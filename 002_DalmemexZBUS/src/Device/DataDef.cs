using System;
using Dalmemex.ZBUS;
using System.Runtime.InteropServices;

namespace Dalmemex.ZBUS.Device
{
    /// <summary>
    /// Z-BUS Master Status.
    /// </summary>
    public enum ZBusMasterStatus : Int32
    {
        ///<The Master Status is OK.
        OK = 0,
        ///< The Master Status is unknown error.
        ErrorUnknown = -1,
        ///< Timeout.
        ErrorTimeout = -2,
        ///< The operation is aborted.
        ErrorAborted = -3,
        ///< The operation fails.
        ErrorOperation = -4,
        /// <summary>
        /// Pins the underlying Int32 range to its top. Error codes are negative and OK is 0.
        /// </summary>
        ErrorReserved = Int32.MaxValue
    }

    /// <summary>
    /// Slave Paramter Block Type
    /// ZBUS 7.4.5.2
    /// </summary>
    public enum ZBusSlavePrmBlockType : byte
    {
        //< Redundancy parameter block
        Redund                    = 2,

        //< Special parameter block.
        SpecPrm                   = 0x81
    }


    /// <summary>
    /// Slave lifecycle states numbered 0-5 in declaration order. None is 0, before PowerOn.
    /// </summary>
    public enum ZBusSlaveState : byte
    {
        /// <summary>
        /// Zero value, so a zeroed state byte reads as None.
        /// </summary>
        None = 0,
        ///< The state : Power ON
        PowerOn,
        ///< The state : Wait parameterization.
        WaitParameterization,
        ///< The state : Wait I/O configuration.
        WaitIOConfiguration,
        ///< The state : Pre data exchange.
        PreDataExchange,
        ///< Data exchange.
        DataExchange
    }

    /// <summary>
    /// Slave Paramter Bytes: Status.
    /// ZBUS 7.4.6.4.
    /// </summary>
    public enum ZBusSlaveStandartParamStatusBits : byte
    {
        ///< Word 0 Bit 1--Watchdog base 1 ms(set),base 10 ms (reset)
        WdBase = 0x02,
        ///< Word 0 Bit 2--Parameter block Prm_Structure following (set)
        PrmStructure = 0x04,
        ///< Word 0 Bit 3--Watchdog monitoring(set)
        WdOn = 0x08,
        ///< Word 0 Bit 4--Freeze request(set)
        FreezeReq = 0x10,
        ///< Word 0 Bit 5--Sync request(set)
        SyncReq = 0x20
    }

    /// <summary>
    /// Slave Diagnostic Byte 1.
    /// ZBUS 7.5.3.3.
    /// </summary>
    [Flags]
    public enum DiagByte1Bits : byte
    {
        ///< Byte 1 Bit 0--StationNonExistent.
        StationNonExistent = 0x01,
        ///< Byte 1 Bit 1--Station not ready.
        StationNotReady = 0x02,
        ///< Byte 1 Bit 2--Cfg_Fault.
        CfgFault = 0x04,
        ///< Byte 1 Bit 3--Ext_Diag(set).
        ExtDiag = 0x08,
        ///< Byte 1 Bit 4--Not supported..
        NotSupported = 0x10,
        ///< Byte 1 Bit 5--Invalid_Slave_Response..
        InvalidSlaveResponse = 0x20,
        ///< Byte 1 Bit 6- Prm_Fault.
        PrmFault = 0x40
    }

    /// Slave Diagnostic Byte 2.
    /// ZBUS 7.5.3.4.
    [Flags]
    public enum DiagByte2Bits : byte
    {
        ///< Byte 2 Bit 0--Prm_Req.
        PrmReq = 0x01,
        ///< Byte 2 Bit 1--Stat_Diag..
        StatDiag = 0x02,
        ///< Byte 2 Bit 2--always set..
        AlwaysSet = 0x04,
        ///< Byte 2 Bit 3--Wd_On.
        WdOn = 0x08,
        ///< Byte 2 Bit 4--Freeze mode.
        FreezeMode = 0x10,
        ///< Byte 2 Bit 5--Sync mode..
        SyncMode = 0x20,
        ///< Byte 2 Bit 6--Reseved.
        Reserve = 0x40,
        ///< Byte 2 Bit 7--Deactivated.
        Deactivated = 0x80
    }

    /// Slave Diagnostic Byte 3.
    /// ZBUS 7.5.3.5.
    [Flags]
    public enum DiagByte3Bits : byte
    {
        ///< Byte 3 Bit 0--Ext_Diag_Overflow.
        ExtDiagOverflow = 0x01,
    }



    /// <summary>
    /// Packed layout: 1-byte Address + 28-byte ZBusBusCfg + 8 reserved = 37 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ZBusMasterCfg
    {
        /// <summary>
        /// Station address byte.
        /// </summary>
        public Byte Address;
        /// <summary>
        /// Embedded inline, so its 28 bytes follow Address directly at offset 1.
        /// </summary>
        public ZBusBusCfg BusCfg;
        /// <summary>
        /// Marshalled as exactly 8 inline bytes. The array must hold at least 8 elements when the
        /// struct is marshalled to native code.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public Byte[] Reserved;
    }

    /// <summary>
    /// Fourteen single-byte fields followed by 8 reserved bytes give the 22 bytes noted at the
    /// closing brace.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ZBusSlaveCfg
    {
        /// <summary>
        /// Byte at offset 0.
        /// </summary>
        public Byte Address;            /* Station Number (144-253) */
        /// <summary>
        /// The size fields through DiagDataSize each occupy one byte, so each can express at most
        /// 255.
        /// </summary>
        public Byte PrmSize;            /* User prm data max 244 bytes */
        public Byte IOCfgSize;          /* Config data max 244 bytes */
        public Byte QDataSize;          /* Out data max 244 bytes */
        public Byte IDataSize;          /* Input data max 244 bytes */
        public Byte DiagDataSize;       /* Diagnostic data max 244 bytes */
        /// <summary>
        /// Fields marked bool are carried as a byte, 0 or non-zero, so the layout stays one byte
        /// per field.
        /// </summary>
        public Byte FreezeSupp;         /* bool freeze supported */
        public Byte SyncSupp;           /* bool synch supported */
        public Byte ModularStation;     /* bool modular station */
        /// <summary>
        /// Byte at offset 9.
        /// </summary>
        public Byte MaxModule;          /* max count of plug-in modules*/
        public Byte FailSafe;           /* bool fail safe mode in device */
        public Byte FailSafeReq;        /* bool fail safe mode req master */
        public Byte RedundancySupp;     /* bool search for redundant signal source */
        /// <summary>
        /// Byte at offset 13. It is the last field before Reserved.
        /// </summary>
        public Byte RedundancyReq;      /* bool enable redundance. (always false ) */
        /// <summary>
        /// Inline 8 bytes at offset 14. The array must hold at least 8 elements when marshalled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public Byte[] Reserved;
    };    /* 22 bytes */

    /// <summary>
    /// Two-byte header, Length then Type, that begins a slave parameter block.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ZBusSlavePrmBlockHeader
    {
        /// <summary kZBPrmBlock__Length="">
        /// Length
        /// </summary>
        public byte Length;

        /// <summary kZBPrmBlock__Type="">
        /// Type
        /// </summary>
        public byte Type;
    }

    /// <summary>
    /// Parameter block made of a 2-byte header, a 2-byte hold time and 4 reserved bytes, giving 8
    /// bytes packed.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ZBusSlavePrmBlockRedundancy
    {
        /// <summary kZBPrmBlock_Redund__Header="">
        /// Header
        /// </summary>
        public ZBusSlavePrmBlockHeader Header;

        /// <summary kZBPrmBlock_Redund__OutputHoldTime="">
        /// output hold time
        /// </summary>
        public ushort OutputHoldTime;

        /// <summary>
        /// Inline 4 bytes at offset 4. The array must hold at least 4 elements when marshalled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] Reserved;
    }

    /// <summary>
    /// Packed 12-byte standard parameter layout: Type 2, Status 1, WatchdogFact 2, TSDRmin 2, Group
    /// 1, Reserved 4.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ZBusSlaveStandartParam
    {
        /// <summary kZBStandParam__Type="">
        /// type description
        /// </summary>
        public ushort Type;

        /// <summary kZBStandParam__Status="">
        /// status
        /// </summary>
        public byte Status;

        /// <summary kZBStandParam__WD_Fact="">
        /// Watchdog time base
        /// </summary>
        public ushort WatchdogFact;

        /// <summary kZBStandParam__TSDRMin="">
        /// station delay responder
        /// </summary>
        public ushort TSDRmin;

        /// <summary kZBStandParam__Group="">
        /// assigned group (8)
        /// </summary>
        public byte Group;

        /// <summary kZBStandParam__Reserved="">
        /// reserved (DummyPrm_2_Unused, DummyPrm_3_Unused DummyPrm_4_Unused, DummyPrm_5_Unused)
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] Reserved;
    }

}
