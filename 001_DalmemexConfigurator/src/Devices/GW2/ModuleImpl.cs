using Caliburn.Micro;
using Dalmemex.Common;
using Dalmemex.Configurator.Contracts;
using Dalmemex.Configurator.Devices.Common;

namespace Dalmemex.Configurator.Devices.GW2
{
    /// <summary>
    /// Registers the GW2 view model with the device factory under DeviceType.Gw2 (the remote IO
    /// task's gateway under its "Remote" sub key), and the type as one an online search may find,
    /// when the module is constructed.
    /// </summary>
    class ModuleImpl: IModule
    {
        public ModuleImpl(SimpleContainer container)
        {
            DeviceViewModelFactory.AddSupportedDevice<GW2ViewModel>(DeviceType.Gw2, "");
            DeviceViewModelFactory.AddSupportedDevice<RemoteGW2.RemoteGW2ViewModel>(DeviceType.Gw2, "Remote");
            OnlineAccessableDevice.Add(DeviceType.Gw2);
        }

        public void Initialize() { }
    }
}
