/*
 * Read-only device identity, made up of an integer type, a string id and a version string.
 */
namespace Dalmemex.Configurator.Core.Device
{
    using Dalmemex.Configurator.Core.Components;

    [ReleasedInterface]
    public interface IDeviceIdentification
    {
        int Type { get; }

        string Id { get; }

        string Version { get; }
    }
}
