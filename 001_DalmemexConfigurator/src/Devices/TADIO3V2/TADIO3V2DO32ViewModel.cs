/*
 * Models a 32-channel digital output module whose outputs are exchanged with the device as four
 * bytes, one bit per channel at byte ch/8, bit ch%8. GetData packs the channels' current values
 * into that buffer and clears their NeedToUpdate flags. ReadData writes that buffer to the device
 * before reading the outputs back. SetData applies the read-back only to channels with no pending
 * change, so a value set after GetData is not overwritten. Per-channel timeout behaviour is
 * exchanged as parameter data in ComponentList order.
 */
using System;
using System.Collections.Generic;
using Dalmemex.Common;
using Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel;
using Dalmemex.Configurator.Devices.Common;
using Dalmemex.ZBUS.Device;

namespace Dalmemex.Configurator.Devices.TADIO3V2
{
    internal sealed class TADIO3V2DO32ViewModel : TADIO3V2BaseViewModel
    {
        #region Constant

        /// <summary>
        /// 32 channels, eight per byte in the 4-byte output area.
        /// </summary>
        private const byte MaxNumberOfChannels = 32;

        #endregion

        #region Public Properties

        /// <summary>
        /// Diagnostic block length: 6 bytes, or 14 with RedundantReq.
        /// </summary>
        public override byte DiagDataSize
        {
            get
            {
                byte size = 6;
                if (RedundantReq)
                    size += 8;

                return size;
            }
        }

        #endregion

        /// <summary>
        /// Same view ids as the digital input module: there is no calibration view, so factory
        /// reset and firmware update are 3 and 4.
        /// </summary>
        protected override Dictionary<int, string> optionViewsDict { get; } = new Dictionary<int, string>
        {
            {0, "Config.General"}, {1, "Config.Channels"}, {2, "Config.Diagnostics"}, {3, "Config.FactoryReset"}, {4, "Config.FirmwareUpdate"},
            {5, "Design.General"}, {6, "Design.Channels"}, {7, "Design.IOTagBinding"},
            {8, "Debugging.TagViewer"}, {9, "Debugging.Diagnostics"}
        };

        public TADIO3V2DO32ViewModel()
        {
            type = DeviceType.TADIO3V2_DO32;
            RedundancySupp = true;
            Name = "T-DO32";
            PrmStructure = true;
            modules.Add(ModuleTypes.MODULE_DO32);

            for (byte ch = 0; ch < MaxNumberOfChannels; ch++)
            {
                var channel = new ChannelDOViewModel(ch);
                channel.ParameterChanged += Component_ParameterChangedAsync;
                ComponentList.Add(channel);
            }

            // Post initialization of ComponentList
            uint offset = 0;
            // Same byte/bit walk as the input module, but in the Output area: channel 17 lands at
            // byte 2, bit 1.
            byte bit = 0;
            for (byte ch = 0; ch < MaxNumberOfChannels; ch++)
            {
                var channel = (ChannelDOViewModel)ComponentList[ch];
                var dataPoint = new DataPointMy(channel.Name, DataAreaType.Output, offset, bit);
                DataPointList.Add(dataPoint);

                bit++;
                if (8 == bit)
                {
                    offset++;
                    bit = 0;
                }
            }

            // Output area size: 32 bits = 4 bytes. Unlike the input modules, this sets qDataSize
            // rather than iDataSize.
            qDataSize = 4;
        }

        #region Normal Methods

        /// <summary>
        /// The Функции group shares ViewId 3 with its factory reset child, so choosing the group
        /// opens Config.FactoryReset.
        /// </summary>
        protected override void LoadConfigViews()
        {
            this.OptionExplorerItems.Clear();
            this.OptionExplorerItems.Add(new OptionExplorerItem("Общие", 0));
            this.OptionExplorerItems.Add(new OptionExplorerItem("Каналы ВВ", 1));
            this.OptionExplorerItems.Add(new OptionExplorerItem("Диагностика", 2));

            OptionExplorerItem function = new OptionExplorerItem("Функции", 3);
            function.AddChild(new OptionExplorerItem("Сброс до зав.", 3));
            function.AddChild(new OptionExplorerItem("Обновление ПО", 4));

            this.OptionExplorerItems.Add(function);

            this.SelectedOption = optionViewsDict[this.OptionExplorerItems[0].ViewId];
            this.OptionExplorerItems[0].IsSelected = true;
        }

        protected override void LoadDesignViews()
        {
            this.OptionExplorerItems.Clear();
            this.OptionExplorerItems.Add(new OptionExplorerItem("Общие", 5));
            this.OptionExplorerItems.Add(new OptionExplorerItem("Каналы ВВ", 6));
            this.OptionExplorerItems.Add(new OptionExplorerItem("Привязка с ТПП", 7));

            this.SelectedOption = optionViewsDict[this.OptionExplorerItems[0].ViewId];
            this.OptionExplorerItems[0].IsSelected = true;
        }

