/*
 * Contract for a module that is set up through a single Initialize call.
 */
namespace Dalmemex.Configurator.Contracts
{
    public interface IModule
    {
        void Initialize();
    }
}
