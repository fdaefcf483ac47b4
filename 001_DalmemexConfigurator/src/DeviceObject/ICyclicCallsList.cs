using System;
using System.Collections.Generic;

namespace Dalmemex.Configurator.DeviceObject
{
    /// <summary>
    /// Read-only list of the cyclic method calls of a function block instance; the indexer throws
    /// ArgumentOutOfRangeException for an index outside 0..Count-1.
    /// </summary>
    [Dalmemex.Configurator.Core.Components.ReleasedInterface]
    public interface ICyclicCallsList : System.Collections.ICollection
    {
        /// <summary>
        /// The indexer for ICyclicCallsList.
        /// </summary>
        /// <param name="nIndex">The index.</param>
        /// <returns>The object at nIndex.</returns>
        /// <exception cref="ArgumentOutOfRangeException">nIndex is out of range.</exception>
        ICyclicCall this[int nIndex] { get; }
    }
}
