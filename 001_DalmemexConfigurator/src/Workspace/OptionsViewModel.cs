/*
 * View model for the options screen; it holds no state of its own.
 */
using Dalmemex.Common;
using Dalmemex.Common.Wpf;

namespace Dalmemex.Configurator.Workspace
{
    class OptionsViewModel : ValidationViewModelBase
    {
        public OptionsViewModel()
        {
        }
    }
}
