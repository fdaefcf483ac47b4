/*
 * Abstract base for signals sent on an IEC 60870 line: it holds an in-use flag, an ASDU address
 * and an information object address. GetBytesFromConfig packs these into a SignalEntry, together
 * with the subclass's DataType and the given data point's index. The option bits come from
 * optional transmission interfaces, which the method tests the signal's own runtime type for, so
 * each subclass gets its options by what it implements.
 */
using Dalmemex.Common;
using Dalmemex.Common.IEC60870;
using Dalmemex.Configurator.Devices.Common;

namespace Dalmemex.Configurator.Devices.CPU2.Signals
{
    /// <summary>
    /// Signal on an IEC 60870-5-101/104 line, addressed by ASDU address and information object
    /// address and packed as a SignalEntry.
    /// </summary>
    internal abstract class IEC60870SignalViewModel : SignalBaseViewModel, IIEC60870Signal
    {
        #region Свойства

        /// <summary>
        /// Starts true, so a new signal sets the InUse option bit until it is cleared.
        /// </summary>
        private bool inUse = true;

        private ushort asduAddress;

        private int informationObject;

        public abstract IEC60870DataType DataType { get; }

        public bool InUse
        {
            get { return inUse; }
            set { Set(ref inUse, value); }
        }

        public ushort ASDUAddress
        {
            get { return asduAddress; }
            set { Set(ref asduAddress, value); }
        }

        public int InformationObject
        {
            get { return informationObject; }
            set { Set(ref informationObject, value); }
        }

        #endregion // Свойства

        #region .ctor

        protected IEC60870SignalViewModel(ILink link)
            : base(link)
        { }
        #endregion // .ctor

        #region SignalBaseViewModel

        /// <summary>
        /// The information object address takes the low 3 bytes, low byte first; the options are
        /// the SignalOptionFlag bits of the transmission settings the signal kind offers.
        /// </summary>
        public override byte[] GetBytesFromConfig(IDataPoint dataPoint)
        {
            // Both stay 0 for signal kinds that implement none of the transmission interfaces.
            uint options = 0;
            ushort period = 0;

            if (this.InUse) options |= (uint)SignalOptionFlag.InUse;
            // The cast yields null when the interface is absent, and comparing with true counts
            // null as false.
            if ((this as ISpontaneousTransmission)?.SpontaneousTransmission == true) options |= (uint)SignalOptionFlag.SpontaneousTransmission;
            if ((this as ITransmitWithTimestamp)?.TransmitWithTimestamp == true) options |= (uint)SignalOptionFlag.TransmitWithTimestamp;
            // The period is taken only while the background cycle is on; otherwise it stays 0
            // whatever BackgroundCycleValue holds.
            if (this is IBackgroundCycle backgroundCycle && backgroundCycle.BackgroundCycle)
            {
                options |= (uint)SignalOptionFlag.BackgroundCycle;
                period = backgroundCycle.BackgroundCycleValue;
            }

            // Only the low 24 bits of InformationObject are packed: 0x012345 gives bytes 0x45,
            // 0x23, 0x01. dataPoint must not be null.
            return
                Utility.GetBytes(
                    new SignalEntry
                    {
                        ASDU = this.ASDUAddress,
                        IOA = new[] { (byte)this.InformationObject, (byte)(this.InformationObject >> 8), (byte)(this.InformationObject >> 16) },
                        DataType = (byte)this.DataType,
                        Period = period,
                        Options = options,
                        DataPointId = dataPoint.DataPointIdx,
                    });
        }
        #endregion // SignalBaseViewModel
    } // class IEC60870SignalViewModel
} // namespace Dalmemex.Configurator.Devices.CPU2.Signals
