/*
 * Accumulated-pulse signal for a 104 link. It adds nothing to SignalITIViewModel, so only its type
 * tells it apart from the 101 variant.
 */
using Dalmemex.Configurator.Devices.Common;

namespace Dalmemex.Configurator.Devices.CPU2.Signals
{
    internal sealed class SignalITI104ViewModel : SignalITIViewModel
    {
        #region .ctor

        public SignalITI104ViewModel(ILink link)
            : base(link)
        { }
        #endregion // .ctor
    } // class SignalITI104ViewModel
} // namespace Dalmemex.Configurator.Devices.CPU2.Signals
