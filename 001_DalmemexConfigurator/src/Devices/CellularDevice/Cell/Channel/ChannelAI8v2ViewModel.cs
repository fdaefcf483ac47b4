/*
 * Reuses the AI8 channel and swaps its range list, replacing Al_J and Al_K with AI_0_10mA and
 * Ro_Pt_3p9851_m50_p100; scaling, commit commands and calibration events are inherited unchanged,
 * and the single constructor passes the channel number through.
 */
using System.Collections.Generic;
using Dalmemex.Common;
using Dalmemex.Configurator.Devices.Common;

namespace Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel
{
    sealed internal class ChannelAI8v2ViewModel : ChannelAI8ViewModel
    {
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
                    MeasuringRange.AI_0_10mA,
                    MeasuringRange.Ro_Pt_3p9851_m50_p100
                };
            }
        }

        public ChannelAI8v2ViewModel(byte chNum) : base(chNum) { }                        
    }
}
