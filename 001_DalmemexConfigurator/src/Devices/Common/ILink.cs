/*
 * A link converts its configuration to and from bytes, and both directions receive the same data
 * point list.
 */
using System;
using System.Collections.Generic;

namespace Dalmemex.Configurator.Devices.Common
{
    public interface ILink : IDisposable
    {
        event EventHandler NameChangedEvent;
        string Name { get; set; }
        LinkType Type { get; }

        byte[] GetBytesFromConfig(List<IDataPoint> dataPointList);
        bool SetConfigFromBytes(byte[] cfg, List<IDataPoint> dataPointList);
    }
}
