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
            return SignalMFIViewModel.Create(link);
        }
        #endregion // Интеллектуальные конструкторы
    } // class SignalAMIViewModel
} // namespace Dalmemex.Configurator.Devices.CPU2.Signals
