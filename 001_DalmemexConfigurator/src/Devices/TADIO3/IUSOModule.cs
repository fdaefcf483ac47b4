/*
 * Disposable device whose contents move as raw bytes through GetData and SetData, with read-only
 * 16-bit module values.
 */
using System;
using Dalmemex.Configurator.Devices.Common;
using System.Collections.ObjectModel;

namespace Dalmemex.Configurator.Devices.TADIO3
{
    public interface IUSOModule : IDevice, IDisposable
    {
        Byte[] GetData();
        void SetData(Byte[] data);

        ReadOnlyCollection<UInt16> Modules { get; }
    }
}
