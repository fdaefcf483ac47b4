/*
 * Strategy for addressing direct variables of an IIoProvider. It resolves a base address for a
 * location, turns a relative address into a resolved one, and updates the provider's addresses.
 */
namespace Dalmemex.Configurator.DeviceObject
{
    using Dalmemex.Configurator.Core.Components;
    using Dalmemex.Configurator.Core.LanguageModel;

    [ReleasedInterface]
    public interface IAddressAssignmentStrategy
    {
        IDirectVariable ResolveBaseAddress(DirectVariableLocation location, IIoProvider ioProvider);

        IDirectVariable ResolveAddress(IDirectVariable relAddr, IIoProvider ioProvider);

        void UpdateAddresses(IIoProvider ioProvider);
    }
}
