/*
 * Extends the direct-variable contract with an int BitSize property.
 */
namespace Dalmemex.Configurator.Core.LanguageModelManager.InternalInterfaces
{
    using Dalmemex.Configurator.Core.LanguageModel;

    /// <summary>
    /// Interface _IDirectVariable.
    /// </summary>
    public interface _IDirectVariable : IDirectVariable
    {
        int BitSize { get; }
    }
}
