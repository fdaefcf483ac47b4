using System;

namespace Dalmemex.Configurator.DeviceObject
{
    /// <summary>
    /// This interface describes an required libary for a plc driver.
    /// </summary>
    [Dalmemex.Configurator.Core.Components.ReleasedInterface]
    public interface IRequiredLib
    {
        /// <summary>
        /// The name of the library.
        /// </summary>
        string LibName { get; }
        /// <summary>
        /// The name of the vendor of this library.
        /// </summary>
        string Vendor { get; }
        /// <summary>
        /// The version of the library.
        /// </summary>
        string Version { get; }
        /// <summary>
        /// Gets the FB instances.
        /// </summary>
        /// <value>The FB instances.</value>
        IFbInstanceList FbInstances { get; }
    }
}
