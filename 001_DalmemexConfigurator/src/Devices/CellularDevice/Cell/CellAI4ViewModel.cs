/*
 * Models a current-input board. It offers its filter choices as byte codes with labels and builds
 * its channel list, plus one Int16 input data point per channel when cpu2 is false. It encodes the
 * pending filter into a ten-byte configuration block and spreads received Int16 readings over the
 * channels in list order. Each channel's ParameterChanged goes through the base
 * Ch_ParameterChanged handler, so a change in any channel raises the board's own ParameterChanged.
 */
using System.Collections.Generic;
using System.IO;

namespace Dalmemex.Configurator.Devices.CellularDevice.Cell
{
    /// <summary> Плата токового ввода AI4 </summary>
    internal sealed class CellAI4ViewModel : CellAIBaseViewModel
    {
        /// <summary> Фильтр </summary>
        private enum CellAI4UpdateRate : byte
        {
            /// <summary> Нет </summary>
            UR_None = 0,
            /// <summary> По запросу </summary>
            UR_Direct = 1,
            /// <summary> 20 выб/c </summary>
            UR_20SPS = 2,
            /// <summary> 45 выб/c </summary>
            UR_45SPS = 3,
            /// <summary> 90 выб/c </summary>
            UR_90SPS = 4,
            /// <summary> 175 выб/c </summary>
            UR_175SPS = 5,
            /// <summary> 330 выб/c </summary>
            UR_330SPS = 6,
            /// <summary> 600 выб/c </summary>
            UR_600SPS = 7,
            /// <summary> 1000 выб/c </summary>
            UR_1000SPS = 8
        }

        /// <summary> Тип платы </summary>
        public override Dalmemex.Common.CellType CellType
        {
            // The base factory builds this class for both CELL_TYPE_AI4 and CELL_TYPE_AI4_v2, yet
            // it always reports CELL_TYPE_AI4.
            get { return Dalmemex.Common.CellType.CELL_TYPE_AI4; }
        }

        /// <summary> Коллекция фильтров </summary>
        public override Dictionary<byte, string> FilterTypeCollection
        {
            get
            {
                // A new dictionary is built on each read; its keys are the CellAI4UpdateRate codes
                // 0 to 8, which GetBytesFromConfig sends through FilterTypeNew.
                return new Dictionary<byte, string>
                {
                    {(byte) CellAI4UpdateRate.UR_None, "Нет"},
                    {(byte) CellAI4UpdateRate.UR_Direct, "По запросу"},
                    {(byte) CellAI4UpdateRate.UR_20SPS, "20 выб/с"},
                    {(byte) CellAI4UpdateRate.UR_45SPS, "45 выб/с"},
                    {(byte) CellAI4UpdateRate.UR_90SPS, "90 выб/с"},
                    {(byte) CellAI4UpdateRate.UR_175SPS, "175 выб/с"},
                    {(byte) CellAI4UpdateRate.UR_330SPS, "330 выб/с"},
                    {(byte) CellAI4UpdateRate.UR_600SPS, "600 выб/с"},
                    {(byte) CellAI4UpdateRate.UR_1000SPS, "1000 выб/с"}
                };
            }
        }

        public CellAI4ViewModel(byte cellNum, byte firstChannelNum, bool cpu2) :
            base(cellNum, firstChannelNum)
        {
            Name = $"AI4";

            // The loop runs once, so the board gets a single channel numbered firstChannelNum;
            // addr advances 2 bytes per channel, the size of one Int16 reading.
            byte i = 0;
            byte addr = 0;
            while (i < 1)
            {
                // With cpu2 the channel carries its own Int16 DataPointCPU2 at address 0 and
                // nothing is added to DataPointList; otherwise an Int16 input data point named
                // after the channel is added at addr.
                if (cpu2)
                {
                    Devices.Common.DataPointCPU2 dp = new Devices.Common.DataPointCPU2(0, Common.CP.DataTypes.kDataTypeInt16, 0);
                    Channel.ChannelAI4ViewModel ch = new Channel.ChannelAI4ViewModel(
                        (byte)(i + firstChannelNum), dp);
                    ch.ParameterChanged += Ch_ParameterChanged;
                    ChannelList.Add(ch);
                }
                else
                {
                    Channel.ChannelAI4ViewModel ch = new Channel.ChannelAI4ViewModel(
                        (byte)(i + firstChannelNum));
                    ch.ParameterChanged += Ch_ParameterChanged;
                    ChannelList.Add(ch);

                    Devices.Common.DataPointMy dataPoint = new Devices.Common.DataPointMy(
                        ch.Name, Devices.Common.DataAreaType.Input,
                        Dalmemex.Common.SystemDataType.SignedLEInt16, addr);
                    DataPointList.Add(dataPoint);
                }

                ++i;
                addr += 2;
            }
        }

        public override byte[] GetBytesFromConfig()
        {
            // Byte 0 is 1, byte 2 is the pending FilterTypeNew rather than the committed
            // FilterType, and the rest are zero; e.g. FilterTypeNew 4 gives {1,0,4,0,0,0,0,0,0,0}.
            return new byte[]
            {
                (byte) 1,
                0x00,
                FilterTypeNew,
                0x00,
                0x00,
                0x00,
                0x00,
                0x00,
                0x00,
                0x00
            };
        }

        /// <summary> Получить данные для записи из каждого канала и сложить в массив</summary>
        public override byte[] GetData()
        {
            // Input board: contributes no outgoing data.
            return null;
        }

        /// <summary> Разложить полученные данные из массива по каналам </summary>
        public override void SetData(byte[] data)
        {
            using (var stream = new MemoryStream(data))
            {
                using (var reader = new BinaryReader(stream))
                {
                    // Each channel takes the next little-endian Int16, so data needs 2 bytes per
                    // channel; a shorter array makes ReadInt16 throw EndOfStreamException, and
                    // extra bytes are ignored.
                    foreach (var ch in ChannelList)
                    {
                        ch.Data = reader.ReadInt16();
                    }
                }
            }
        }
    }
}
