/*
 * Base for measured-value signals sent as short floating-point numbers over IEC 60870 links. It
 * stores three independent transmission flags plus a background cycle value. Its Create method
 * chooses the concrete signal class from the link's interface. Unlike in SignalSPIViewModel,
 * spontaneous transmission here is a real stored setting that can be switched off.
 */
using System;

using Dalmemex.Common.IEC60870;
using Dalmemex.Configurator.Devices.Common;

namespace Dalmemex.Configurator.Devices.CPU2.Signals
{
    internal abstract class SignalMFIViewModel : 
        IEC60870SignalViewModel,
        IBackgroundCycle, ITransmitWithTimestamp, ISpontaneousTransmission
    {
        #region Свойства

        private bool transmitWithTimestamp;

        private bool spontaneousTransmission;

        private bool backgroundCycle;

        /// <summary>
        /// Kept as a ushort, so values run from 0 to 65535. Nothing in this class ties it to
        /// BackgroundCycle, so the value is kept even while that flag is false.
        /// </summary>
        private ushort backgroundCycleValue;

        public override IEC60870DataType DataType
        {
            get { return IEC60870DataType.MeasuredValueShortFloatingPointNumber; }
        }

        public bool TransmitWithTimestamp
        {
            get { return transmitWithTimestamp; }
            set { Set(ref transmitWithTimestamp, value); }
        }

        public bool SpontaneousTransmission
        {
            get { return spontaneousTransmission; }
            set { Set(ref spontaneousTransmission, value); }
        }

        public bool BackgroundCycle
        {
            get { return backgroundCycle; }
            set { Set(ref backgroundCycle, value); }
        }

        public ushort BackgroundCycleValue
        {
            get { return backgroundCycleValue; }
            set { Set(ref backgroundCycleValue, value); }
        }

        #endregion // Свойства

        #region .ctor

        protected SignalMFIViewModel(ILink link)
            : base(link)
        { }
        #endregion // .ctor

        #region Интеллектуальные конструкторы

        /// <summary>
        /// Uses the same order as the other factories: Modbus RTU and Isagraf links are tested
        /// before 101 and 104. Those two link kinds therefore get a register signal that has none
        /// of the flags above. An unmatched or null link throws ArgumentException naming the link
        /// parameter.
        /// </summary>
        public static ISignal Create(ILink link)
        {
            if (link is ILinkModbusRTU) return new SignalModbusViewModel(link);
            if (link is ILinkIsagraf) return new SignalIsagrafViewModel(link);
            if (link is ILink101) return new SignalMFI101ViewModel(link);
            if (link is ILink104) return new SignalMFI104ViewModel(link);

            throw new ArgumentException("Неподдерживаемый тип линии", "link");
        } 
        #endregion // Интеллектуальные конструкторы
    } // class SignalMFIViewModel
} // namespace Dalmemex.Configurator.Devices.CPU2.Signals
