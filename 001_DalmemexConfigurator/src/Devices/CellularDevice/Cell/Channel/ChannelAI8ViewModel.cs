/*
 * Adds to the analog channel base only the list of selectable measuring ranges, seven in all,
 * rebuilt on every read; the single constructor passes the channel number through, and data
 * scaling and calibration all come from the base.
 */
using System.Collections.Generic;
using Dalmemex.Common;
using Dalmemex.Configurator.Devices.Common;

namespace Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel
{
    internal class ChannelAI8ViewModel : ChannelAIBaseViewModel
    {
        /// <summary>
        /// ChannelAI8v2ViewModel overrides this list again, so changes here do not reach that
        /// variant.
        /// </summary>
        public override List<MeasuringRange> SignalTypeCollection
        {
            get
            {
                return new List<MeasuringRange>()
                {
                    MeasuringRange.AI_0_5V,
                    MeasuringRange.AI_0_20mA,
                    MeasuringRange.AI_1_10V,
                    MeasuringRange.AI_4_20mA,
                    MeasuringRange.AI_0_10V,
                    MeasuringRange.Al_J,
                    MeasuringRange.Al_K
                };
            }
        }

        public ChannelAI8ViewModel(byte chNum) : base(chNum) { }                        
    }
}
