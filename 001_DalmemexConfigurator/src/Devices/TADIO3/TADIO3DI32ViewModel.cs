/*
 * View model for a 32-channel digital input module arranged as four cells of eight channels. The
 * constructor builds one boolean data point and one ChannelDIViewModel per channel in
 * ComponentList, and every method relies on that order, with channel index = cell * 8 + bit.
 * ReadData fetches live state over the shell connection and hands it to SetData, which sets the
 * online status and each channel's value. Serialize and Deserialize write and read the
 * configuration block, which holds one minimum-duration byte per channel in ComponentList order.
 * Serialize also commits each pending MinimumDurationNew.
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
    internal sealed class TADIO3DI32ViewModel : TADIO3BaseViewModel
    {
        /// <summary>
        /// SetData, Serialize and Deserialize all assume ComponentList holds exactly this many
        /// channels, in index order.
        /// </summary>
        private const byte MaxNumberOfChannels = 32;

        private List<string> _WaitMessage = new List<string>()
        {
            "Please Wait..."
        };

        /// <summary>
        /// Keys from the three option enums share one dictionary, so their integer values must all
        /// differ. The collection initializer calls Add, and a duplicate key would throw
        /// ArgumentException when the instance is created.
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

        /// <summary>
        /// Four cells of eight channels each give the 32 channels in MaxNumberOfChannels.
        /// </summary>
        public override byte CellsAmount
        {
            get { return 4; }
        }

        public TADIO3DI32ViewModel()
        {
            type = DeviceType.TADIO3DI32;
            Name = DeviceTypeHelper.ToString(type);

            // The data point id runs from 0 to 7 and restarts for each cell. The post-increment
            // hands out the current value, and reaching 8 resets the counter, so channel 13 gets
            // id 5.
            uint globalId = 0;
            for (byte i = 0; i < MaxNumberOfChannels; i++)
            {
                DataPointCPU2 dataPoint = new DataPointCPU2(0, DataTypes.kDataTypeBool, globalId++);
                DataPointList.Add(dataPoint);

                if (globalId == 8)
                {
                    globalId = 0;
                }

                ChannelDIViewModel viewModel = new ChannelDIViewModel(i, dataPoint);
                viewModel.ParameterChanged += Component_ParameterChanged;
                ComponentList.Add(viewModel);
            }
        }

        /// <summary>
        /// General, Channels and Diagnostics are always listed; the Operations entry is added,
        /// already expanded, only in advanced mode. The first entry, General, is then both marked
        /// selected in the tree and set as the shown view.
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
        /// Debug mode has no General page, so Channels becomes the first entry and the initial
        /// view.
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
        /// Sends a null payload and passes the reply straight to SetData. Only ModbusException is
        /// caught: it marks the device Warning and returns false. Any other exception, including
        /// one from SetData, propagates to the caller.
        /// </summary>
        public override bool ReadData()
        {
            IConnection connection = CfgViewModelBase.shell.Connection;
            try
            {
                byte[] data = null;
                data = connection.ExchData(Address, data);

                SetData(data);
                return true;
            }
            catch (ModbusException)
            {
            }

            OnlineStatus = DeviceOnlineStatus.Warning;
            return false;
        }

        /// <summary>
        /// Expects at least 11 bytes: a status byte, six skipped bytes, then one state byte per
        /// cell. A shorter buffer makes BinaryReader throw EndOfStreamException.
        /// </summary>
        public override void SetData(byte[] data)
        {
            using (MemoryStream stream = new MemoryStream(data))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                byte devStatus = reader.ReadByte();
                // Only bit 0 of the status byte counts: 0x03 gives Warning and 0x02 gives Normal.
                if ((devStatus & 0x1) == 1)
                {
                    OnlineStatus = DeviceOnlineStatus.Warning;
                }
                else
                {
                    OnlineStatus = DeviceOnlineStatus.Normal;
                }

                reader.ReadBytes(6);

                for (int i = 0; i < 4; i++)
                {
                    byte channelStates = reader.ReadByte();

                    for( int j = 0; j < 8; j++ )
                    {
                        // Bit j of cell byte i belongs to channel i*8+j. For example, a cell-2
                        // byte of 0x08 sets channel 19 true and channels 16 to 23 otherwise false.
                        int index = (i * 8) + j;
                        ChannelDIViewModel component = ComponentList[index] as ChannelDIViewModel;

                        bool res = Convert.ToBoolean(channelStates & (1 << j));
                        component.SetData(res);
                    }
                }
            }
        }

        /// <summary>
        /// BinaryWriter writes little-endian. The layout is a type word, the channel config byte
        /// with UseSpecCfg added, the watchdog time divided by 10 with truncation (125 gives 12),
        /// two fixed words around a 5-byte zero pad, and then the channel block. With 32 channels
        /// the result is 50 bytes.
        /// </summary>
        public override byte[] Serialize()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write((ushort)Type);
                    byte chCfg = (byte)CPChannelConfig.Common4Channels;
                    chCfg |= (byte) CPChannelConfig.UseSpecCfg;
                    writer.Write(chCfg);
                    writer.Write((ushort)(WDogTime / 10));
                    writer.Write((ushort)11);
                    writer.Write(new byte[5]);

                    writer.Write((ushort)35);

                    writer.Write((byte)0x63);
                    // Each channel's pending value is written and then copied into
                    // MinimumDuration, so serializing also commits the user's edits.
                    foreach (ChannelDIViewModel component in ComponentList)
                    {
                        writer.Write(component.MinimumDurationNew);
                        component.MinimumDuration = component.MinimumDurationNew;
                    }
                    writer.Write((byte)1);
                    // BinaryWriter stores this word low byte first, as 0x01 then 0x5F.
                    writer.Write((ushort)0x5F01);
                }

                return stream.ToArray();
            }
        }

        /// <summary>
        /// Builds a fixed 13-byte block: the config byte, the same constant once for each of the
        /// four cells, then the words 0 to 3. No channel settings are included.
        /// </summary>
        public override byte[] GetISaGRAFCompatConfig()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write((byte)CPChannelConfig.Common4Channels);

                    writer.Write((byte)0x63);
                    writer.Write((byte)0x63);
                    writer.Write((byte)0x63);
                    writer.Write((byte)0x63);

                    writer.Write((ushort)0);
                    writer.Write((ushort)1);
                    writer.Write((ushort)2);
                    writer.Write((ushort)3);
                }

                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads back the layout that Serialize writes. It skips the marshalled size of
        /// CPDeviceConfigStandart, reads a word and a byte, then one MinimumDuration per channel,
        /// then a trailing byte. The final word becomes the only entry in modules. The skip must
        /// span the same bytes as Serialize's header, or the channel bytes will not line up.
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

                // Values go into MinimumDuration, not MinimumDurationNew, and are read in
                // ComponentList order, which must match the order Serialize wrote them in.
                foreach( var component in ComponentList )
                {
                    (component as ChannelDIViewModel).MinimumDuration = reader.ReadByte();
                }
                
                reader.ReadByte(); //Cell stuffing
                modules.Clear();
                modules.Add(reader.ReadUInt16());
            }
        }
    }
}
