using System;

namespace Dalmemex.Configurator.DeviceObject
{
    /// <summary>
    /// Collection of IRepositoryFileReference objects.
    /// </summary>
    [Dalmemex.Configurator.Core.Components.ReleasedInterface]
    public interface IRepositoryFileReferenceCollection
    {
        /// <summary>
        /// Index operator using resource key.
        /// </summary>
        /// <param name="stKey">Resource key.</param>
        /// <returns>The resource object.</returns>
        /// <exception cref="DeviceObjectException">see table below, all exceptions see <see cref="DeviceObjectErrors"/>.<list type="bullet"><item><see cref="DeviceObjectErrors.NotFound"/> - if a resource with the given key does not exist.</item></list></exception>
        IRepositoryFileReference this[string stKey] { get; }
        /// <summary>
        /// All keys within this collection.
        /// </summary>
        string[] FileRefKeys { get; }
    }
}
