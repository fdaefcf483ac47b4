/*
 * Reuses all of ChannelAI8ViewModel's behaviour and narrows the selectable signal types to four
 * current ranges.
 */
using System.Collections.Generic;
using Dalmemex.Common;
using Dalmemex.Configurator.Devices.Common;
using Dalmemex.Modbus;


namespace Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel
{
    internal sealed class ChannelAI2ViewModel : ChannelAI8ViewModel
    {
        /// <summary>
        /// A new list is built on every read, so changes a caller makes to it are not kept.
        /// </summary>
        public override List<MeasuringRange> SignalTypeCollection
            => new List<MeasuringRange>
            {
                MeasuringRange.I4_20,
                MeasuringRange.I0_20,
                MeasuringRange.I0_5,
                MeasuringRange.I0_10
            };


        public ChannelAI2ViewModel(byte chNum)
            : base(chNum)
        {
        }
    }
}
