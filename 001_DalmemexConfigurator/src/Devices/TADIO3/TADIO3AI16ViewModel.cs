/*
 * A view model for a sixteen-channel analog input device. The constructor builds one channel view
 * model per channel, gives each its own data point and hooks up its calibration and parameter
 * events. ReadData polls the device, and SetData turns the reply into an online status plus one
 * 16-bit value per channel. Serialize and Deserialize convert the channel signal types to and from
 * a configuration byte image. Channel calibration requests are handled by ChannelCalibrate, which
 * uses the channel's position in ComponentList as its device channel number, so that list's order
 * must match the device's channel order.
 */
using Dalmemex.Configurator.Devices.Common;
using System;
using Dalmemex.Modbus;
using System.IO;
using Dalmemex.Configurator.Common;
using Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel;
using System.Collections;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Dalmemex.Common;
using CP = Dalmemex.Configurator.Devices.Common.CP;

namespace Dalmemex.Configurator.Devices.TADIO3
{
    internal sealed class TADIO3AI16ViewModel : TADIO3BaseViewModel
    {
        /// <summary>
        /// Sets how many channels the constructor creates, and so how many values SetData reads and
        /// how many signal-type bytes Serialize writes.
        /// </summary>
        const Byte MaxNumberOfChannels = 16;

        /// <summary>
        /// A single-item list that is exposed read-only through WaitMessage as a non-generic
        /// IEnumerable.
        /// </summary>
        private List<string> _WaitMessage = new List<string> { "Please Wait..." };
        public IEnumerable WaitMessage
        {
            get
            {
                return _WaitMessage;
            }
        }

        /// <summary>
        /// Returns the fixed value 4, which is not derived from MaxNumberOfChannels.
        /// </summary>
        public override byte CellsAmount
        {
            get
            {
                return 4;
            }
        }

        /// <summary>
        /// Each Load*View method looks up the ViewId of the first item here, so any id it selects
        /// must have an entry or the indexer throws KeyNotFoundException.
        /// </summary>
        protected override Dictionary<int, string> optionViewsDict { get; } = new Dictionary<int, string>()
        {
            { (int)OptionView.CONFIG_GENERAL       , "Config.General" },
            { (int)OptionView.CONFIG_CHANNELS      , "Config.Channels" },
            { (int)OptionView.CONFIG_DIAGNOSTICS   , "Config.Diagnostics" },
            { (int)OptionView.CONFIG_CALIBRATION   , "Config.Calibration" },
            { (int)OptionView.CONFIG_FACTORYRESET  , "Config.FactoryReset" },
            { (int)OptionView.DESIGN_GENERAL       , "Design.General" },
            { (int)OptionView.DESIGN_CHANNELS      , "Design.Channels" },
            { (int)OptionView.DEBUGGING_CHANNELS   , "Debugging.Channels" },
            { (int)OptionView.DEBUGGING_DIAGNOSTICS, "Debugging.Diagnostics" },
        };

        public List<ICalibratable> Calibratables { get; } = new List<ICalibratable>();

        public TADIO3AI16ViewModel()
        {
            // The type is set before Name because Name is computed from it.
            type = DeviceType.TADIO3AI16;
            Name = DeviceTypeHelper.ToString(type);
            // Each pass adds one data point to DataPointList and one channel to ComponentList, so
            // the two lists stay in step by index.
            for (byte i = 0; i < MaxNumberOfChannels; i++)
            {
                var dataPoint = new DataPointCPU2(0, CP.DataTypes.kDataTypeInt16, 0);
                DataPointList.Add(dataPoint);
                var channel = new ChannelAI3ViewModel(i, dataPoint);
                Calibratables.Add(channel);
                channel.CalibrateOffsetEvent += ChannelCalibrateOffsetEventHandler;
                channel.CalibrateGainEvent += ChannelCalibrateGainEventHandler;
                channel.ParameterChanged += Component_ParameterChanged;
                ComponentList.Add(channel);
            }
        }

        protected override void LoadConfigViews()
        {
            OptionExplorerItems.Clear();
            OptionExplorerItems.Add(new OptionExplorerItem("Общие", (int)OptionView.CONFIG_GENERAL));
            OptionExplorerItems.Add(new OptionExplorerItem("Каналы ВВ", (int)OptionView.CONFIG_CHANNELS));
            OptionExplorerItems.Add(new OptionExplorerItem("Диагностика", (int)OptionView.CONFIG_DIAGNOSTICS));
            // The calibration menu appears only in advanced mode, and both the parent item and its
            // child open the same calibration view.
            if (CfgViewModelBase.shell.AdvancedMode)
            {
                var functionMenu = new OptionExplorerItem("Функции", (int)OptionView.CONFIG_CALIBRATION) { IsExpanded = true };
                functionMenu.AddChild(new OptionExplorerItem("Калибровка", (int)OptionView.CONFIG_CALIBRATION));
                OptionExplorerItems.Add(functionMenu);
            }
            // The first item is always General here, so the view opens on "Config.General"
            // whatever the mode.
            SelectedOption = optionViewsDict[OptionExplorerItems[0].ViewId];
            OptionExplorerItems[0].IsSelected = true;
        }