        protected override void LoadDebugViews()
        {
            this.OptionExplorerItems.Clear();
            this.OptionExplorerItems.Add(new OptionExplorerItem("Просмотр тегов", 8));
            this.OptionExplorerItems.Add(new OptionExplorerItem("Диагностика", 9));
            this.SelectedOption = optionViewsDict[this.OptionExplorerItems[0].ViewId];
            this.OptionExplorerItems[0].IsSelected = true;
        }

        /// <summary>
        /// The outputs are written before they are read back, and only when the station answers
        /// its diagnostic read; the result is that of the read-back. GetData clears every channel's
        /// NeedToUpdate while it builds the buffer, so after the write the read-back value is
        /// applied to all channels.
        /// </summary>
        public override bool ReadData()
        {
            if (!base.ReadData())
                return false;
            {
                var connection = shell.Connection;

                //Write all output registers
                connection.ZBusMaster.WriteSlaveOutputs(this.Address, this.GetData());

                //Read all output registers from the device
                byte[] data = default(byte[]);
                var status = connection.ZBusMaster.ReadSlaveOutputs(this.Address, out data);
                if (status == true)
                {
                    this.SetData(data);
                }
                return status;
            }
        }

        #region Interface Methods

        /// <summary>
        /// Bit i of byte b belongs to channel b*8+i. Channels whose NeedToUpdate is set are
        /// skipped, so a change made after GetData cleared the flags survives the read-back; the
        /// rest take the device value through SetDataFromDevice. More than four bytes would index
        /// past the 32 channels.
        /// </summary>
        public override void SetData(byte[] data)
        {
            for (int byteIndex = 0; byteIndex < data.Length; byteIndex++)
            {
                int databyte = data[byteIndex];

                for (int i = 0; i < 8; i++)
                {
                    int channelIndex = byteIndex * 8 + i;

                    ChannelDOViewModel dochannel = this.ComponentList[channelIndex] as ChannelDOViewModel;

                    if (!dochannel.NeedToUpdate)
                    {
                        bool bValue = Convert.ToBoolean(databyte & (1 << i));
                        dochannel.SetDataFromDevice(bValue);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the 4-byte output image: bit j of byte i comes from channel i*8+j and is set when
        /// Convert.ToBoolean(channel.Data) is true. For example, with only channels 0 and 9 on, the
        /// result is {0x01, 0x02, 0x00, 0x00}.
        /// </summary>
        public override byte[] GetData()
        {
            byte[] returnValue = new byte[4];

            for (int i = 0; i < 4; i++)
            {
                ushort value = 0;
                for (int j = 0; j < 8; j++)
                {
                    int index = i * 8 + j;

                    ChannelDOViewModel channel = this.ComponentList[index] as ChannelDOViewModel;

                    // Clearing the flag marks the channel's value as handed over for the write,
                    // which lets SetData replace it with the read-back.
                    channel.NeedToUpdate = false;

                    if (Convert.ToBoolean(channel.Data))
                        value |= (ushort)(1 << j);
                }

                // value holds only bits 0–7, so it never exceeds 0xFF and Convert.ToByte cannot
                // overflow.
                returnValue[i] = Convert.ToByte(value);
            }

            return returnValue;
        }

        /// <summary>
        /// Parameter block: a header with Length 34 and Type 129, then TimeoutBehaviorNew for each
        /// channel in ComponentList order.
        /// </summary>
        protected override byte[] SerializeSpecPrm()
        {
            var prmBlockHeader = new Dalmemex.ZBUS.Device.ZBusSlavePrmBlockHeader
            {
                Length = 34,
                Type = 129
            };
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
            {
                using (System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream))
                {
                    writer.Write(Utility.GetBytes(prmBlockHeader));
                    foreach (ChannelDOViewModel channel in ComponentList)
                    {
                        writer.Write(channel.TimeoutBehaviorNew);
                    }
                }
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads one byte per channel in the order SerializeSpecPrm writes them and sets only
        /// TimeoutBehavior. Fewer than 32 bytes makes BinaryReader throw EndOfStreamException.
        /// </summary>
        protected override void DeserializeSpecPrm(byte[] data)
        {
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream(data))
            {
                using (System.IO.BinaryReader reader = new System.IO.BinaryReader(stream))
                {
                    foreach (ChannelDOViewModel channel in ComponentList)
                    {
                        channel.TimeoutBehavior = reader.ReadByte();
                    }
                }
            }
        }
        #endregion

        #endregion
    }
}
