using Caliburn.Micro;
using Dalmemex.Common;
using Dalmemex.Configurator.Contracts;
using Dalmemex.Configurator.Devices.Common;

namespace Dalmemex.Configurator.Devices.TADIO3
{
    /// <summary>
    /// Registers the TADIO3 module view models with the device factory, and their types as ones an
    /// online search may find, when the module is constructed.
    /// </summary>
    class ModuleImpl : IModule
    {
        public ModuleImpl(SimpleContainer container)
        {
            DeviceViewModelFactory.AddSupportedDevice<TADIO3AI16ViewModel>(DeviceType.TADIO3AI16);
            DeviceViewModelFactory.AddSupportedDevice<TADIO3DI32ViewModel>(DeviceType.TADIO3DI32);
            DeviceViewModelFactory.AddSupportedDevice<TADIO3DO32ViewModel>(DeviceType.TADIO3DO32);
            DeviceViewModelFactory.AddSupportedDevice<TADIO3RCViewModel>(DeviceType.TADIO3);

            OnlineAccessableDevice.Add(DeviceType.TADIO3AI16);
            OnlineAccessableDevice.Add(DeviceType.TADIO3DI32);
            OnlineAccessableDevice.Add(DeviceType.TADIO3DO32);
            OnlineAccessableDevice.Add(DeviceType.TADIO3);
        }

        public void Initialize() { }
    }
}
