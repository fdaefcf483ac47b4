/*
 * Models a 32-channel digital input module whose inputs arrive as four bytes, one bit per channel.
 * The constructor creates the channels and gives each a data point at byte ch/8, bit ch%8.
 * ReadData reads the input area and SetData spreads each byte's bits over eight channels with the
 * same layout. SerializeSpecPrm and DeserializeSpecPrm exchange one minimum-duration setting per
 * channel in ComponentList order, and the Load*Views methods fill the option explorer from
 * optionViewsDict.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Dalmemex.Common;
using Dalmemex.Configurator.Common;
using Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel;
using Dalmemex.Configurator.Devices.Common;

namespace Dalmemex.Configurator.Devices.TADIO3V2
{
    internal sealed class TADIO3V2DI32ViewModel : TADIO3V2BaseViewModel
    {
        #region Constant

        /// <summary>
        /// 32 channels, packed eight per byte into the 4-byte input area.
        /// </summary>
        private const byte MaxNumberOfChannels = 32;

        #region Public Properties

        /// <summary>
        /// Exposes the single-entry list _WaitMessage as a non-generic IEnumerable.
        /// </summary>
        public IEnumerable WaitMessage
        {
            get
            {
                return this._WaitMessage;
            }
        }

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

        #endregion

        #region Public Properties

        /// <summary>
        /// There is no calibration view, so factory reset and firmware update take ids 3 and 4, and
        /// the design and debug ids run from 5 to 9.
        /// </summary>
        protected override Dictionary<int, string> optionViewsDict { get; } = new Dictionary<int, string>
        {
            {0, "Config.General"}, {1, "Config.Channels"}, {2, "Config.Diagnostics"}, {3, "Config.FactoryReset"}, {4, "Config.FirmwareUpdate"},
            {5, "Design.General"}, {6, "Design.Channels"}, {7, "Design.IOTagBinding"},
            {8, "Debugging.TagViewer"}, {9, "Debugging.Diagnostics"}
        };
        #endregion

        private List<string> _WaitMessage = new List<string> { "Please Wait..." };

        public TADIO3V2DI32ViewModel()
        {
            type = DeviceType.TADIO3V2_DI32;
            Name = "T-DI32";
            PrmStructure = true;
            RedundancySupp = true;
            modules.Add(ModuleTypes.MODULE_DI32);

            for (byte ch = 0; ch < MaxNumberOfChannels; ch++)
            {
                var channel = new ChannelDIViewModel(ch);
                channel.ParameterChanged += Component_ParameterChangedAsync;
                ComponentList.Add(channel);
            }
            // Post initialization of ComponentList
            uint offset = 0;
            // offset is the byte and bit the position within it. After every eighth channel, bit
            // wraps to 0 and offset advances, so channel 10 lands at byte 1, bit 2 and channel 31
            // at byte 3, bit 7.
            byte bit = 0;
            for (byte ch = 0; ch < MaxNumberOfChannels; ch++)
            {
                var channel = (ChannelDIViewModel)ComponentList[ch];
                var dataPoint = new DataPointMy(channel.Name, DataAreaType.InputRead, offset, bit);
                DataPointList.Add(dataPoint);

                bit++;
                if (8 == bit)
                {
                    offset++;
                    bit = 0;
                }
            }

            // Input area size: 32 bits = 4 bytes.
            iDataSize = 4;
        }

        #region Normal Methods

        /// <summary>
        /// The Функции group shares ViewId 3 with its factory reset child, so choosing the group
        /// opens Config.FactoryReset.
        /// </summary>
        protected override void LoadConfigViews()
        {
            OptionExplorerItems.Clear();
            OptionExplorerItems.Add(new OptionExplorerItem("Общие", 0));
            OptionExplorerItems.Add(new OptionExplorerItem("Каналы ВВ", 1));
            OptionExplorerItems.Add(new OptionExplorerItem("Диагностика", 2));

            OptionExplorerItem function = new OptionExplorerItem("Функции", 3);
            function.AddChild(new OptionExplorerItem("Сброс до зав.", 3));
            function.AddChild(new OptionExplorerItem("Обновление ПО", 4));
            OptionExplorerItems.Add(function);

            SelectedOption = optionViewsDict[OptionExplorerItems[0].ViewId];
            OptionExplorerItems[0].IsSelected = true;
        }

        protected override void LoadDesignViews()
        {
            OptionExplorerItems.Clear();
            OptionExplorerItems.Add(new OptionExplorerItem("Общие", 5));
            OptionExplorerItems.Add(new OptionExplorerItem("Каналы ВВ", 6));
            OptionExplorerItems.Add(new OptionExplorerItem("Привязка с ТПП", 7));


            SelectedOption = optionViewsDict[OptionExplorerItems[0].ViewId];
            OptionExplorerItems[0].IsSelected = true;
        }

        protected override void LoadDebugViews()
        {
            OptionExplorerItems.Clear();
            OptionExplorerItems.Add(new OptionExplorerItem("Просмотр тегов", 8));
            OptionExplorerItems.Add(new OptionExplorerItem("Диагностика", 9));
            SelectedOption = optionViewsDict[OptionExplorerItems[0].ViewId];
            OptionExplorerItems[0].IsSelected = true;
        }

        /// <summary>
        /// The returned status is that of the input read, and SetData runs only when that read
        /// succeeds.
        /// </summary>
        public override bool ReadData()
        {
            base.ReadData();

            byte[] data;

            //Read all input registers from the device
            var status = shell.Connection.ZBusMaster.ReadSlaveInputs(this.Address, out data);
            if (status == true)
            {
                this.SetData(data);
            }

            return status;
        }
        #region Interface Methods

        /// <summary>
        /// Each data byte fills 8 channels, bit i going to channel byteIndex*8 + i. More than 4 bytes
        /// would index past the 32 channels in ComponentList.
        /// </summary>
        public override void SetData(byte[] data)
        {
            for (int byteIndex = 0; byteIndex < data.Length; byteIndex++)
            {
                int databyte = data[byteIndex];

                for (int i = 0; i < 8; i++)
                {
                    int channelIndex = byteIndex * 8 + i;
                    ChannelDIViewModel dichannel = this.ComponentList[channelIndex] as ChannelDIViewModel;
                    // For example, data[1] = 0x05 sets channels 8 and 10 true and channels 9 and
                    // 11–15 false.
                    bool bValue = Convert.ToBoolean(databyte & (1 << i));
                    dichannel.SetData(bValue);
                }
            }
        }

        /// <summary>
        /// Parameter block: a header with Length 34 and Type 129, then channel.MinimumDurationNew
        /// for each channel in ComponentList order.
        /// </summary>
        protected override byte[] SerializeSpecPrm()
        {
            var prmBlockHeader = new Dalmemex.ZBUS.Device.ZBusSlavePrmBlockHeader
            {
                Length = 34,
                Type = 129
            };
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(Utility.GetBytes(prmBlockHeader));
                    foreach (ChannelDIViewModel channel in ComponentList)
                    {
                        writer.Write(channel.MinimumDurationNew); //Потдержка длины импулься
                    }
                }
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads one byte per channel in the order SerializeSpecPrm writes them; only
        /// MinimumDuration is set here. Data shorter than 32 bytes makes BinaryReader throw
        /// EndOfStreamException.
        /// </summary>
        protected override void DeserializeSpecPrm(byte[] data)
        {
            using (MemoryStream stream = new MemoryStream(data))
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    foreach (ChannelDIViewModel channel in ComponentList)
                    {
                        channel.MinimumDuration = reader.ReadByte();
                    }
                }
            }
        }
        #endregion
        #endregion
    }
}
