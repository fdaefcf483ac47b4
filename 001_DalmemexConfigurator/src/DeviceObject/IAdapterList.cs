/*
 * Read-only collection of IAdapter items, indexed by int position.
 */
namespace Dalmemex.Configurator.DeviceObject
{
    using System.Collections;
    using Dalmemex.Configurator.Core.Components;

    [ReleasedInterface]
    public interface IAdapterList : ICollection, IEnumerable
    {
        IAdapter this[int nIndex] {get;}
    }
}
