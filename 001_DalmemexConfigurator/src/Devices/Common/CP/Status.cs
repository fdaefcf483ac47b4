using System;

namespace Dalmemex.Configurator.Devices.Common.CP
{
    /// <summary>
    /// Status byte that opens a module's data exchange reply.
    /// </summary>
    [Flags]
    public enum Status : byte
    {
        Error = 0x01
    }
}
