/*
 * An ISignal addressed by ASDU address and information object; InformationObject is 32 bits, wider
 * than the three-byte IOA in SignalEntry.
 */
using System;

using Dalmemex.Common.IEC60870;

namespace Dalmemex.Configurator.Devices.Common
{
    public interface IIEC60870Signal : ISignal, IDisposable
    {
        ushort ASDUAddress { get; set; }
        Int32 InformationObject { get; set; }
        IEC60870DataType DataType { get; }
    }
}
