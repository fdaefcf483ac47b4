/*
 * Base for single-point information signals on IEC 60870 links. It fixes DataType, stores the
 * timestamp flag, forces spontaneous transmission on, and picks the concrete signal class through
 * Create. The 101 and 104 subclasses supply only link-specific data.
 */
using System;

using Dalmemex.Common.IEC60870;
using Dalmemex.Configurator.Devices.Common;

namespace Dalmemex.Configurator.Devices.CPU2.Signals
{
    internal abstract class SignalSPIViewModel : IEC60870SignalViewModel, ITransmitWithTimestamp, ISpontaneousTransmission
    {
        #region Свойства

        /// <summary>
        /// Backing value for TransmitWithTimestamp, which starts as false.
        /// </summary>
        private bool transmitWithTimestamp;

        #endregion // Свойства

        #region IEC60870SignalViewModel
        public override IEC60870DataType DataType
        {
            get { return IEC60870DataType.SinglePointInformation; }
        } 
        #endregion // IEC60870SignalViewModel

        #region ITransmitWithTimestamp

        public bool TransmitWithTimestamp
        {
            get { return transmitWithTimestamp; }
            set { Set(ref transmitWithTimestamp, value); }
        }
        #endregion // ITransmitWithTimestamp

        #region ISpontaneousTransmission
        /// <summary>
        /// Always true, because the setter discards the value. A binding or loaded configuration
        /// that sets false has no effect, and reading the property back still gives true.
        /// </summary>
        public bool SpontaneousTransmission
        {
            get { return true; }
            set { /*Ничего не делаем, значение true*/ }
        }
        #endregion // ISpontaneousTransmission


        #region .ctor

        protected SignalSPIViewModel(ILink link)
            : base(link)
        { }
        #endregion // .ctor

        #region Интеллектуальные конструкторы

        /// <summary>
        /// The first matching interface wins, in the order Modbus RTU, Isagraf, 101, 104. A link of
        /// none of these kinds, or null, throws ArgumentException.
        /// </summary>
        public static ISignal Create(ILink link)
        {
            if (link is ILinkModbusRTU) return new SignalModbusViewModel(link);
            if (link is ILinkIsagraf) return new SignalIsagrafViewModel(link);
            if (link is ILink101) return new SignalSPI101ViewModel(link);
            if (link is ILink104) return new SignalSPI104ViewModel(link);

            throw new ArgumentException("Неподдерживаемый тип линии", "link");
        } 
        #endregion // Интеллектуальные конструкторы
    } // class SignalSPIViewModel
} // namespace Dalmemex.Configurator.Devices.CPU2.Signals
