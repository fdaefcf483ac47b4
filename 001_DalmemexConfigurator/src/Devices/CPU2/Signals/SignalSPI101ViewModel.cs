/*
 * Single-point signal for a 101 link that adds a per-signal link address. The timestamp and
 * spontaneous settings come from SignalSPIViewModel.
 */
using Dalmemex.Configurator.Devices.Common;

namespace Dalmemex.Configurator.Devices.CPU2.Signals
{
    internal sealed class SignalSPI101ViewModel : SignalSPIViewModel
    {
        #region Свойства

        /// <summary>
        /// Backing value for LinkAddress. It starts at 0, and the setter accepts any int without
        /// checks.
        /// </summary>
        private int linkAddress;

        public int LinkAddress
        {
            get { return linkAddress; }
            set { Set(ref linkAddress, value); }
        }

        #endregion // Свойства

        #region .ctor
        public SignalSPI101ViewModel(ILink link)
            : base(link)
        { }
        #endregion // .ctor
    } // class SignalSPI101ViewModel
} // namespace Dalmemex.Configurator.Devices.CPU2.Signals
