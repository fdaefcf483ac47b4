using Dalmemex.Configurator.Core.Components;
using Dalmemex.Configurator.Core.LanguageModel;
using Dalmemex.Configurator.Core.Components.DataAccess;

namespace Dalmemex.Configurator.DeviceObject
{
    /// <summary>
    /// Represents a data element within a parameter set.
    /// </summary>
    [Dalmemex.Configurator.Core.Components.ReleasedInterface]
    public interface IParameter : IDataElement
    {
        /// <summary>
        /// The unique identifier for this element. This is used for the association with other existing projects.
        /// </summary>
        long Id { get; }
        /// <summary>
        /// Gets the access right to the data element. Whether this is true or false depends on the parameter in the
        /// parameter set.
        /// </summary>
        AccessRight GetAccessRight(bool bOnline);
        /// <summary>
        /// Whether to download the parameter whose access level is not equal AccessRight.nothing.
        /// </summary>
        bool Download { get; }

        /// <summary>
        /// The parameter section.
        /// </summary>
        IParameterSection Section { get; }
        /// <summary>
        /// Gets the channel type to which this parameter should be downloaded.
        /// </summary>
        ChannelType ChannelType { get; }
    }
}
