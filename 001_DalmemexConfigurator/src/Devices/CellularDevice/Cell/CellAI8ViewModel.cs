using System;
using System.Collections.Generic;
using Dalmemex.Common;
using Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel;

namespace Dalmemex.Configurator.Devices.CellularDevice.Cell
{
    /// <summary> Плата потенциального ввода AI8 </summary>
    internal sealed class CellAI8ViewModel: CellAIBaseViewModel
    {
        /// <summary> Фильтр </summary>
        private enum CellAI8UpdateRate : byte
        {
            /// <summary> 50 Гц [20мс] </summary>
            UR_20ms = 17,
            /// <summary> 25 Гц [40мс] </summary>
            UR_40ms = 18,
            /// <summary> 12.5 Гц [80мс] </summary>
            UR_80ms = 19,
            /// <summary> 6.25 Гц [160мс] </summary>
            UR_160ms = 20
        }

        /// <summary> Тип платы </summary>
        public override CellType CellType
        {
            get { return CellType.CELL_TYPE_AI8; }
        }

        /// <summary> Коллекция фильтров для AI8 </summary>
        public override Dictionary<byte, string> FilterTypeCollection
        {
            get
            {
                // The keys start at 17, so a filter byte taken from the AI4 table is not valid
                // here.
                return new Dictionary<byte, string>
                {
                    {(byte) CellAI8UpdateRate.UR_20ms, "50ГЦ [20мс]"},
                    {(byte) CellAI8UpdateRate.UR_40ms, "25ГЦ [40мс]"},
                    {(byte) CellAI8UpdateRate.UR_80ms, "12.5ГЦ [80мс]"},
                    {(byte) CellAI8UpdateRate.UR_160ms, "6.25ГЦ [160мс]"}
                };
            }
        }

        /// <summary> Плата токового ввода AI8, конструктор </summary>
        public CellAI8ViewModel(byte cellNum, byte firstChannelNum, DeviceType deviceType) :
            base(cellNum, firstChannelNum)
        {
            Name = $"AI8";

            // Eight channels are created with no data points, so DataPointList stays empty for
            // this board.
            for (byte i = 0; i < 8; i++)
            {
                // The high byte of deviceType selects the channel model: value 120 gives the v2
                // channel, and any other value gives the original one.
                if (Convert.ToByte((((UInt16)deviceType) & 0xff00) >> 8) == 120)
                {
                    Channel.ChannelAI8v2ViewModel ch = new ChannelAI8v2ViewModel(
                        (byte)(i + firstChannelNum));
                    ch.ParameterChanged += Ch_ParameterChanged;
                    ChannelList.Add(ch);
                }
                else
                {
                    Devices.CellularDevice.Cell.Channel.ChannelAI8ViewModel ch = new ChannelAI8ViewModel(
                        (byte)(i + firstChannelNum));
                    ch.ParameterChanged += Ch_ParameterChanged;
                    ChannelList.Add(ch);
                }
            }
        }

        /// <summary> Плата ввода: в обмен данных ничего не добавляет </summary>
        public override byte[] GetData()
        {
            return null;
        }
    }
}
