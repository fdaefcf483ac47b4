namespace Dalmemex.Configurator.DeviceObject
{
    /// <summary>
    /// This interface describes how a variable is mapped within the plc logic.
    /// </summary>
    [Dalmemex.Configurator.Core.Components.ReleasedInterface]
    public interface IVariableMapping
    {
        /// <summary>
        /// Flag to determine if this variable should be created.
        /// </summary>
        bool CreateVariable { get; set; }
        /// <summary>
        /// The name of the variable.
        /// </summary>
        string Variable { get; set; }
        /// <summary>
        /// The internal id of the wizard. Only used by the wizard to retrieve all variable mappings.
        /// Generally it is used for functions which are provided by the wizard itself.
        /// </summary>
        long Id { get; }
    }
}
