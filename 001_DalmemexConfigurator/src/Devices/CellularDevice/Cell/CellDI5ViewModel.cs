/*
 * A DI2 board shown under the name DI5, keeping DI2's channels, data points, data decoding and
 * CellType.
 */
namespace Dalmemex.Configurator.Devices.CellularDevice.Cell
{
    /// <summary> Плата потенциального ввода DI5 </summary>
    internal sealed class CellDI5ViewModel : CellDI2ViewModel
    {
        public CellDI5ViewModel(byte cellNum, byte firstChannelNum, bool cpu2) :
            base(cellNum, firstChannelNum, cpu2)
        {
            Name = $"DI5";
        }
    }
}
