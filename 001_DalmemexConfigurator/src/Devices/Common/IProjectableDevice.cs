/*
 * A device with a 32-bit ConfigId, file save and load, and a Build step.
 */
namespace Dalmemex.Configurator.Devices.Common
{
    public interface IProjectableDevice : IDevice
    {
        uint ConfigId { get; }
        bool SaveConfig(string path);
        void LoadConfig(string path);
        bool Build();
    }
}
