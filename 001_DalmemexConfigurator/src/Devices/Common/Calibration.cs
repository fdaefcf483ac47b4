/*
 * Calibration step codes plus the event contract for objects whose offset and gain are calibrated.
 */
namespace Dalmemex.Configurator.Devices.Common
{
    public enum CalibrationType
    {
        Start0   = 0,
        Start100 = 1,
        Finish0  = 2,
        Finish100 = 3,
        Stop     = 4,
        /// <summary>
        /// Begin is an alias of Start0, both 0, so the two compare equal and can't be told apart
        /// once assigned.
        /// </summary>
        Begin    = Start0,
    }

    public delegate void CalibrateEventHandler(object sender, CalibrateEventArgs e);
   
    public interface ICalibratable
    {
        int Offset { get; }
        int Gain   { get; }

        event CalibrateEventHandler CalibrateOffsetEvent;
        event CalibrateEventHandler CalibrateGainEvent;
    }

    public interface ICalibrationAction
    {
        CalibrationType CalibrationType { get; }
    }

}
