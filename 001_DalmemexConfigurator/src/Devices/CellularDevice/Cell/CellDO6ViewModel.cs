using Dalmemex.Common;
using Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel;

namespace Dalmemex.Configurator.Devices.CellularDevice.Cell
{
    /// <summary> Плата дискретного вывода DO6 </summary>
    internal sealed class CellDO6ViewModel : CellDO2ViewModel
    {
        /// <summary> VM для платы дискретного вывода DO6</summary>
        public CellDO6ViewModel(byte cellNum, byte firstChannelNum, bool cpu2) :
            base(cellNum, firstChannelNum, cpu2)
        {
            // Only the name differs. Four channels and CellType DO2 are inherited.
            Name = $"DO6";
        }
    }
}
