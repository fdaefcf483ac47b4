using Dalmemex.Configurator.Core.Components;

namespace Dalmemex.Configurator.DeviceObject
{
    /// <summary>
    /// This interface holds general information about a device template.
    /// </summary>
    [Dalmemex.Configurator.Core.Components.ReleasedInterface]
    public interface IDeviceInfo
    {
        /// <summary>
        /// The name of the device. e.g. IO01, CP01, VMI, RIF etc.
        /// This values has to be unique for the parent.
        /// </summary>
        string Name { get; }
        /// <summary>
        /// A proper description of the device. e.g. 1G-DI16-24VDC or 5G-AIO32
        /// </summary>
        string Description { get; }
        /// <summary>
        /// Identifies the vendor of the device.
        /// </summary>
        string Vendor { get; }
        /// <summary>
        /// Identifies the order number of the device.
        /// </summary>
        string OrderNumber { get; }
        /// <summary>
        /// One or more categories which describe the type of this device. This is not a path and should not contain
        /// forward or backward slashes.
        /// </summary>
        int[] Categories { get; }
        /// <summary>
        /// Including other files into the StdDeviceObject would be not very flexible. Instead of this additional files
        /// can be added to the collection AdditionalFiles. The keys in this collection have no meaning in the
        /// configurator or the runtime system. It is only possible to write code that uses one or more attached files.
        /// Most danger of building device objects at wizard level in this way is, that it is not possible to move the
        /// device object to other fxt019 systems, that doesn't have the dependent fxt012 technology.
        /// </summary>
        IRepositoryFileReferenceCollection AdditionalFiles { get; }

        /// <summary>
        /// A device object may belongs to one or more specific families. For this reason there may exist wizards
        /// that can cope with one of those families. (Others not.). If a device does not specify this value, it
        /// belongs to all wizards that can cope with it.
        /// </summary>
        string[] Families { get; }
        /// <summary>
        /// Custom device specific information.
        /// </summary>
        string Custom { get; }
    }
}
