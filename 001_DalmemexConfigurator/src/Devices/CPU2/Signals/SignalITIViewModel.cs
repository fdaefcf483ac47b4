/*
 * Base for accumulated-pulse signals on IEC 60870 links: it fixes DataType to
 * AccumulatedPulseValues and stores the timestamp flag. Its Create method picks the concrete
 * signal class from the link's interface. For Modbus RTU and Isagraf links, Create returns the
 * generic register signals rather than an ITI subclass, so callers must treat the result only as
 * ISignal.
 */
using System;

using Dalmemex.Common.IEC60870;
using Dalmemex.Configurator.Devices.Common;

namespace Dalmemex.Configurator.Devices.CPU2.Signals
{
    internal abstract class SignalITIViewModel : IEC60870SignalViewModel, ITransmitWithTimestamp
    {
        #region Свойства

        private bool transmitWithTimestamp;

        public override IEC60870DataType DataType
        {
            get { return IEC60870DataType.AccumulatedPulseValues; }
        }

        public bool TransmitWithTimestamp
        {
            get { return transmitWithTimestamp; }
            set { Set(ref transmitWithTimestamp, value); }
        }

        #endregion // Свойства

        #region .ctor

        protected SignalITIViewModel(ILink link)
            : base(link)
        { }
        #endregion // .ctor

        #region Интеллектуальные конструкторы

        /// <summary>
        /// Checks run in this order and the first matching interface wins, so a link implementing
        /// both ILinkModbusRTU and ILink101 yields a SignalModbusViewModel. A null link fails every
        /// is test and ends in the ArgumentException.
        /// </summary>
        public static ISignal Create(ILink link)
        {
            if (link is ILinkModbusRTU) return new SignalModbusViewModel(link);
            if (link is ILinkIsagraf) return new SignalIsagrafViewModel(link);
            if (link is ILink101) return new SignalITI101ViewModel(link);
            if (link is ILink104) return new SignalITI104ViewModel(link);

            throw new ArgumentException("Неподдерживаемый тип линии", "link");
        }
        #endregion // Интеллектуальные конструкторы
    } // class SignalITIViewModel
} // namespace Dalmemex.Configurator.Devices.CPU2.Signals
