/*
 * Read-only custom item made up of a name and a data string.
 */
namespace Dalmemex.Configurator.DeviceObject
{
    using Dalmemex.Configurator.Core.Components;

    [ReleasedInterface]
    public interface ICustomItem
    {
        string Name { get;}

        string Data { get;}
    }
}
