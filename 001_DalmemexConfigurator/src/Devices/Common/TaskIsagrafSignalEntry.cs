/*
 * ISaGRAF value type codes and the packed 5-byte signal record, whose IsaDataType byte fits an
 * IsagrafDataType cast to byte.
 */
using System;
using System.Runtime.InteropServices;

namespace Dalmemex.Configurator.Devices.Common
{
    public enum IsagrafDataType : byte
    {
        None         = 0,
        Boolean      = 1,
        Integer      = 2,
        Real         = 3
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TaskIsagrafSignalEntry
    {
        public ushort Address;
        public byte   IsaDataType; // ISaGRAF data type
        public ushort DataPointId;
    }
}
