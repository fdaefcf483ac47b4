using System.Collections.Generic;

namespace Dalmemex.Configurator.DeviceObject
{
    /// <summary>
    /// A collection of attributes.
    /// </summary>
    [Dalmemex.Configurator.Core.Components.ReleasedInterface]
    public interface IDeviceAttributesCollection : System.Collections.ICollection
    {
        /// <summary>
        /// The attribute index method retrieves the attribute for the given parameter name.
        /// </summary>
        /// <param name="stAttributeName">The name of the attribute.</param>
        /// <returns>The attribute as a string.</returns>
        /// <exception cref="DeviceObjectException">see table below, all exceptions see <see cref="DeviceObjectErrors"/>.<list type="bullet"><item><see cref="DeviceObjectErrors.NotFound"/> - if the attribute does not exist.</item></list></exception>
        string this[string stAttributeName] { get; set; }
    }
}
