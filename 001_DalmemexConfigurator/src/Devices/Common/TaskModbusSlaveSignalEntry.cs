/*
 * Packed 4-byte record pairing a register address with a 16-bit data point id.
 */
using System.Runtime.InteropServices;

namespace Dalmemex.Configurator.Devices.Common
{
    [StructLayout(LayoutKind.Sequential, Pack=1)]
    public struct TaskModbusSlaveSignalEntry
    {
        public ushort Address;
        public ushort DataPointId;
    }
}