        protected override void LoadDesignViews()
        {
            OptionExplorerItems.Clear();
            OptionExplorerItems.Add(new OptionExplorerItem("Общие", (int)OptionView.DESIGN_GENERAL));
            OptionExplorerItems.Add(new OptionExplorerItem("Каналы ВВ", (int)OptionView.DESIGN_CHANNELS));
            SelectedOption = optionViewsDict[OptionExplorerItems[0].ViewId];
            OptionExplorerItems[0].IsSelected = true;
        }

        protected override void LoadDebugViews()
        {
            OptionExplorerItems.Clear();
            OptionExplorerItems.Add(new OptionExplorerItem("Каналы ВВ", (int)OptionView.DEBUGGING_CHANNELS));
            OptionExplorerItems.Add(new OptionExplorerItem("Диагностика", (int)OptionView.DEBUGGING_DIAGNOSTICS));
            SelectedOption = optionViewsDict[OptionExplorerItems[0].ViewId];
            OptionExplorerItems[0].IsSelected = true;
        }

        public override bool ReadData()
        {
            IConnection connection = CfgViewModelBase.shell.Connection;
            try
            {
                // The exchange is made with a null request body, addressed only by the device
                // Address.
                byte[] request = null;
                var data = connection.ExchData(Address, request);
                // SetData derives the status from the reply's status byte.
                SetData(data);
                return true;
            }
            catch (ModbusException)
            {}
            // Reached only after a ModbusException, because a successful exchange returns early.
            // Other exception types are not caught and propagate to the caller.
            OnlineStatus = (Int32)DeviceStatus.NoAnswer;
            return false;
        }

        public override void SetData(byte[] data)
        {
            // The expected reply is one status byte, six ignored bytes and then one little-endian
            // Int16 per channel, for at least 7 + 2×16 = 39 bytes. A shorter reply throws
            // EndOfStreamException partway through the channels.
            using (MemoryStream ms = new MemoryStream(data))
            {
                using (BinaryReader br = new BinaryReader(ms))
                {
                    // The Error flag is masked out, so other bits in the status byte do not change
                    // the result.
                    if ((br.ReadByte() & (byte)CP.Status.Error) == (byte)CP.Status.Error) //device don't work
                    {
                        OnlineStatus = (Int32)DeviceStatus.NoAnswer;
                    }
                    else
                    {
                        OnlineStatus = (Int32)DeviceStatus.StatusOnline;
                    }
                    br.ReadBytes(6);
                    // The values are assigned in ComponentList order, so the n-th Int16 goes to
                    // channel n.
                    foreach (ChannelAI3ViewModel item in ComponentList)
                    {
                        item.SetData(br.ReadInt16());
                    }
                }
            }
        }

        public override byte[] Serialize()
        {
            // The image is a ushort type, a config byte, the watchdog, two ushort descriptors
            // around five zero bytes, the range byte, 16 signal-type bytes, the module count and
            // one module id, for 34 bytes in total.
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    bw.Write((ushort)Type);
                    byte chCfg = 4;/*(1<<2)*/
                    // This gives a config byte of 12, with bits 2 and 3 set, while
                    // GetISaGRAFCompatConfig writes only 4.
                    chCfg |= 8;
                    bw.Write(chCfg);
                    // The watchdog time is stored divided by ten using integer division; for
                    // example, 1000 is written as 100.
                    bw.Write((UInt16)(WDogTime / 10));
                    bw.Write((ushort)11); /* module 3, channel 1, type kDataTypeCPU2 */
                    bw.Write(new byte[5]);
                    bw.Write((ushort)19); /*module 4, channel1, type kDataTypeCPU2*/
                    bw.Write((byte)34);/* Range by user */
                    foreach (ChannelAI3ViewModel item in ComponentList)
                    {
                        bw.Write((byte)item.SignalTypeNew);
                        // The new signal type is committed as the current one while it is
                        // serialized, before the bytes are sent anywhere.
                        item.SignalType = item.SignalTypeNew;
                    }
                    bw.Write((byte)1);/* quantity of modules */
                    bw.Write((ushort)20227);/*power user input module 1HF40L typeKModuleId*/
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Produces a fixed 13-byte block (one config byte, four range bytes and four ushort module
        /// offsets) that does not depend on channel state.
        /// </summary>
        public override byte[] GetISaGRAFCompatConfig()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    byte chCfg = 4;/*(1<<2)*/
                    bw.Write(chCfg);
                    bw.Write((byte)34); /*Ch1*/
                    bw.Write((byte)34); /*Ch2*/
                    bw.Write((byte)34); /*Ch3*/
                    bw.Write((byte)34); /*Ch4*/
                    bw.Write((UInt16)0); /*module 1*/
                    bw.Write((UInt16)8); /*module 2*/
                    bw.Write((UInt16)16); /*module 3*/
                    bw.Write((UInt16)24); /*module 4*/
                }
                return ms.ToArray();
            }
        }

