using Dalmemex.Common;
using Dalmemex.Common.Wpf;
using Dalmemex.Configurator.Apk;
using Dalmemex.Configurator.Resources;

namespace Dalmemex.Configurator.Workspace
{
    /// <summary>
    /// Holds no options or validation rules yet.
    /// </summary>
    class OptionsViewModel : ValidationViewModelBase
    {
        public OptionsViewModel()
        {
        }
    }
}
