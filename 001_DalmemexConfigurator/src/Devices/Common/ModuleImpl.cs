using Caliburn.Micro;
using Dalmemex.Common;
using Dalmemex.Configurator.Common;
using Dalmemex.Configurator.Devices.Common.ComTask;
using Dalmemex.Configurator.Devices.Common.CP;
using Dalmemex.Configurator.Contracts;

namespace Dalmemex.Configurator.Devices.Common
{
  class ModuleImpl : IModule
  {
    /// <summary>
    /// Registers a view model type for each communication task type, and for each relay module
    /// type, in the shared factories, once, when the module is constructed.
    /// </summary>
    public ModuleImpl(SimpleContainer container)
    {
      ComTaskViewModelFactory.AddSupportedComTask<ComTaskMdbServerViewModel>(ComTaskType.MDIServer);
      ComTaskViewModelFactory.AddSupportedComTask<ComTaskUserDefViewModel>(ComTaskType.UserDefined);
      ComTaskViewModelFactory.AddSupportedComTask<ComTaskTrassaViewModel>(ComTaskType.Trassa);
      ComTaskViewModelFactory.AddSupportedComTask<ComTaskMdbMServerViewModel>(ComTaskType.MdbClient);
      ComTaskViewModelFactory.AddSupportedComTask<ComTaskAsyncIOViewModel>(ComTaskType.AsyncIO);
      ComTaskViewModelFactory.AddSupportedComTask<ComTaskAsyncTrassaViewModel>(ComTaskType.AsyncTrassa);
      ComTaskViewModelFactory.AddSupportedComTask<ComTaskCPMasterViewModel>(ComTaskType.CPMaster);
      ComTaskViewModelFactory.AddSupportedComTask<ComTaskCrossViewModel>(ComTaskType.CROSS);
      // The CCPU task reports CROSS too, so it stands under a sub key.
      ComTaskViewModelFactory.AddSupportedComTask<ComTaskCCPUViewModel>(ComTaskType.CROSS, "CCPU");
      ComTaskViewModelFactory.AddSupportedComTask<ComTaskRemoteIOViewModel>(ComTaskType.REMOTEIO);
      ComTaskViewModelFactory.AddSupportedComTask<ComTaskZBusMasterViewModel>(ComTaskType.ZBusMaster);

      // The relay modules the CP master offers.
      DeviceViewModelFactory.AddSupportedDevice<O4DO08R1ViewModel>(DeviceType.kDeviceTypeO4DO08R1);
      DeviceViewModelFactory.AddSupportedDevice<O6DO12R1ViewModel>(DeviceType.kDeviceTypeO6DO12R1);
      DeviceViewModelFactory.AddSupportedDevice<R24A8ViewModel>(DeviceType.kDeviceTypeR24A8);
      DeviceViewModelFactory.AddSupportedDevice<R28A8ViewModel>(DeviceType.kDeviceTypeR28A8);
    }

    /// <summary>
    /// Nothing to do here; all registration happens in the constructor.
    /// </summary>
    public void Initialize() { }
  }
}
