using Dalmemex.Common;
using Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel;

namespace Dalmemex.Configurator.Devices.CellularDevice.Cell
{
    /// <summary> Пустая плата </summary>
    internal sealed class CellEmptyViewModel : CellBaseViewModel
    {
        /// <summary> Тип платы </summary>
        public override CellType CellType { get { return CellType.CELL_TYPE_EMPTY; } }

        /// <summary> Пустая плата, конструктор </summary>
        public CellEmptyViewModel(byte cellNum, byte firstChannelNum) : base(cellNum, firstChannelNum)
        {
            // This is a placeholder board with no channels. It sends ten zero config bytes, and
            // SetData ignores its input.
            Name = $"Свободно";
        }

        public override byte[] GetBytesFromConfig()
        {
            return new byte[10];
        }

        /// <summary> Получить данные для записи из каждого канала и сложить в массив </summary>
        public override byte[] GetData()
        {
            return null;
        }

        /// <summary> Разложить полученные данные из массива по каналам </summary>
        public override void SetData(byte[] data)
        {
        }
    }
}
