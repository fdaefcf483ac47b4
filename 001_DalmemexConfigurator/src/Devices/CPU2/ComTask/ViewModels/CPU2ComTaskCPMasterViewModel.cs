/*
 * Provides the CPU2 flavour of the com-task CP master view model. Its only override answers the
 * lowest-free-address query by forwarding it to the CPU2ViewModel passed in at construction.
 */
using Dalmemex.Common;
using Dalmemex.Configurator.Devices.CPU2.ViewModels;
using Dalmemex.Configurator.Devices.Common.CP;
using Dalmemex.Configurator.Devices.Common.ComTask;

namespace Dalmemex.Configurator.Devices.CPU2.ComTask.ViewModels
{
    internal class CPU2ComTaskCPMasterViewModel : ComTaskCPMasterViewModel
    {
        private CPU2ViewModel cpu2;

        public CPU2ComTaskCPMasterViewModel(CPU2ViewModel cpu2)
        {
            this.cpu2 = cpu2;
        }

        protected override byte GetMinimumFreeAddress()
        {
            return cpu2.GetMinimumFreeAddress();
        }
    }
}
