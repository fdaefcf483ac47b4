using System;
using Dalmemex.Configurator.Core.Device;
using Dalmemex.Configurator.Core.LanguageModel;
using Dalmemex.Configurator.Core.Objects;
using Dalmemex.Configurator.Core.Components.DataAccess;
using Dalmemex.Configurator.Core.Components;

namespace Dalmemex.Configurator.DeviceObject
{
    /// <summary>
    /// The interface of a device object.
    /// </summary>
    /// <remarks>
    /// A device object is part of a wizard template. It is responsible for creating
    /// everything which is device specific. A device object may have instance data (parameters)
    /// which is stored in a template file. As well there may be device object parameters which are general
    /// for all instances of this device object.
    /// </remarks>
    [Dalmemex.Configurator.Core.Components.ReleasedInterface]
    public interface IDeviceObject : IObject, ICloneable, IComparable, IGenericObject, IArchivable
    {
        /// <summary>
        /// The device identification of this device object.
        /// Note: This property is not present in the IInstanceObject interface, but is strongly needed here. Perhaps
        /// there is a need to reorganize the interface hierarchy in the future.
        /// </summary>
        IDeviceIdentification DeviceIdentification { get; set; }
        /// <summary>
        /// Gets general information about this device wizard.
        /// Note: This property is not present in the IInstanceObject interface, but is strongly needed here. Perhaps
        /// there is a need to reorganize the interface hierarchy in the future.
        /// </summary>
        /// <value>The device info.</value>
        IDeviceInfo DeviceInfo { get; }
        /// <summary>
        /// Gets the device parameters set. This set defines all device parameters and stores their values in a file. There is only one set per device.
        /// The data in this set is importable for configurator packages and automatically available in the device parameter set.
        /// Note: This property is not present in the IInstanceObject interface, but is strongly needed here. Perhaps
        /// there is a need to reorganize the interface hierarchy in the future.
        /// </summary>
        /// <value>The device parameter set.</value>
        IParameterSet DeviceParameterSet { get; }
        /// <summary>
        /// Gets all connectors of this device.
        /// Note: This property is not present in the IInstanceObject interface, but is strongly needed here. Perhaps
        /// there is a need to reorganize the interface hierarchy in the future.
        /// </summary>
        /// <value>The connectors.</value>
        IConnectorCollection Connectors { get; }
        /// <summary>
        /// The custom items for this device (for lAddDevices()). This should be preferably done at DeviceInfo level - in this
        /// way all instances share the same custom items. Having them here means, that for each instance the custom
        /// items must be calculated and stored separately.
        /// Note: This property is not present in the IInstanceObject interface, but is strongly needed here. Perhaps
        /// there is a need to reorganize the interface hierarchy in the future.
        /// </summary>
        ICustomItemList CustomItems { get; }

        /// <summary>
        /// Gets an array of valid interfaces for this device object for the given insert position.
        /// </summary>
        /// <param name="nInsertPosition">The position of insertion - for lAddDevices() method.</param>
        string[] GetPossibleInterfacesForInsert(int nInsertPosition);
        /// <summary>
        /// Inserts a instance object into <b>this</b> instance.
        /// </summary>
        /// <param name="nInsertPosition">The position of insertion - for lAddDevices() method.</param>
        /// <param name="device">The device.</param>
        [Obsolete("Do not use this method anymore. Use the index parameter in IObjectManager.AddObject() instead")]
        void InsertDevice(int nInsertPosition, IDeviceObject device);

        /// <summary>
        /// Gets the attributes of this device.
        /// </summary>
        IDeviceAttributesCollection Attributes { get; }

        /// <summary>
        /// Returns true if direct communication with this device is allowed.
        /// </summary>
        bool AllowsDirectCommunication { get; }

        /// <summary>
        /// Gets the communication settings - only valid if <see cref="Dalmemex.Configurator.DeviceObject.IDeviceObject.AllowsDirectCommunication"/> is true.
        /// </summary>
        ICommunicationSettings CommunicationSettings { get; }

        /// <summary>
        /// If true this device is not downloaded to the device. The parent object will not be affected by this.
        /// </summary>
        bool Disable { get; set; }
        /// <summary>
        /// If true this device is not downloaded to the device. The parent object will be affected by this.
        /// </summary>
        bool Exclude { get; set; }
    }
}
