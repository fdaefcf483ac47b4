/*
 * Adapter contract that exposes a module count, the module Guids and a device Guid lookup by
 * index.
 */
namespace Dalmemex.Configurator.DeviceObject
{
    using System;
    using Dalmemex.Configurator.Core.Components;

    [ReleasedInterface]
    public interface IAdapter
    {
        int ModulesCount { get; }

        Guid[] Modules { get; }

        Guid GetDeviceGuid(int nIndex);
    }
}
