using Dalmemex.Configurator.Devices.Common;

namespace Dalmemex.Configurator.Devices.CPU2.Signals
{
    /// <summary>
    /// Common base for command signals.
    /// </summary>
    internal abstract class SignalDOViewModel : IEC60870SignalViewModel
    {
        #region .ctor

        protected SignalDOViewModel(ILink link)
            : base(link)
        { }
        #endregion // .ctor
    } // class SignalDOViewModel
} // namespace Dalmemex.Configurator.Devices.CPU2.Signals
