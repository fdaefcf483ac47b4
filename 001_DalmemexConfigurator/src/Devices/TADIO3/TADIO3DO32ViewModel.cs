/*
 * View model for a 32-channel digital output module arranged as four cells of eight channels, with
 * channel index = cell * 8 + bit throughout. Each channel has one boolean data point and one
 * ChannelDOViewModel in ComponentList. ReadData packs the channels' current values with GetData
 * and sends them over the shell connection; GetData also clears each channel's NeedToUpdate flag.
 * SetData writes device-reported states back only into channels with no pending change. Serialize
 * and Deserialize carry one timeout-behaviour byte per channel, and Serialize commits each pending
 * TimeoutBehaviorNew.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Caliburn.Micro;
using Dalmemex.Common;
using Dalmemex.Configurator.Common;
using Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel;
using Dalmemex.Configurator.Devices.Common;
using Dalmemex.Configurator.Devices.Common.CP;
using Dalmemex.Modbus;

namespace Dalmemex.Configurator.Devices.TADIO3
{
    internal sealed class TADIO3DO32ViewModel : TADIO3BaseViewModel
    {
        /// <summary>
        /// GetData, SetData, Serialize and Deserialize all index ComponentList assuming exactly
        /// this many channels, in order.
        /// </summary>
        private const byte MaxNumberOfChannels = 32;

        private List<string> _WaitMessage = new List<string>()
        {
            "Please Wait..."
        };

        /// <summary>
        /// One dictionary serves config, design and debug views, so the enum values used as keys
        /// must all differ, or the initializer's Add throws when the instance is created.
        /// </summary>
        protected override Dictionary<int, string> optionViewsDict { get; } = new Dictionary<int, string>()
        {
            {(int) TADIO3ConfigOptionType.General, "Config.General"},
            {(int) TADIO3ConfigOptionType.Channels, "Config.Channels"},
            {(int) TADIO3ConfigOptionType.Diagnostic, "Config.Diagnostics"},
            {(int) TADIO3ConfigOptionType.Functions, "Config.FactoryReset"},

            {(int) TADIO3DesignOptionType.General, "Design.General"},
            {(int) TADIO3DesignOptionType.Channels, "Design.Channels"},

            {(int) TADIO3DebugOptionType.Channels, "Debugging.Channels"},
            {(int) TADIO3DebugOptionType.Diagnostic, "Debugging.Diagnostics"},
        };

        public IEnumerable WaitMessage
        {
            get { return _WaitMessage; }
        }

        public override byte CellsAmount
        {
            get { return 4; }
        }

        public TADIO3DO32ViewModel()
        {
            type = DeviceType.TADIO3DO32;
            Name = DeviceTypeHelper.ToString(type);

            // Data point ids cycle from 0 to 7 within each cell: channel 8 gets 0 again and
            // channel 13 gets 5.
            uint globalId = 0;
            for (byte i = 0; i < MaxNumberOfChannels; i++)
            {
                DataPointCPU2 dataPoint = new DataPointCPU2(0, DataTypes.kDataTypeBool, globalId++);
                DataPointList.Add(dataPoint);

                if (globalId == 8)
                {
                    globalId = 0;
                }

                ChannelDOViewModel viewModel = new ChannelDOViewModel(i, dataPoint);
                viewModel.ParameterChanged += Component_ParameterChanged;
                ComponentList.Add(viewModel);
            }
        }

        /// <summary>
        /// Operations appears, already expanded, only in advanced mode, and
        /// AdvancedModeChangedHandler calls this method again when that setting changes. The first
        /// entry is always General, which becomes both the selected item and the shown view.
        /// </summary>
        protected override void LoadConfigViews()
        {
            OptionExplorerItems.Clear();
            OptionExplorerItems.Add(new OptionExplorerItem(Common.Strings.General, (int) TADIO3ConfigOptionType.General));
            OptionExplorerItems.Add(new OptionExplorerItem(Common.Strings.ChannelsTADIO, (int) TADIO3ConfigOptionType.Channels));
            OptionExplorerItems.Add(new OptionExplorerItem(Common.Strings.Diagnosis, (int) TADIO3ConfigOptionType.Diagnostic));

            if( CfgViewModelBase.shell.AdvancedMode )
            {
                OptionExplorerItem functions = new OptionExplorerItem(Common.Strings.Operations, (int) TADIO3ConfigOptionType.Functions);
                functions.IsExpanded = true;
                OptionExplorerItems.Add(functions);
            }

            SelectedOption = optionViewsDict[OptionExplorerItems[0].ViewId];
            OptionExplorerItems[0].IsSelected = true;
        }

        protected override void LoadDesignViews()
        {
            OptionExplorerItems.Clear();
            OptionExplorerItems.Add(new OptionExplorerItem(Common.Strings.General, (int) TADIO3DesignOptionType.General));
            OptionExplorerItems.Add(new OptionExplorerItem(Common.Strings.ChannelsTADIO, (int) TADIO3DesignOptionType.Channels));

            SelectedOption = optionViewsDict[OptionExplorerItems[0].ViewId];
            OptionExplorerItems[0].IsSelected = true;
        }

        /// <summary>
        /// Debug mode has no General page, so Channels is selected first.
        /// </summary>
        protected override void LoadDebugViews()
        {
            OptionExplorerItems.Clear();
            OptionExplorerItems.Add(new OptionExplorerItem(Common.Strings.ChannelsTADIO, (int) TADIO3DebugOptionType.Channels));
            OptionExplorerItems.Add(new OptionExplorerItem(Common.Strings.Diagnosis, (int) TADIO3DebugOptionType.Diagnostic));

            SelectedOption = optionViewsDict[OptionExplorerItems[0].ViewId];
            OptionExplorerItems[0].IsSelected = true;
        }

        /// <summary>
        /// Sends the packed output states and discards the value ExchData returns, so the device's
        /// reply never reaches SetData here. A successful exchange sets Normal. A ModbusException
        /// sets Warning and returns false; any other exception propagates.
        /// </summary>
        public override bool ReadData()
        {
            IConnection connection = CfgViewModelBase.shell.Connection;
            try
            {
                byte[] data = GetData();
                connection.ExchData(Address, data);

                OnlineStatus = DeviceOnlineStatus.Normal;
                return true;
            }
            catch (ModbusException)
            {
            }

            OnlineStatus = DeviceOnlineStatus.Warning;
            return false;
        }

        /// <summary>
        /// Bit 0 of the first byte picks Warning or Normal. The layout expected is a 7-byte prefix
        /// followed by one state byte per cell, at most four. Fewer than 7 bytes makes the computed
        /// array length negative, and the allocation then throws.
        /// </summary>
        public override void SetData(byte[] data)
        {
            if ((data[0] & 0x1) == 1)
            {
                OnlineStatus = DeviceOnlineStatus.Warning;
            }
            else
            {
                OnlineStatus = DeviceOnlineStatus.Normal;
            }

            // Keeps everything after the 7-byte prefix, so an 11-byte reply leaves 4 state bytes,
            // one per cell.
            byte[] deviceData = new byte[data.Length - 7];
            System.Buffer.BlockCopy(data, 7, deviceData, 0, deviceData.Length);
            for (int i = 0; i < deviceData.Length; i++)
            {
                int res = deviceData[i];
                for (int j = 0; j < 8; j++)
                {
                    int index = (i * 8) + j;
                    ChannelDOViewModel component = ComponentList[index] as ChannelDOViewModel;
                    // A channel with an unsent edit keeps the user's value rather than the
                    // device's. GetData clears this flag when it packs the outputs.
                    if (component.NeedToUpdate == false)
                    {
                        bool value = Convert.ToBoolean(res & (1 << j));
                        component.SetDataFromDevice(value);
                    }
                }
            }
        }

        /// <summary>
        /// Packs the 32 outputs into 4 bytes, with bit j of byte i holding channel i*8+j. If
        /// channels 0 and 2 are on and the rest of cell 0 is off, byte 0 is 0x05. NeedToUpdate is
        /// cleared on every channel, so later SetData calls overwrite them with device values
        /// again.
        /// </summary>
        public override byte[] GetData()
        {
            byte[] data = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                // Only bits 0 to 7 are ever set, so the largest value is 0xFF and Convert.ToByte
                // cannot overflow.
                ushort res = 0;
                for (int j = 0; j < 8; j++)
                {
                    int index = (i * 8) + j;
                    ChannelDOViewModel component = ComponentList[index] as ChannelDOViewModel;
                    component.NeedToUpdate = false;
                    if (Convert.ToBoolean(component.Data))
                    {
                        res |= (ushort)(1 << j);
                    }
                }

                data[i] = Convert.ToByte(res);
            }

            return data;
        }

        /// <summary>
        /// Same header as the input module: type word, config byte with UseSpecCfg, watchdog time
        /// divided by 10 with truncation, fixed words and a 5-byte zero pad. The block that follows
        /// holds one timeout byte per channel, for 50 bytes in total.
        /// </summary>
        public override byte[] Serialize()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write((ushort)Type);
                    byte chCfg = (byte)CPChannelConfig.Common4Channels;
                    chCfg |= (byte)CPChannelConfig.UseSpecCfg;
                    writer.Write(chCfg);
                    writer.Write((ushort)(WDogTime / 10));
                    writer.Write((ushort)11);
                    writer.Write(new byte[5]);

                    writer.Write((ushort)35);

                    writer.Write((byte)0xA1);
                    foreach (ChannelDOViewModel component in ComponentList)
                    {
                        // The pending value is written and then committed to TimeoutBehavior, so
                        // serializing applies the user's edits.
                        writer.Write(component.TimeoutBehaviorNew);
                        component.TimeoutBehavior = component.TimeoutBehaviorNew;                    
                    }
                    
                    writer.Write((byte)1);
                    // BinaryWriter stores this word low byte first, as 0x01 then 0x9F.
                    writer.Write((ushort)0x9F01);
                }

                return stream.ToArray();
            }
        }

        /// <summary>
        /// Builds a fixed 13-byte block: the config byte, one constant repeated for each of the
        /// four cells, then the words 0 to 3. Channel timeout settings are not included.
        /// </summary>
        public override byte[] GetISaGRAFCompatConfig()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write((byte)CPChannelConfig.Common4Channels);

                    writer.Write((byte)0xA1);
                    writer.Write((byte)0xA1);
                    writer.Write((byte)0xA1);
                    writer.Write((byte)0xA1);

                    writer.Write((ushort)0);
                    writer.Write((ushort)1);
                    writer.Write((ushort)2);
                    writer.Write((ushort)3);
                }

                return stream.ToArray();
            }
        }

        /// <summary>
        /// Mirrors Serialize. It skips the marshalled size of CPDeviceConfigStandart, reads a word
        /// and a byte, then one TimeoutBehavior per channel in ComponentList order, then a trailing
        /// byte. The last word replaces the contents of modules. The skipped size must equal
        /// Serialize's header length, or the channel bytes will shift.
        /// </summary>
        public override void Deserialize(byte[] data)
        {
            base.Deserialize(data);
            using (MemoryStream stream = new MemoryStream(data))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                reader.ReadBytes(System.Runtime.InteropServices.Marshal.SizeOf(typeof(CPDeviceConfigStandart)));
                reader.ReadUInt16(); //Standard Config capacity
                reader.ReadByte(); //Cell count

                foreach( var component in ComponentList )
                {
                    (component as ChannelDOViewModel).TimeoutBehavior = reader.ReadByte();
                }
                
                reader.ReadByte(); //Cell stuffing
                modules.Clear();
                modules.Add(reader.ReadUInt16());
            }
        }
    }
}
