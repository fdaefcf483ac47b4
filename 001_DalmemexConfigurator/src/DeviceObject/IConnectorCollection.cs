/*
 * Read-only collection of IConnector items, indexed by int position.
 */
namespace Dalmemex.Configurator.DeviceObject
{
    using System.Collections;
    using Dalmemex.Configurator.Core.Components;

    [ReleasedInterface]
    public interface IConnectorCollection : ICollection, IEnumerable
    {
        IConnector this[int nIndex] {get;}
    }
}
