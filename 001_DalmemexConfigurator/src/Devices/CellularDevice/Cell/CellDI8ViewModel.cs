using Dalmemex.Common;

namespace Dalmemex.Configurator.Devices.CellularDevice.Cell
{
    /// <summary> Плата потенциального ввода DI8 </summary>
    internal sealed class CellDI8ViewModel : CellBaseViewModel
    {
        /// <summary> Тип платы</summary>
        public override CellType CellType
        {
            get { return CellType.CELL_TYPE_DI8; }
        }

        /// <summary> VM для платы дискретного ввода DI8, конструктор</summary>
        public CellDI8ViewModel(byte cellNum, byte firstChannelNum) :
            base(cellNum, firstChannelNum)
        {
            Name = $"DI8";

            // Eight channels are created with no data points; inputs are not read (no SetData).
            for (byte i = 0; i < 8; i++)
            {
                Channel.ChannelDIViewModel ch = new Channel.ChannelDIViewModel(
                    (byte)(i + firstChannelNum));
                ch.ParameterChanged += Ch_ParameterChanged;
                ChannelList.Add(ch);
            }
        }

        /// <summary> Плата ввода: в обмен данных ничего не добавляет </summary>
        public override byte[] GetData()
        {
            return null;
        }
    }
}
