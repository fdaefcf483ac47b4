using Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel;
using System.Collections.Generic;

namespace Dalmemex.Configurator.Devices.CellularDevice.Cell
{
    /// <summary> Плата Термоэлектрического Входа 8 каналов </summary>
    public sealed class CellTC8ViewModel : CellBaseViewModel
    {
        /// <summary> Тип платы </summary>
        public override Dalmemex.Common.CellType CellType { get { return Dalmemex.Common.CellType.CELL_TYPE_T8; } }

        /// <summary> Интервал интегрирования </summary>
        private byte tIntegr;
        /// <summary> Интервал интегрирования коллекция </summary>
        private static readonly Dictionary<byte, string> tIntegrCollection = new Dictionary<byte, string>
       {
           {0, "50ГЦ [20мс]"},
           {1, "25ГЦ [40мс]"},
           {2, "12.5ГЦ [80мс]"},
           {4, "6.25ГЦ [160мс]"}
       };

        /// <summary> Интервал интегрирования коллекция </summary>
        public Dictionary<byte, string> TIntegrCollection { get { return tIntegrCollection; } }

        /// <summary> Интервал интегрирования </summary>
        public byte TIntegr
        {
            get { return tIntegr; }
            set { Set(ref tIntegr, value); }
        }

        /// <summary> Плата Термоэлектрического Входа 8 каналов, конструктор </summary>
        public CellTC8ViewModel(byte cellNum, byte firstChannelNum) : base(cellNum, firstChannelNum)
        {
            byte i;
            // Seven thermocouple channels are followed by one TR1 channel. After the loop i is 7,
            // so the last channel gets number firstChannelNum + 7.
            for (i = 0; i < 7; i++)
            {
                Channel.ChannelTCViewModel ch = new ChannelTCViewModel(
                    (byte)(i + firstChannelNum));
                ch.ParameterChanged += Ch_ParameterChanged;
                ChannelList.Add(ch);
            }
            Channel.ChannelTR1ViewModel ch1 = new ChannelTR1ViewModel(
                    (byte)(i + firstChannelNum));
            ch1.ParameterChanged += Ch_ParameterChanged;
            ChannelList.Add(ch1);
        }

        /// <summary> Плата ввода: в обмен данных ничего не добавляет </summary>
        public override byte[] GetData()
        {
            return null;
        }
    }
}
