/*
 * Holds an accumulated-pulse signal bound to a 101 link. It adds a per-signal link address that
 * the 104 variant lacks, and everything else comes from SignalITIViewModel.
 */
using Dalmemex.Configurator.Devices.Common;

namespace Dalmemex.Configurator.Devices.CPU2.Signals
{
    internal sealed class SignalITI101ViewModel : SignalITIViewModel
    {
        #region Свойства

        /// <summary>
        /// Backing value for LinkAddress. It starts at 0, and the setter accepts any int without
        /// range checks.
        /// </summary>
        private int linkAddress;

        public int LinkAddress
        {
            get { return linkAddress; }
            set { Set(ref linkAddress, value); }
        }

        #endregion // Свойства

        #region .ctor

        public SignalITI101ViewModel(ILink link)
            : base(link)
        { }
        #endregion // .ctor
    } // class SignalITI101ViewModel
} // namespace Dalmemex.Configurator.Devices.CPU2.Signals
