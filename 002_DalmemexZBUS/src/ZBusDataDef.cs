using System;
using System.Runtime.InteropServices;
/// <summary>
/// all of the structure are packed by 1 byte
/// </summary>
namespace Dalmemex.ZBUS
{
    /// <summary>
    /// Baud-rate index, not the rate itself: k9_6 is 0 through m2 at 7. It is stored in
    /// ZBusBusCfg.BaudrateCode as a byte.
    /// </summary>
    public enum ZBusBaudrateCode : byte
    {
        k9_6 = 0,
        k19_2,
        k57_6,
        k115_2,
        k230_4,
        k500,
        m1,
        m2
    }

    /// <summary>
    /// Packed with no padding, so the marshalled size is 1+4+2+2+2+2+1+4+2+2+2+4 = 28 bytes.
    /// Changing the order or the width of any field changes the layout the native side reads.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ZBusBusCfg
    {
        /// <summary>
        /// Holds a ZBusBaudrateCode value as a plain byte.
        /// </summary>
        public Byte BaudrateCode;   // baud rate
        /// <summary>
        /// 4-byte field at offset 1. It stays unaligned because Pack = 1.
        /// </summary>
        public UInt32 TslotInit;    // initial target time of slot interval
        public ushort MaxTsdr;      // maximum station delay responder
        public ushort MinTsdr;      // minimum station delay responder
        public ushort Tset;         // setup time
        public ushort Tqui;         // quiet time
        /// <summary>
        /// Single byte, so the retry limit ranges from 0 to 255.
        /// </summary>
        public byte RetryLimit;     // maximum retry limit
        /// <summary>
        /// uint and UInt32 are the same 4-byte type. The offset of this field is 14.
        /// </summary>
        public uint Tslot;          // slot interval
        public ushort Tid2;         // idle time 2
        public ushort Trdy;         // ready time for answer
        public ushort Tid1;         // idle time 1
        /// <summary>
        /// Last field, at offset 24. It ends the struct at 28 bytes.
        /// </summary>
        public UInt32 Watchdog;    // watch dog
    }

}
