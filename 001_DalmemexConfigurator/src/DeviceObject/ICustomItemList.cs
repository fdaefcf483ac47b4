/*
 * List of ICustomItem entries with a typed, get-only indexer by position.
 */
namespace Dalmemex.Configurator.DeviceObject
{
    using System.Collections;
    using Dalmemex.Configurator.Core.Components;

    [ReleasedInterface]
    public interface ICustomItemList : IList, ICollection, IEnumerable
    {
        ICustomItem this[int nIndex] { get; }
    }
}
