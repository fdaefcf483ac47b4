using System;

namespace Dalmemex.Configurator.Devices.Common
{
    /// <summary>
    /// A signal binds a data point to a link and serializes the pair.
    /// </summary>
    public interface ISignal : IDisposable
    {
        string Name { get; set; }
        bool InUse { get; set; }
        ILink Link { get; }

        byte[] GetBytesFromConfig(IDataPoint dataPoint);
    }

    public interface IModbusSignal : ISignal, IDisposable
    {
        /// <summary>
        /// Register address
        /// </summary>
        ushort RegisterAddress { get; set; }
    }

    public interface IIsagrafSignal : ISignal, IDisposable
    {
        /// <summary>
        /// ISaGRAF register address
        /// </summary>
        ushort RegisterAddress { get; set; }

        /// <summary>
        /// ISaGRAF data type. Values are defined in enum IsagrafDataType
        /// </summary>
        IsagrafDataType IsaDataType { get; set; }
    }
}
