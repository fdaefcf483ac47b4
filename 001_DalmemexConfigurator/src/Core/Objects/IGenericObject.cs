/*
 * Empty interface marked with ReleasedInterface; it declares no members.
 */
namespace Dalmemex.Configurator.Core.Objects
{
    using Dalmemex.Configurator.Core.Components;

    [ReleasedInterface]
    public interface IGenericObject
    {
    }
}
