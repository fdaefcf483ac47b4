
/*
 * A minimal ICalibrationAction that records one calibration type, set once in the constructor.
 */
namespace Dalmemex.Configurator.Devices.Common
{
    internal class CalibrationAction : ICalibrationAction
    {
        public CalibrationType CalibrationType { get; }
        public CalibrationAction(CalibrationType clbType)
        {
            this.CalibrationType = clbType;
        }
    }
}