        public override void Deserialize(byte[] data)
        {
            // The base class parses the same buffer first, and this method then reads it again
            // from the start.
            base.Deserialize(data);
            using (MemoryStream ms = new MemoryStream(data))
            {
                using (BinaryReader br = new BinaryReader(ms))
                {
                    // The header is skipped by the marshalled size of the standard config struct,
                    // so the stored header must be exactly that long.
                    br.ReadBytes(Marshal.SizeOf(typeof(CP.CPDeviceConfigStandart)));
                    br.ReadUInt16();/* skip APCI*/
                    br.ReadByte();/*create mode*/
                    foreach (ChannelAI3ViewModel item in ComponentList)
                    {
                        item.SignalType = (MeasuringRange)br.ReadByte();
                    }
                    br.ReadByte();/*Range by user */
                    // The module list is replaced by a single module id, which matches the module
                    // count of one written by Serialize.
                    modules.Clear();
                    modules.Add(br.ReadUInt16());/* module First 1HF40L*/
                }
            }
        }

        bool ChannelCalibrate(object channel, CalibrationType clbType)
        {
            string result = "Error";
            // A sender that is not in ComponentList gives -1 and returns false without contacting
            // the device.
            var id = ComponentList.IndexOf(channel);
            if (id != -1)
            {
                IConnection connection = CfgViewModelBase.shell.Connection;
                switch (clbType)
                {
                    // Begin and Stop both push the current configuration and then read it back, so
                    // the view shows what the device actually holds.
                    // The step succeeds when both the write and the read-back succeed.
                    case CalibrationType.Begin:
                        // The non-short-circuit & makes the read-back run even when the write
                        // fails.
                        if (WriteConfigToDevice(connection) & ReadConfigFromDevice(connection))
                            result = "OK";
                        break;
                    case CalibrationType.Finish0:
                        {
                            // The third byte selects the calibration point, 0 for zero; for
                            // example, channel 5 sends {ZEROIZE, 5, 0}.
                            byte[] clbData = new byte[] { (byte)CfgObject.CalibrCmd.ZEROIZE, (byte)id, (byte)0 };
                            try
                            {
                                // The command goes to the connection's own ModbusAddress, not to
                                // the device Address that ReadData uses. A ModbusException leaves
                                // the result as "Error".
                                CfgViewModelBase.shell.Connection.SetCalibr(CfgViewModelBase.shell.Connection.ModbusAddress, clbData);
                                result = "OK";
                            }
                            catch (ModbusException)
                            { }                                
                            break;
                        }
                    // Nothing is sent before the full-scale point, so this step cannot fail.
                    case CalibrationType.Start100:
                        result = "OK";
                    break;
                    case CalibrationType.Finish100:
                        {
                            // Same command as Finish0, but the point byte 1 marks the full-scale
                            // value; for example, channel 5 sends {ZEROIZE, 5, 1}.
                            byte[] clbData = new byte[] { (byte)CfgObject.CalibrCmd.ZEROIZE, (byte)id, (byte)1 };
                            try
                            {
                                CfgViewModelBase.shell.Connection.SetCalibr(CfgViewModelBase.shell.Connection.ModbusAddress, clbData);
                                result = "OK";
                            }
                            catch (ModbusException)
                            { }
                            break;
                        }
                    case CalibrationType.Stop:
                        if (WriteConfigToDevice(connection) & ReadConfigFromDevice(connection))
                            result = "OK";
                        break;
                    // Any other calibration type leaves the result as "Error", so the method
                    // returns false.
                    default:
                        break;
                }
            }
            // Only the string "OK" maps to true.
            if (result.Equals("OK"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Offset calibration is handled by the same routine as gain, and the outcome is written
        /// back into the event arguments for the channel that raised the event.
        /// </summary>
        private void ChannelCalibrateOffsetEventHandler(object sender, CalibrateEventArgs e)
        {
            e.Result = ChannelCalibrate(sender, e.Action.CalibrationType);
        }

        /// <summary>
        /// The handler is identical to the offset handler; which step to perform comes only from
        /// e.Action.CalibrationType.
        /// </summary>
        private void ChannelCalibrateGainEventHandler(object sender, CalibrateEventArgs e)
        {
            e.Result = ChannelCalibrate(sender, e.Action.CalibrationType);
        }
    }
}
