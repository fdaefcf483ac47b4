/*
 * Event arguments for the calibration process. Action is fixed when the object is built, while
 * Result starts as the optional constructor value and handlers may replace it.
 */
using System;

namespace Dalmemex.Configurator.Devices.Common
{
    /// <summary>
    /// Параметры событий процесса калибровки
    /// </summary>
    public class CalibrateEventArgs : EventArgs
    {
        public CalibrateEventArgs(ICalibrationAction action, object result = null)
        {
            this.Action = action;
            this.Result = result;
        }
        public ICalibrationAction Action { get; }

        public object Result { get; set; }
    }
}
