using Dalmemex.Common.IEC60870;
using Dalmemex.Common;

namespace Dalmemex.Configurator.Devices.Common
{
    /// <summary>
    /// The signal can be sent with a time tag.
    /// </summary>
    public interface ITransmitWithTimestamp
    {
        bool TransmitWithTimestamp { get; set; }
    }

    /// <summary>
    /// The signal can be sent on change.
    /// </summary>
    public interface ISpontaneousTransmission
    {
        bool SpontaneousTransmission { get; set; }
    }

    /// <summary>
    /// The signal can be sent cyclically; BackgroundCycleValue is the period.
    /// </summary>
    public interface IBackgroundCycle
    {
        bool BackgroundCycle { get; set; }
        ushort BackgroundCycleValue { get; set; }
    }
}
