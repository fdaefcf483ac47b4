using Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel;
using Dalmemex.Configurator.Devices.Common;
using System;
using System.IO;

namespace Dalmemex.Configurator.Devices.CellularDevice.Cell
{
    /// <summary> Плата аналогового вывода AO4 </summary>
    internal sealed class CellAO4ViewModel : CellBaseViewModel
    {
        /// <summary> Тип платы </summary>
        public override Dalmemex.Common.CellType CellType
        {
            get { return Dalmemex.Common.CellType.CELL_TYPE_AO4; }
        }

        public CellAO4ViewModel(byte cellNum,  byte firstChannelNum, bool cpu2) : 
            base(cellNum, firstChannelNum)
        {
            Name = $"AO4";

            byte i = 0;
            byte addr = 0;
            // Two channels are created although the board is named AO4. Each is an Int16 output at
            // addresses 0 and 2.
            while (i < 2)
            {
                if (cpu2)
                {
                    DataPointCPU2 dp = new DataPointCPU2(
                        0, Common.CP.DataTypes.kDataTypeInt16, 0);
                    ChannelAOViewModel ch = new ChannelAOViewModel(
                        (byte)(i + firstChannelNum), dp);
                    ch.ParameterChanged += Ch_ParameterChanged;
                    ChannelList.Add(ch);
                }
                else
                {
                    ChannelAOViewModel ch = new ChannelAOViewModel(
                        (byte)(i + firstChannelNum));
                    ch.ParameterChanged += Ch_ParameterChanged;
                    ChannelList.Add(ch);

                    DataPointMy dataPoint = new DataPointMy(ch.Name,
                        DataAreaType.Output, Dalmemex.Common.SystemDataType.SignedLEInt16, addr);
                    DataPointList.Add(dataPoint);
                }

                ++i;
                addr += 2;
            }
        }
        
        /// <summary> Получить данные для записи из каждого канала и сложить в массив </summary>
        public override byte[] GetData()
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream))
                {
                    // The cast throws InvalidCastException if ChannelList holds anything other
                    // than ChannelAOViewModel.
                    foreach (ChannelAOViewModel ch in ChannelList)
                    {
                        // Заполняем значениями каждого канала
                        writer.Write(Convert.ToInt16(Convert.ToSingle(ch.Data) * (float)163.84));
                    }
                }
                return stream.ToArray();
            }
        }

        /// <summary> Разложить полученные данные из массива по каналам </summary>
        public override void SetData(byte[] data)
        {
            using (var stream = new MemoryStream(data))
            {
                using (var reader = new BinaryReader(stream))
                {
                    foreach (ChannelAOViewModel ch in ChannelList)
                    {
                        // The value is read even when it is discarded, so the stream position
                        // stays aligned with the next channel. It is scaled back by the factor
                        // GetData applies.
                        short dataFromDevice = reader.ReadInt16();
                        // Если канал сеайс не редактируется
                        if (!ch.NeedToUpdate)
                            ch.Data = dataFromDevice / (float)163.84;
                    }
                }
            }
        }
    }
}
