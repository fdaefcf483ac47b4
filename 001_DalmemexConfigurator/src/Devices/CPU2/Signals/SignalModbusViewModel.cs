/*
 * Represents a signal mapped to one Modbus register. The SignalITI, SignalMFI, SignalSCO and
 * SignalSPI Create methods all return it for ILinkModbusRTU links. It serializes only the data
 * point index and the register address.
 */
using System.Text;

using Caliburn.Micro;

using Dalmemex.Common;
using Dalmemex.Configurator.Devices.Common;

namespace Dalmemex.Configurator.Devices.CPU2.Signals
{
    internal sealed class SignalModbusViewModel : SignalBaseViewModel, IModbusSignal
    {
        #region Свойства

        private ushort registerAddress;
        #endregion // Свойства

        #region IModbusSignal
        /// <summary>
        /// Fixed at true, and any assignment is ignored.
        /// </summary>
        public bool InUse { get { return true; } set {} }

        public ushort RegisterAddress
        {
            get { return registerAddress; }
            set { Set(ref registerAddress, value); }
        }
        #endregion // IModbusSignal

        #region .ctor

        public SignalModbusViewModel(ILink link)
            : base(link)
        { }
        #endregion // .ctor

        #region SignalBaseViewModel

        /// <summary>
        /// Builds a TaskModbusSlaveSignalEntry from dataPoint.DataPointIdx and RegisterAddress,
        /// then returns Utility.GetBytes of that entry. Unlike the Isagraf entry, it carries no
        /// data type. A null dataPoint throws when its index is read.
        /// </summary>
        public override byte[] GetBytesFromConfig(IDataPoint dataPoint)
        {
            return
                Utility.GetBytes(
                    new TaskModbusSlaveSignalEntry
                    {
                        DataPointId = dataPoint.DataPointIdx,
                        Address = this.RegisterAddress,
                    });
        }
        #endregion // SignalBaseViewModel
    } // class SignalModbusViewModel
} // namespace Dalmemex.Configurator.Devices.CPU2.Signals
