/*
 * Generator of long ids that tracks which ids are in use. It returns the next id, optionally
 * marking it used, and can be reset or stored to and restored from a string.
 */
namespace Dalmemex.Configurator.Core.Objects
{
    using Dalmemex.Configurator.Core.Components;

    /// <summary>
    /// Interface IUniqueIdGenerator.
    /// </summary>
    [ReleasedInterface]
    public interface IUniqueIdGenerator
    {
        void Reset();

        long GetNext(bool bMarkAsUsed);

        void Use(long nId);

        bool IsUsed(long nId);

        void RestoreFromString(string st);

        string StoreToString();
    }
}
