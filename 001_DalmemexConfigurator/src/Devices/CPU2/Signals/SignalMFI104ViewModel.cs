/*
 * Measured-value signal for a 104 link. It adds nothing to SignalMFIViewModel, so only its type
 * separates it from the 101 variant.
 */
using Dalmemex.Configurator.Devices.Common;

namespace Dalmemex.Configurator.Devices.CPU2.Signals
{
    internal sealed class SignalMFI104ViewModel : SignalMFIViewModel
    {
        #region .ctor

        public SignalMFI104ViewModel(ILink link)
            : base(link)
        { }
        #endregion // .ctor

    } // class SignalMFI104ViewModel
} // namespace Dalmemex.Configurator.Devices.CPU2.Signals
