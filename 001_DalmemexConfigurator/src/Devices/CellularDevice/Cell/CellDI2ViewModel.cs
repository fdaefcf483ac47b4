/*
 * Models a four-channel discrete-input board whose channels are tied to bits of a packed status
 * byte. Each channel gets its own DataPointCPU2 when cpu2 is set, or an input DataPointMy added to
 * DataPointList otherwise. SetData decodes the first received byte into the channels' boolean
 * values. The class is also the base of the DI5 board.
 */
using System;
using Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel;
using Dalmemex.Common;
using Dalmemex.Configurator.Devices.Common;

namespace Dalmemex.Configurator.Devices.CellularDevice.Cell
{
    /// <summary> Плата потенциального ввода DI2 </summary>
    internal class CellDI2ViewModel : CellBaseViewModel
    {
        /// <summary> Тип платы </summary>
        public override CellType CellType
        {
            get { return CellType.CELL_TYPE_DI2; }
        }

        public CellDI2ViewModel(byte cellNum, byte firstChannelNum, bool cpu2) :
            base(cellNum, firstChannelNum)
        {
            Name = $"DI2";

            byte i = 0;
            byte addr = 0;
            byte bit = 0;
            while (i < 4)
            {
                if (cpu2)
                {
                    Devices.Common.DataPointCPU2 dp = new Devices.Common.DataPointCPU2(
                        0, Common.CP.DataTypes.kDataTypeBool, bit);
                    Channel.ChannelDIViewModel ch = new Channel.ChannelDIViewModel(
                        (byte)(i + firstChannelNum), dp);
                    ch.ParameterChanged += Ch_ParameterChanged;
                    ChannelList.Add(ch);

                    // Bits fill a byte before addr moves on; with four channels bit runs 0 to 3
                    // and addr stays 0.
                    ++bit;
                    if (bit == 8)
                    {
                        ++addr;
                        bit = 0;
                    }
                }
                else
                {
                    Channel.ChannelDIViewModel ch = new Channel.ChannelDIViewModel(
                        (byte)(i + firstChannelNum));
                    ch.ParameterChanged += Ch_ParameterChanged;
                    ChannelList.Add(ch);

                    Devices.Common.DataPointMy dataPoint = new Devices.Common.DataPointMy(
                        ch.Name, Devices.Common.DataAreaType.Input, addr, bit);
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
            // Ten zero bytes: this board sends no settings of its own.
            return new byte[10];
        }

        public override byte[] GetData()
        {
            return null;
        }

        public override void SetData(byte[] data)
        {
            byte status = data[0];
            for (int i = 0; i < ChannelList.Count; i++)
            {
                var ch = ChannelList[i] as ChannelDIViewModel;
                // Bit i of the first byte drives channel i, e.g. status 0x05 sets channels 0 and 2
                // true and the rest false; an empty array throws IndexOutOfRangeException.
                bool buf = Convert.ToBoolean(status & (1 << i));
                ch.Data = buf;
            }
        }
    }
}
