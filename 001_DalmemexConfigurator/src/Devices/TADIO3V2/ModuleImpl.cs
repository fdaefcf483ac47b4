using Caliburn.Micro;
using Dalmemex.Common;
using Dalmemex.Configurator.Contracts;
using Dalmemex.Configurator.Devices.Common;

namespace Dalmemex.Configurator.Devices.TADIO3V2
{
    /// <summary>
    /// Registers the TADIO3V2 ZBus module view models with the device factory, and their types as
    /// ones an online search may find, when the module is constructed.
    /// </summary>
    class ModuleImpl : IModule
    {
        public ModuleImpl(SimpleContainer container)
        {
            DeviceViewModelFactory.AddSupportedDevice<TADIO3V2AI16ViewModel>(DeviceType.TADIO3V2_AI16);
            DeviceViewModelFactory.AddSupportedDevice<TADIO3V2DI32ViewModel>(DeviceType.TADIO3V2_DI32);
            DeviceViewModelFactory.AddSupportedDevice<TADIO3V2DO32ViewModel>(DeviceType.TADIO3V2_DO32);

            OnlineAccessableDevice.Add(DeviceType.TADIO3V2_AI16);
            OnlineAccessableDevice.Add(DeviceType.TADIO3V2_DI32);
            OnlineAccessableDevice.Add(DeviceType.TADIO3V2_DO32);
        }

        public void Initialize() { }
    }
}
