using System;
using System.Collections.Generic;

namespace Dalmemex.Configurator.DeviceObject
{
    /// <summary>
    /// A collection containing required libraries.
    /// </summary>
    [Dalmemex.Configurator.Core.Components.ReleasedInterface]
    public interface IRequiredLibsList : System.Collections.ICollection
    {
        /// <summary>
        /// The indexer for IRequiredLibsList.
        /// </summary>
        /// <param name="nIndex">The index.</param>
        /// <returns>The object at nIndex.</returns>
        /// <exception cref="ArgumentOutOfRangeException">nIndex is out of range.</exception>
        IRequiredLib this[int nIndex] { get; }
    }
}
