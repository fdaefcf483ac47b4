/*
 * Connector contract that describes a module's interface: its type, interface names, id, host path
 * and parent or child role. It also exposes the connector's adapters, host parameter set, custom
 * items and bus-cycle settings, and a way back to its device object.
 */
namespace Dalmemex.Configurator.DeviceObject
{
    using System;
    using Dalmemex.Configurator.Core.Components;

    [ReleasedInterface]
    public interface IConnector
    {
        int ModuleType { get;}

        string Interface { get;}

        string VisibleInterfaceName { get; }

        int ConnectorId { get; }

        int HostPath { get;}

        ConnectorRole ConnectorRole { get; }

        bool IsExplicit { get; }

        IAdapterList Adapters { get; }

        IParameterSet HostParameterSet { get; }

        ICustomItemList CustomItems { get; }

        bool NeedsBusCycle { get; set; }

        Guid BusCycleTaskGuid { get; set; }

        IDeviceObject GetDeviceObject();
    }
}
