using System;
using System.Collections.Generic;

namespace Dalmemex.Configurator.DeviceObject
{
    /// <summary>
    /// Represents a collection of data elements.
    /// </summary>
    [Dalmemex.Configurator.Core.Components.ReleasedInterface]
    public interface IDataElementCollection : System.Collections.ICollection
    {
        /// <summary>
        /// Index operator which accesses the element at the given index.
        /// </summary>
        /// <param name="nIndex">The index.</param>
        /// <returns>The element.</returns>
        IDataElement this[int nIndex] { get; }
        /// <summary>
        /// Index operator which accesses the element with the given identifier.
        /// </summary>
        /// <param name="stIdentifier">The identifier.</param>
        /// <returns>The element.</returns>
        /// <exception cref="DeviceObjectException"><item><see cref="DeviceObjectErrors.NotFound"/> - if the identifier does not exist.</item></exception>
        IDataElement this[string stIdentifier] { get; }
        /// <summary>
        /// Queries if a certain element exists.
        /// </summary>
        /// <param name="stIdentifier">The identifier.</param>
        /// <returns></returns>
        bool Contains(string stIdentifier);
    }
}
