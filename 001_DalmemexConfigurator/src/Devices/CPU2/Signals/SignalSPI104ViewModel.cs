/*
 * Single-point signal for a 104 link. It adds nothing to SignalSPIViewModel, so only its type
 * tells it apart from the 101 variant.
 */
using Dalmemex.Configurator.Devices.Common;

namespace Dalmemex.Configurator.Devices.CPU2.Signals
{
    internal sealed class SignalSPI104ViewModel : SignalSPIViewModel
    {
        #region .ctor

        public SignalSPI104ViewModel(ILink link)
            : base(link)
        { }
        #endregion // .ctor
    } // class SignalSPI104ViewModel
} // namespace Dalmemex.Configurator.Devices.CPU2.Signals
