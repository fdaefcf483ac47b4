using Dalmemex.Configurator.Common;
using Dalmemex.Configurator.Devices.Common;

namespace Dalmemex.Configurator.Devices.CPU2.Signals
{
    /// <summary>
    /// Base of every signal model: the link it belongs to and its packing into the link's table.
    /// </summary>
    internal abstract class SignalBaseViewModel : CfgViewModelBase
    {
        #region Свойства

        public ILink Link { get; private set; }

        #endregion // Свойства

        #region .ctor

        protected SignalBaseViewModel(ILink link)
            : base()
        {
            this.Link = link;
        }
        #endregion // .ctor

        public abstract byte[] GetBytesFromConfig(IDataPoint dataPoint);
    } // class SignalBaseViewModel
} // namespace Dalmemex.Configurator.Devices.CPU2.Signals
