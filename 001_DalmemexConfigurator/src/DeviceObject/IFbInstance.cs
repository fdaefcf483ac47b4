using Dalmemex.Configurator.Core.Components;
using Dalmemex.Configurator.Core.Objects;

namespace Dalmemex.Configurator.DeviceObject
{
    /// <summary>
    /// This interface describes how a function block instance is defined.
    /// </summary>
    [Dalmemex.Configurator.Core.Components.ReleasedInterface]
    public interface IFbInstance
    {
        /// <summary>
        /// The name of the function block.
        /// </summary>
        string FbName { get; }
        /// <summary>
        /// The mapping of the instance.
        /// </summary>
        IVariableMapping Instance { get; }
        /// <summary>
        /// Returns the current name of the instance
        /// </summary>
        /// <param name="moDevice"></param>
        /// <param name="moApplication"></param>
        /// <returns></returns>
        string ResetInstanceName(IMetaObject moDevice, IMetaObject moApplication);
        /// <summary>
        /// The name of the initialisation method.
        /// </summary>
        string InitMethodName { get; set; }
        /// <summary>
        /// Describes post processing methods, that are called with every task cycle.
        /// </summary>
        ICyclicCallsList CyclicCalls { get; }
    }
}
