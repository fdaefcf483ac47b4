/*
 * Single-command signal for a 104 link. It adds nothing to SignalSCOViewModel, so only its type
 * distinguishes it from the 101 variant.
 */
using Dalmemex.Configurator.Devices.Common;

namespace Dalmemex.Configurator.Devices.CPU2.Signals
{
    internal sealed class SignalSCO104ViewModel : SignalSCOViewModel
    {
        #region .ctor

        public SignalSCO104ViewModel(ILink link)
            : base(link)
        { }
        #endregion // .ctor
    } // class SignalSCO104ViewModel
} // namespace Dalmemex.Configurator.Devices.CPU2.Signals
