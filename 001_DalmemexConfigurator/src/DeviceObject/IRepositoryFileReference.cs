using System.IO;

namespace Dalmemex.Configurator.DeviceObject
{
    /// <summary>
    /// This interface provides access to file data within a resource repository like III01.
    /// </summary>
    [Dalmemex.Configurator.Core.Components.ReleasedInterface]
    public interface IRepositoryFileReference
    {
        /// <summary>
        /// The name of the file as stored in the repository.
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Opens the file stream.
        /// </summary>
        /// <returns>The file stream.</returns>
        /// <exception cref="RepositoryAccessException">A IO exception occured.</exception>
        Stream OpenFileStream();
    }
}
