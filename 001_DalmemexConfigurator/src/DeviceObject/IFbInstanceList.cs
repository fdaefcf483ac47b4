using System;
using System.Collections.Generic;

namespace Dalmemex.Configurator.DeviceObject
{
    /// <summary>
    /// A collection containing function block instances.
    /// </summary>
    [Dalmemex.Configurator.Core.Components.ReleasedInterface]
    public interface IFbInstanceList : System.Collections.ICollection
    {
        /// <summary>
        /// The indexer for IFbInstanceList.
        /// </summary>
        /// <param name="nIndex">The index.</param>
        /// <returns>The object at nIndex.</returns>
        /// <exception cref="ArgumentOutOfRangeException">nIndex is out of range.</exception>
        IFbInstance this[int nIndex] { get; }
    }
}
