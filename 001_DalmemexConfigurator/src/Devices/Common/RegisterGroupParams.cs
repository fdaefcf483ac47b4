/*
 * Register group codes, the register group contract and its packed 10-byte table entry.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Dalmemex.Configurator.Devices.Common
{
    /// <summary>
    /// The values are Modbus function codes: 1 to 4 read, 5 and 6 write one item, 15 and 16 write
    /// many; the Read* aliases share codes 1 to 4.
    /// </summary>
    public enum RegisterGroupType : byte
    {
        None                    =  0,
        ReadCoilStatus          =  1,
        ReadDiscreteInputs      =  2,
        ReadHoldingRegisters    =  3,
        ReadInputRegisters      =  4,
        ForceMultipleCoils      = 15,
        PresetMultipleRegisters = 16,
        ReadCoil                = ReadCoilStatus,
        ReadDescreet            = ReadDiscreteInputs,
        ReadHolding             = ReadHoldingRegisters,
        ReadInput               = ReadInputRegisters,
        WriteSingleCoil         =  5,
        WriteSingleRegister     =  6
    }

    public enum RegisterGroupMode : byte
    {
        Periodic = 0,
        Strobe   = 1,
        /// <summary>
        /// Pulse is an alias of Strobe, both 1.
        /// </summary>
        Pulse    = Strobe
    }

    public interface IRegisterGroup
    {
        RegisterGroupMode Mode               { get; set; }
        RegisterGroupType Type               { get; }
        ushort            StartAddress       { get; set; }
        ushort            NumberOfDataPoints { get; set; }
        uint              Period             { get; set; }
        List<uint>        DataPointId        { get; }
    }

    /// <summary>
    /// Internal; its fields match IRegisterGroup width for width (mode, type, start address, count,
    /// period), but it has no slot for the DataPointId list.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct RegisterGroupEntry
    {
        public byte      Mode;
        public byte      Type;
        public ushort    Address;
        public ushort    NumberOfChannels;
        public uint      Period;
    }
}
