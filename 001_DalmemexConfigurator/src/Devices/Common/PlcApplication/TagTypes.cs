/*
 * Tag type codes; TagIsaType leaves 9 to 14 unnamed and puts SystemInfo at 15.
 */
using System;

namespace Dalmemex.Configurator.Devices.Common.PlcApplication
{
    public enum TagIsaType : byte
    {
        Unknown       = 0,
        Boolean       = 1,
        Analog        = 2,
        Timer         = 3,
        Message       = 4,
        Program       = 5,
        Real          = 6,
        SFCStep       = 7,
        SFCTransitipn = 8,
        SystemInfo    = 15
    }

    /// <summary>
    /// The @ prefix lets C# keywords serve as member names; bool is 1 through string at 4.
    /// </summary>
    public enum TagOPCType : byte
    {
        Unknown = 0,
        @bool   = 1,
        @float  = 2,
        @int    = 3,
        @string = 4
    }
}
