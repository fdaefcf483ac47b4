/*
 * Base for single-command signals built on SignalDOViewModel. It only fixes DataType to
 * SingleCommand and adds a Create factory that maps a link to a concrete signal class.
 */
using System;

using Caliburn.Micro;

using Dalmemex.Common.IEC60870;
using Dalmemex.Configurator.Devices.Common;

namespace Dalmemex.Configurator.Devices.CPU2.Signals
{
    internal abstract class SignalSCOViewModel : SignalDOViewModel
    {
        #region Свойства

        public override IEC60870DataType DataType
        {
            get { return IEC60870DataType.SingleCommand; }
        }
        #endregion // Свойства

        #region .ctor
        protected SignalSCOViewModel(ILink link)
            : base(link)
        { }
        #endregion // .ctor

        #region Интеллектуальные конструкторы

        /// <summary>
        /// Tests Modbus RTU, then Isagraf, then 101, then 104, and the first match wins. As a
        /// result, only 101 and 104 links produce SCO subclasses. Any other link, including null,
        /// throws ArgumentException.
        /// </summary>
        public static ISignal Create(ILink link)
        {
            if (link is ILinkModbusRTU) return new SignalModbusViewModel(link);
            if (link is ILinkIsagraf) return new SignalIsagrafViewModel(link);
            if (link is ILink101) return new SignalSCO101ViewModel(link);
            if (link is ILink104) return new SignalSCO104ViewModel(link);

            throw new ArgumentException("Неподдерживаемый тип линии", "link");
        } 
        #endregion // Интеллектуальные конструкторы
    } // class SignalSCOViewModel
} // namespace Dalmemex.Configurator.Devices.CPU2.Signals
