using System.Linq;
using Dalmemex.Configurator.Core.LanguageModel;
using Dalmemex.Configurator.Core.Objects;

namespace Dalmemex.Configurator.DeviceObject
{
    /// <summary>
    /// This interface provides basic functionality for the IEC 60131-3 variable creation at the wizard level.
    /// Additional comments see IIoMapping.
    /// </summary>
    [Dalmemex.Configurator.Core.Components.ReleasedInterface]
    public interface IIoProvider
    {
        //User historically not used anymore (now depricated)
        //--------------------------------------------------------------------
        //user IEC 61131-3 management
        void SetUserBaseAddress(DirectVariableLocation location, string stBaseAddress);
        /// <summary>
        /// Returns the address string stored per location by SetUserBaseAddress; one base address
        /// is kept for each DirectVariableLocation.
        /// </summary>
        string GetUserBaseAddress(DirectVariableLocation location);

        //Intermediate address used for the generation of IEC 61131-3 addresses
        //--------------------------------------------------------------------
        IDirectVariable GetNextUnusedAddress(DirectVariableLocation location);
        /// <summary>
        /// Stores the next free address for the location carried by addr, so the following
        /// GetNextUnusedAddress for that location continues from it.
        /// </summary>
        void SetNextUnusedAddress(IDirectVariable addr);

        //set by Strategy
        ///<summary>
        /// Granularity for the location - may be 8, 16 or 32. If it is zero it should be disabled by setting
        /// the bit size to 0.
        ///</summary>
        int GetGranularity(DirectVariableLocation location);
        /// <summary>
        /// Granularity is kept per location; per the comment above, valid values are 8, 16 or 32,
        /// and zero means the location is disabled.
        /// </summary>
        void SetGranularity(DirectVariableLocation location, int nGranularity);
        /// <summary>
        /// The device  parameters stored in this device object. There is not one parameter per ioprovider. Instead
        /// there is a common parameter set for all strategies, that work in parallel.
        /// </summary>
        IParameterSet ParameterSet { get; }

        /// <summary>
        /// The wizard free type id of this ioprovider strategy.
        /// </summary>
        int TypeId { get; }
        /// <summary>
        /// Important method - determines which paramters of a wizard are read and written as long as a TAP monitoring
        /// is connected to the plc. This has to be changed by the strategy if the user clicks onto the
        /// "Online" or the "Offline" button.
        /// </summary>
        string GetParamsListName();

        /// <summary>
        /// Determines whether the current IIoProvider is equal to the specified IIoProvider.
        /// </summary>
        /// <param name="ioprovider">The IIoProvider object.</param>
        /// <returns></returns>
        bool IoProviderEquals(IIoProvider ioprovider);

        ///<summary>
        /// Returns the parent of the current IIoprovider. The parent contains the instance data from the configuration
        /// file. It may also be a readonly link to the software library (fxt036). In that case it is the second
        /// highest parent of the instance passed to the wizard module. As well it may be null in case of a wizard
        /// that has no ioprovider parent or does not support readonly linking (fxt036) from the plc logic.
        ///</summary>
        IIoProvider Parent { get; }
        /// <summary>
        /// Gets the children.
        /// </summary>
        IIoProvider[] Children { get; }
        /// <summary>
        /// The strategy for this IO provider.
        /// </summary>
        IAddressAssignmentStrategy Strategy { get; }
        /// <summary>
        /// Information to support the subsystem. Stores plc implementation related stuff.
        /// </summary>
        IDriverInfo DriverInfo { get; }
        /// <summary>
        /// Returns the device which contains the current ioprovider. If the ioprovider is hosted within a device
        /// this method throws an exception because the host must have been passed within the constructor.
        /// </summary>
        IDeviceObject GetHost();
        /// <summary>
        /// The application where this IOP is belonging to.
        /// </summary>
        IMetaObject GetApplication();
        /// <summary>
        /// The plc logic where this IOP is belonging to.
        /// </summary>
        IMetaObject GetPlcLogic();
        /// <summary>
        /// True if the device this IIoProvider/IOP-Strategy belongs to is disabled
        /// </summary>
        bool Disabled { get; }
        /// <summary>
        /// True if the device this IIoProvider/IOP-Strategy belongs to is excluded
        /// </summary>
        bool Excluded { get; }
        /// <summary>
        /// Used to set and retrieve the module id.
        /// </summary>
        int ModuleId { get; set; }
        /// <summary>
        /// Used to set and retrieve the TaskName
        /// </summary>
        string IoUpdateTask { get; set; }

        /// <summary>
        /// Both values are returned through out parameters, so callers must supply two uint
        /// variables; together they identify the module type and its instance.
        /// </summary>
        void GetModuleAddress(out uint uiModuleType, out uint uiInstance);       // e.g. 1g-rack2-module1
        /// <summary>
        /// Retrieves the MetaObject from this IOP.
        /// </summary>
        IMetaObject GetMetaObject();

    }
}
