namespace Dalmemex.Configurator.DeviceObject
{
    /// <summary>
    /// This interface holds detailed information about the software which runs within a driver module.
    /// This information is set at the wizard level.
    /// </summary>
    [Dalmemex.Configurator.Core.Components.ReleasedInterface]
    public interface IDriverInfo
    {
        /// <summary>
        /// Flag to indicate, if the driver needs cyclic IO updates performed by the plc runtime system.
        /// </summary>
        bool NeedsBusCycle { get; set; }
        /// <summary>
        /// The Task in which the method of the IO update is called.
        /// </summary>
        string BusCycleTask { get; set; }
        /// <summary>
        /// Gets the required libs for this driver.
        /// </summary>
        /// <value>The required libs.</value>
        IRequiredLibsList RequiredLibs { get; }
    }
}
