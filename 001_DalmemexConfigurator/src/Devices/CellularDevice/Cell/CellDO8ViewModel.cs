/*
 * Models an eight-channel discrete-output board, DO8, that builds only its channel list and
 * forwards each channel's ParameterChanged to the board; it creates no data points and overrides
 * neither data exchange nor configuration encoding.
 */
using Dalmemex.Common;
using Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel;

namespace Dalmemex.Configurator.Devices.CellularDevice.Cell
{
    /// <summary> Плата дискретного вывода DO8 </summary>
    internal sealed class CellDO8ViewModel : CellBaseViewModel
    {
        /// <summary> Тип платы </summary>
        public override CellType CellType
        {
            get { return CellType.CELL_TYPE_DO8; }
        }

        /// <summary> VM для платы дискретного вывода DO8</summary>
        public CellDO8ViewModel(byte cellNum, byte firstChannelNum) :
            base(cellNum, firstChannelNum)
        {
            Name = $"DO8";

            // Channels are numbered consecutively from firstChannelNum.
            for (byte i = 0; i < 8; i++)
            {
                ChannelDOViewModel ch = new ChannelDOViewModel(
                    (byte) (i + firstChannelNum));
                ch.ParameterChanged += Ch_ParameterChanged;
                ChannelList.Add(ch);
            }
        }
    }
}
