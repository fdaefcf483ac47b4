using Dalmemex.Configurator.Core.Components;

namespace Dalmemex.Configurator.DeviceObject
{
    /// <summary>
    /// A parameter section is used for more clarity. It may have at most one depth. A parameter section
    /// has:
    /// <list type="bullet">
    /// <item>a name</item>
    /// <item>a description</item>
    /// <item>perhaps an owning section</item>
    /// </list>
    /// </summary>
    [ReleasedInterface]
    public interface IParameterSection
    {
        /// <summary>
        /// The name of this parameter section.
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Additional description. Not necessarily needed.
        /// </summary>
        string Description { get; }
        /// <summary>
        /// Only one deep sections allowed at the moment.
        /// </summary>        
        IParameterSection Section { get; }
    }
}
