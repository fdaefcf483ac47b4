/*
 * Models a 16-channel analog input module. The constructor builds the sixteen channel view models
 * and the data points that map each channel's failure bit and float value. The other methods move
 * data between those channels and the device through the connection's ZBusMaster. ReadData reads
 * the input area and hands it to SetData, which unpacks one float per channel; SerializeSpecPrm
 * and DeserializeSpecPrm exchange one signal-type byte per channel. Calibration offset and gain
 * are read per channel from the service indexes that SlotServiceAdd registers, and calibration
 * events raised by a channel become writes to that channel's command index. Every per-channel step
 * walks ComponentList in index order and casts each entry to ChannelAI3ViewModel, so the list must
 * hold only the channels the constructor added.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Dalmemex.Common;
using Dalmemex.Configurator.Common;
using System;
using System.Threading.Tasks;
using Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel;
using Dalmemex.Configurator.Devices.Common;
using Dalmemex.ZBUS.Device;

namespace Dalmemex.Configurator.Devices.TADIO3V2
{
    internal sealed class TADIO3V2AI16ViewModel : TADIO3V2BaseViewModel
    {
        #region Constant

        /// <summary>
        /// Sixteen channels. This count drives the channel loops, the 64-byte input area (16 ×
        /// 4-byte floats) and the range of per-channel service indexes.
        /// </summary>
        private const byte MaxNumberOfChannels = 16;
        /// <summary>
        /// First service index of the per-channel block. Channel ch owns the four indexes ch*4+16
        /// to ch*4+19, so channel 0 uses 16–19 and channel 15 uses 76–79.
        /// </summary>
        private static readonly byte BasicDeviceChannelIndexBase = 16;

        #endregion

        #region Public Properties
        /// <summary>
        /// Diagnostic block length: 12 bytes, growing to 20 when RedundantReq is set.
        /// </summary>
        public override byte DiagDataSize
        {
            get
            {
                byte size = 12;
                if (RedundantReq)
                    size += 8;

                return size;
            }
        }

        /// <summary>
        /// Maps each explorer item's ViewId to a view key. The Load*Views methods look up the first
        /// item's id here, so every id they use must be a key.
        /// </summary>
        protected override Dictionary<int, string> optionViewsDict { get; } = new Dictionary<int, string>
        {
            {0, "Config.General"}, {1, "Config.Channels"}, {2, "Config.Diagnostics"}, {3, "Config.Calibration"}, {4, "Config.FactoryReset"},
            {5, "Config.FirmwareUpdate"},
            {6, "Design.General"}, {7, "Design.Channels"}, {8, "Design.IOTagBinding"},
            {9, "Debugging.TagViewer"}, {10, "Debugging.Diagnostics"}
        };

        /// <summary>
        /// Filled by the constructor with each channel in index order, in step with ComponentList.
        /// </summary>
        public List<ICalibratable> Calibratables { get; } = new List<ICalibratable>();

        /// <summary>
        /// Channels must be in ComponentList before the second data-point loop runs, because that
        /// loop casts ComponentList[ch] to take each channel's name.
        /// </summary>
        public TADIO3V2AI16ViewModel()
        {
            type = DeviceType.TADIO3V2_AI16;
            Name = "T-AI16";
            PrmStructure = true;
            RedundancySupp = true;
            modules.Add(ModuleTypes.MODULE_AI16);

            for (byte ch = 0; ch < MaxNumberOfChannels; ch++)
            {
                var channel = new ChannelAI3ViewModel(ch);
                if (null != channel)
                {
                    Calibratables.Add(channel);
                    // Both calibration events are routed to the handlers at the end of the class,
                    // which turn them into bus writes to this channel's command index.
                    channel.CalibrateOffsetEvent += ChannelCalibrateOffsetEventHandler;
                    channel.CalibrateGainEvent += ChannelCalibrateGainEventHandler;
                    channel.ParameterChanged += Component_ParameterChangedAsync;
                }
                ComponentList.Add(channel);
            }

            // Post initialization of ComponentList
            DataPointList.Add(new DataPointMy("channel1_fail", DataAreaType.Input_Write, 11u, 0));
            // The failure flags sit in the Input_Write area. Channels 1–8 take bits 0–7 of byte 11
            // and channels 9–16 take bits 0–7 of byte 12: channel1_fail just above is byte 11, bit
            // 0, and channel10_fail below is byte 12, bit 1.
            DataPointList.Add(new DataPointMy("channel2_fail", DataAreaType.Input_Write, 11u, 1));
            DataPointList.Add(new DataPointMy("channel3_fail", DataAreaType.Input_Write, 11u, 2));
            DataPointList.Add(new DataPointMy("channel4_fail", DataAreaType.Input_Write, 11u, 3));
            DataPointList.Add(new DataPointMy("channel5_fail", DataAreaType.Input_Write, 11u, 4));
            DataPointList.Add(new DataPointMy("channel6_fail", DataAreaType.Input_Write, 11u, 5));
            DataPointList.Add(new DataPointMy("channel7_fail", DataAreaType.Input_Write, 11u, 6));
            DataPointList.Add(new DataPointMy("channel8_fail", DataAreaType.Input_Write, 11u, 7));
            DataPointList.Add(new DataPointMy("channel9_fail", DataAreaType.Input_Write, 12u, 0));
            DataPointList.Add(new DataPointMy("channel10_fail", DataAreaType.Input_Write, 12u, 1));
            DataPointList.Add(new DataPointMy("channel11_fail", DataAreaType.Input_Write, 12u, 2));
            DataPointList.Add(new DataPointMy("channel12_fail", DataAreaType.Input_Write, 12u, 3));
            DataPointList.Add(new DataPointMy("channel13_fail", DataAreaType.Input_Write, 12u, 4));
            DataPointList.Add(new DataPointMy("channel14_fail", DataAreaType.Input_Write, 12u, 5));
            DataPointList.Add(new DataPointMy("channel15_fail", DataAreaType.Input_Write, 12u, 6));
            DataPointList.Add(new DataPointMy("channel16_fail", DataAreaType.Input_Write, 12u, 7));

            // Each channel's measured value gets a Single data point in the InputRead area at
            // offset ch*4. Channel 0 sits at byte 0 and channel 15 at byte 60, ending at 64 =
            // iDataSize; SetData reads the same layout in the same order.
            uint offset = 0;
            for (byte ch = 0; ch < MaxNumberOfChannels; ch++)
            {
                // Position ch in ComponentList is channel ch because the first loop added the
                // channels in order.
                ChannelAI3ViewModel channel = (ChannelAI3ViewModel)ComponentList[ch];
                DataPointMy dataPoint = new DataPointMy(channel.Name, DataAreaType.InputRead, SystemDataType.Single, offset);
                DataPointList.Add(dataPoint);
                offset += 4;
            }

            // Input area size in bytes: 16 channels × 4 bytes.
            iDataSize = 64;
        }
        #endregion

        #region Normal Methods

        /// <summary>
        /// The Функции group and its first child both carry ViewId 3, so choosing the group opens
        /// Config.Calibration; ids 4 and 5 open factory reset and firmware update. The first item,
        /// id 0 (Config.General), is selected on load.
        /// </summary>
        protected override void LoadConfigViews()
        {
            this.OptionExplorerItems.Clear();
            this.OptionExplorerItems.Add(new OptionExplorerItem("Общие", 0));
            this.OptionExplorerItems.Add(new OptionExplorerItem("Каналы ВВ", 1));
            this.OptionExplorerItems.Add(new OptionExplorerItem("Диагностика", 2));


            OptionExplorerItem function = new OptionExplorerItem("Функции", 3);

            function.AddChild(new OptionExplorerItem("Калибровка", 3));

            function.AddChild(new OptionExplorerItem("Сброс до зав.", 4));
            function.AddChild(new OptionExplorerItem("Обновление ПО", 5));

            this.OptionExplorerItems.Add(function);

            this.SelectedOption = optionViewsDict[this.OptionExplorerItems[0].ViewId];
            this.OptionExplorerItems[0].IsSelected = true;
        }

        /// <summary>
        /// Design views use ids 6–8, and Design.General is selected on load.
        /// </summary>
        protected override void LoadDesignViews()
        {
            this.OptionExplorerItems.Clear();
            this.OptionExplorerItems.Add(new OptionExplorerItem("Общие", 6));
            this.OptionExplorerItems.Add(new OptionExplorerItem("Каналы ВВ", 7));
            this.OptionExplorerItems.Add(new OptionExplorerItem("Привязка с ТПП", 8));

            this.SelectedOption = optionViewsDict[this.OptionExplorerItems[0].ViewId];
            this.OptionExplorerItems[0].IsSelected = true;
        }

        /// <summary>
        /// Debug views use ids 9 and 10, and Debugging.TagViewer is selected on load.
        /// </summary>
        protected override void LoadDebugViews()
        {
            this.OptionExplorerItems.Clear();
            this.OptionExplorerItems.Add(new OptionExplorerItem("Просмотр тегов", 9));
            this.OptionExplorerItems.Add(new OptionExplorerItem("Диагностика", 10));
            
            this.SelectedOption = optionViewsDict[this.OptionExplorerItems[0].ViewId];
            this.OptionExplorerItems[0].IsSelected = true;
        }

        /// <summary>
        /// Returns false at once when the base read fails. Otherwise, for each channel, reads the
        /// offset from index ch*4+18 and the gain from index ch*4+19 (channel 1: 22 and 23) as
        /// 2-byte values. A failed read leaves that channel's previous value and does not change
        /// the true result.
        /// </summary>
        protected override async Task<bool> ReadConfigFromDeviceAsync(IConnection connection)
        {
            if (false == await base.ReadConfigFromDeviceAsync(connection))
                return false;

            Stopwatch sw = Stopwatch.StartNew();

            for (byte ch = 0; ch < MaxNumberOfChannels; ch++)
            {
                // regData is reused for both reads; BitConverter.ToUInt16 decodes its first two
                // bytes in the host's byte order.
                byte[] regData;

                // Калибровка - Смещение
                if (ZBusMasterStatus.OK == connection.ZBusMaster.SlotServiceRead(Address,
                    TADIO3V2BaseViewModel.BasicDeviceSlot,
                    (Convert.ToByte(ch * 4 + BasicDeviceChannelIndexBase + 2)),
                    2, out regData))
                {
                    (this.ComponentList[Convert.ToInt32(ch)] as ChannelAI3ViewModel).Offset =
                        BitConverter.ToUInt16(regData, 0);
                }
                // Калибровка - Усиление
                if (ZBusMasterStatus.OK == connection.ZBusMaster.SlotServiceRead(Address,
                    TADIO3V2BaseViewModel.BasicDeviceSlot,
                    (Convert.ToByte(ch * 4 + BasicDeviceChannelIndexBase + 3)),
                    2, out regData))
                {
                    (this.ComponentList[Convert.ToInt32(ch)] as ChannelAI3ViewModel).Gain =
                        BitConverter.ToUInt16(regData, 0);
                }

            }

            // The elapsed time is only written to the console.
            sw.Stop();
            Console.WriteLine("ReadConfigFromDeviceAsync " + sw.ElapsedMilliseconds);
            return true;
        }

        /// <summary>
        /// The input area is read in one call and unpacked by SetData only on success, so channels
        /// keep their last values when the read fails. The returned status is that of this read.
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

        /// <summary>
        /// Parameter block: a header with Length 18 and Type 129, followed by one SignalTypeNew
        /// byte per channel in ComponentList order, 16 bytes after the header.
        /// </summary>
        protected override byte[] SerializeSpecPrm()
        {
            var prmBlockHeader = new Dalmemex.ZBUS.Device.ZBusSlavePrmBlockHeader
            {
                Length = 18,
                Type = 129
            };
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(Utility.GetBytes(prmBlockHeader));
                    foreach (ChannelAI3ViewModel channel in ComponentList)
                    {
                        writer.Write((byte)channel.SignalTypeNew);
                    }
                }
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads one byte per channel from the start of data, in the order SerializeSpecPrm writes
        /// them. It sets both SignalType and SignalTypeNew, so no change is left pending. Fewer
        /// than 16 bytes makes BinaryReader throw EndOfStreamException.
        /// </summary>
        protected override void DeserializeSpecPrm(byte[] data)
        {
            using (MemoryStream stream = new MemoryStream(data))
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    foreach (ChannelAI3ViewModel channel in ComponentList)
                    {
                        channel.SignalType = (MeasuringRange)reader.ReadByte();
                        channel.SignalTypeNew = channel.SignalType;
                    }
                }
            }
        }

        #endregion

        #region Interface Methods

        /// <summary>
        /// Reads one 4-byte little-endian float per channel in ComponentList order, matching the
        /// data points at offsets 0, 4 … 60. At least 64 bytes are needed, and trailing bytes are
        /// ignored.
        /// </summary>
        public override void SetData(byte[] data)
        {

            using (MemoryStream stream = new MemoryStream(data))
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    foreach (var component in this.ComponentList)
                    {
                        var channel = component as ChannelAI3ViewModel;
                        channel.SetData(reader.ReadSingle());
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Adds four indexes per channel to the basic device slot. ch*4+16 is one byte, read-write,
        /// and is the command index the calibration handlers write; ch*4+17 is one byte, read-only.
        /// ch*4+18 and ch*4+19 are two bytes each, read-only, and ReadConfigFromDeviceAsync reads
        /// them back as offset and gain. Each carries Params {0x00, ch}.
        /// </summary>
        protected override void SlotServiceAdd()
        {
            base.SlotServiceAdd();

            // If slotIndexList has no entry with the BasicDeviceSlot id, Find returns null and the
            // first slot.IndexList.Add throws NullReferenceException.
            var slot = this.slotIndexList.Find(x => x.Id == TADIO3V2AI16ViewModel.BasicDeviceSlot);
            for (byte i = 0; i < MaxNumberOfChannels; i++)
            {
                var index = new ZBUS.Index
                {
                    Id = Convert.ToByte(i * 4 + TADIO3V2AI16ViewModel.BasicDeviceChannelIndexBase),
                    DataType = ZBUS.ZBusDataType.kDataTypeUInt8,
                    Data = new byte[1],
                    Access = ZBUS.IndexAccess.ReadWrite,
                    Params = new byte[] { 0x00, i }
                };
                slot.IndexList.Add(index);
                index = new ZBUS.Index
                {
                    Id = Convert.ToByte(i * 4 + TADIO3V2AI16ViewModel.BasicDeviceChannelIndexBase + 1),
                    DataType = ZBUS.ZBusDataType.kDataTypeUInt8,
                    Data = new byte[1],
                    Access = ZBUS.IndexAccess.Read,
                    Params = new byte[] { 0x00, i }
                };
                slot.IndexList.Add(index);
                index = new ZBUS.Index
                {
                    Id = Convert.ToByte(i * 4 + TADIO3V2AI16ViewModel.BasicDeviceChannelIndexBase + 2),
                    DataType = ZBUS.ZBusDataType.kDataTypeUInt16,
                    Data = new byte[2],
                    Access = ZBUS.IndexAccess.Read,
                    Params = new byte[] { 0x00, i }
                };
                slot.IndexList.Add(index);
                index = new ZBUS.Index
                {
                    Id = Convert.ToByte(i * 4 + TADIO3V2AI16ViewModel.BasicDeviceChannelIndexBase + 3),
                    DataType = ZBUS.ZBusDataType.kDataTypeUInt16,
                    Data = new byte[2],
                    Access = ZBUS.IndexAccess.Read,
                    Params = new byte[] { 0x00, i }
                };
                slot.IndexList.Add(index);
            }
        }
        /// <summary>
        /// Maps a channel to its command index: its position in ComponentList × 4 + 16. For
        /// example, the third channel (position 2) gives 24. Returns -1 when the object is not in
        /// the list.
        /// </summary>
        private int GetChannelIndex(object component)
        {
            int compIndex = ComponentList.IndexOf(component);
            if (-1 == compIndex)
                return -1;

            return compIndex * 4 + BasicDeviceChannelIndexBase;
        }
        /// <summary>
        /// Writing 0x00 to the channel's command index triggers zero-point calibration. The result
        /// is logged and handed back to the wizard.
        /// </summary>
        private void ChannelCalibrateOffsetEventHandler(object sender, CalibrateEventArgs e)
        {
            string status = "Error";

            int index = GetChannelIndex(sender);
            if ((-1 != index) &&
                (ZBusMasterStatus.OK ==
                shell.Connection.ZBusMaster.SlotServiceWrite(Address, BasicDeviceSlot, Convert.ToByte(index), new byte[] { 0x00 })))
            {
                status = "OK";
            }

            shell.Logger.Info((sender as ChannelAI3ViewModel).Name + ": Калибровка 0 => " + status);
            e.Result = status == "OK";
        }
        /// <summary>
        /// Same flow as the offset handler, but writes 0x01 to the channel's command index and logs
        /// the 100 point. e.Result is true only when the index was found and the write returned OK.
        /// </summary>
        private void ChannelCalibrateGainEventHandler(object sender, CalibrateEventArgs e)
        {
            string status = "Error";

            int index = GetChannelIndex(sender);
            if ((-1 != index) &&
                (ZBusMasterStatus.OK ==
                shell.Connection.ZBusMaster.SlotServiceWrite(Address, BasicDeviceSlot, Convert.ToByte(index), new byte[] { 0x01 })))
            {
                status = "OK";
            }

            shell.Logger.Info((sender as ChannelAI3ViewModel).Name + ": Калибровка 100 => " + status);
            e.Result = status == "OK";
        }

    }
}
