/*
 * Models a four-channel discrete-output board whose channels map to bits 0 to 3 of one byte.
 * GetData packs the channels' values into that byte for writing, and SetData unpacks the device's
 * byte back into them. Data points are built as on the DI2 board but in the output area. The class
 * is the base of the DO6 board.
 */
using System;
using Dalmemex.Common;
using Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel;
using Dalmemex.Configurator.Devices.Common;

namespace Dalmemex.Configurator.Devices.CellularDevice.Cell
{
    /// <summary> Плата дискретного вывода DO2 </summary>
    internal class CellDO2ViewModel : CellBaseViewModel
    {
        /// <summary> Тип платы</summary>
        public override CellType CellType
        {
            get { return CellType.CELL_TYPE_DO2; }
        }

        /// <summary> VM для платы дискретного вывода DO2</summary>
        public CellDO2ViewModel(byte cellNum, byte firstChannelNum, bool cpu2) :
            base(cellNum, firstChannelNum)
        {
            Name = $"DO2";

            byte i = 0;
            byte addr = 0;
            byte bit = 0;
            while (i < 4)
            {
                if (cpu2)
                {
                    Devices.Common.DataPointCPU2 dp = new Devices.Common.DataPointCPU2(
                        0, Common.CP.DataTypes.kDataTypeBool, bit);
                    ChannelDOViewModel ch = new ChannelDOViewModel(
                        (byte)(i + firstChannelNum), dp);
                    ch.ParameterChanged += Ch_ParameterChanged;
                    ChannelList.Add(ch);

                    // Bit advances per channel and wraps to the next addr byte after 8; here only
                    // bits 0 to 3 of address 0 are used.
                    ++bit;
                    if (bit == 8)
                    {
                        ++addr;
                        bit = 0;
                    }
                }
                else
                {
                    ChannelDOViewModel ch = new ChannelDOViewModel(
                        (byte)(i + firstChannelNum));
                    ch.ParameterChanged += Ch_ParameterChanged;
                    ChannelList.Add(ch);

                    DataPointMy dataPoint = new DataPointMy(
                        ch.Name, DataAreaType.Output, addr, bit);
                    DataPointList.Add(dataPoint);

                    ++bit;
                    if (bit == 8)
                    {
                        ++addr;
                        bit = 0;
                    }
                }

                ++i;
            }
        }

        public override byte[] GetBytesFromConfig()
        {
            // Ten zero bytes: no board-specific settings are sent.
            return new byte[10];
        }

        /// <summary> Получить данные для записи и закинуть в байт </summary>
        public override byte[] GetData()
        {
            byte result = 0;
            // Channel i sets bit i when its value converts to true, e.g. channels 0 and 3 on give
            // 0x09; the result is always a one-byte array.
            for (int i = 0; i < ChannelList.Count; i++)
            {
                bool data = Convert.ToBoolean(
                    (ChannelList[i] as ChannelDOViewModel).Data);
                // Если True
                if (data)
                {
                    result |= (byte) (1 << i);
                }
            }
            return new byte[] { result };
        }

        /// <summary> Разложить полученные данные из байта по каналам </summary>
        public override void SetData(byte[] data)
        {
            // data[0] must exist or IndexOutOfRangeException is thrown; bit i feeds channel i,
            // e.g. 0x09 sets channels 0 and 3, except for channels still being edited, whose
            // pending value is kept.
            byte status = data[0];
            for (int i = 0; i < ChannelList.Count; i++)
            {
                var ch = ChannelList[i] as ChannelDOViewModel;
                // Если канал сеайс не редактируется
                if (!ch.NeedToUpdate)
                {
                    bool buf = Convert.ToBoolean(status & (1 << i));
                    ch.SetDataFromDevice(buf);
                }                
            }
        }
    }
}
