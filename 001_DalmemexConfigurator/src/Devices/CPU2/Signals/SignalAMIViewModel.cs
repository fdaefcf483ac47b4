using System;

using Dalmemex.Configurator.Devices.Common;

namespace Dalmemex.Configurator.Devices.CPU2.Signals
{
    /// <summary>
    /// Analog measured value (16/32-bit integer or float register); on IEC 60870 lines it goes out
    /// as a short floating point measured value.
    /// </summary>
    internal static class SignalAMIViewModel
    {
        #region Интеллектуальные конструкторы

        public static ISignal Create(ILink link)
        {
            if (link is ILinkModbusRTU) return new SignalModbusViewModel(link);
            if (link is ILinkIsagraf) return new SignalIsagrafViewModel(link);
            if (link is ILink101) return new SignalMFI101ViewModel(link);
            if (link is ILink104) return new SignalMFI104ViewModel(link);

            throw new ArgumentException("Неподдерживаемый тип линии", "link");
        }
        #endregion // Интеллектуальные конструкторы
    } // class SignalAMIViewModel
} // namespace Dalmemex.Configurator.Devices.CPU2.Signals
