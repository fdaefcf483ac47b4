/*
 * Contract for a direct variable described by location, size and an integer component array, with
 * an Incomplete flag and an equality test against another variable.
 */
namespace Dalmemex.Configurator.Core.LanguageModel
{
    using Dalmemex.Configurator.Core.Components;

    [ReleasedInterface]
    public interface IDirectVariable
    {
        bool IsEqual(IDirectVariable rhs);

        DirectVariableLocation Location { get; }

        DirectVariableSize Size { get; }

        int[] Components { get; }

        bool Incomplete { get; }
    }
}
