/*
 * Models an eight-channel discrete-output board, DO0, that builds only its channel list and
 * forwards each channel's ParameterChanged to the board; it adds no data points.
 */
using Dalmemex.Common;
using Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel;

namespace Dalmemex.Configurator.Devices.CellularDevice.Cell
{
    /// <summary> Плата дискретного вывода DO0 </summary>
    internal sealed class CellDO0ViewModel: CellBaseViewModel
    {
        public override CellType CellType
        {
            get { return CellType.CELL_TYPE_DO0; }
        }

        public CellDO0ViewModel(byte cellNum, byte firstChannelNum) :
            base(cellNum, firstChannelNum)
        {
            Name = $"DO0";

            // Channels are numbered consecutively from firstChannelNum.
            for (byte i = 0; i < 8; i++)
            {
                ChannelDOViewModel ch = new ChannelDOViewModel(
                    (byte)(i + firstChannelNum));
                ch.ParameterChanged += Ch_ParameterChanged;
                ChannelList.Add(ch);
            }
        }
    }
}
