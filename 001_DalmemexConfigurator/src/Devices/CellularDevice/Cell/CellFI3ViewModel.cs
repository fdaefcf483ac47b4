/*
 * Models a four-channel frequency-input board with a mode and a signal type, each kept as a
 * committed value plus a pending one. The UI edits ModeNew or SignalTypeNew, ChangeCmd commits it
 * and raises ParameterChanged, and setting a committed value resyncs its pending copy.
 * GetBytesFromConfig encodes the pending values into a ten-byte block. SetData fills the channels
 * from 32-bit readings.
 */
using System.Collections.Generic;
using System.IO;
using Dalmemex.Common;
using Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel;
using Dalmemex.Configurator.Devices.Common;

namespace Dalmemex.Configurator.Devices.CellularDevice.Cell
{
    /// <summary> Плата частотного ввода FI3 </summary>
    internal sealed class CellFI3ViewModel : CellBaseViewModel
    {
        public CellFI3ViewModel(byte cellNum, byte firstChannelNum, bool cpu2) :
            base(cellNum, firstChannelNum)
        {
            Name = $"FI3";

            byte i = 0;
            byte addr = 0;
            // addr advances 4 bytes per channel for one 32-bit value, so non-cpu2 data points sit
            // at 0, 4, 8 and 12; the cpu2 path gives each channel an Int32 DataPointCPU2 at
            // address 0 and adds nothing to DataPointList.
            while (i < 4)
            {
                if (cpu2)
                {
                    Devices.Common.DataPointCPU2 dp = new Devices.Common.DataPointCPU2(
                        0, Common.CP.DataTypes.kDataTypeInt32, 0);
                    ChannelFI3ViewModel ch = new ChannelFI3ViewModel(
                        (byte)(i + firstChannelNum), dp);
                    ch.ParameterChanged += Ch_ParameterChanged;
                    ChannelList.Add(ch);
                }
                else
                {
                    ChannelFI3ViewModel ch = new ChannelFI3ViewModel(
                        (byte)(i + firstChannelNum));
                    ch.ParameterChanged += Ch_ParameterChanged;
                    ChannelList.Add(ch);

                    DataPointMy dataPoint = new DataPointMy(
                        ch.Name, DataAreaType.Input, 
                        Dalmemex.Common.SystemDataType.UnsignedLEInt32, addr);
                    DataPointList.Add(dataPoint);
                }

                ++i;
                addr += 4;
            }
        }

        /// <summary> Тип платы </summary>
        public override CellType CellType { get { return CellType.CELL_TYPE_FI3; } }
        /// <summary> Режим </summary>
        public Dictionary<byte, string> ModeCollection
        {
            // Each read builds a new dictionary; codes 1 to 3 include the initial value 1 of mode
            // and modeNew.
            get { return new Dictionary<byte, string> { { 1, "Частотомер" }, { 2, "Счётчик" }, { 3, "Энкодер" } }; }
        }
        /// <summary> Тип сигнала </summary>
        public Dictionary<byte, string> SignalTypeCollection
        {
            get { return new Dictionary<byte, string> { { 1, "5 В" }, { 2, "12 В" }, { 3, "24 В" } }; }
        }
        /// <summary> Режим </summary>
        private byte mode = 1;
        /// <summary> Новый режим </summary>
        private byte modeNew = 1;
        /// <summary> Тип сигнала </summary>
        private byte signalType = 1;
        /// <summary> Выбранный тип сигнала </summary>
        private byte signalTypeNew = 1;

        /// <summary> Режим </summary>
        public byte Mode
        {
            get { return mode; }
            // The pending ModeNew is overwritten only when Set returns true; SignalType below
            // works the same way.
            set { if (Set(ref mode, value)) ModeNew = mode; }
        }

        /// <summary> Новый режим </summary>
        public byte ModeNew
        {
            get { return modeNew; }
            set { Set(ref modeNew, value); }
        }

        /// <summary> Тип сигнала </summary>
        public byte SignalType
        {
            get { return signalType; }
            set { if (Set(ref signalType, value)) SignalTypeNew = signalType; }
        }

        /// <summary> Выбранный тип сигнала </summary>
        public byte SignalTypeNew
        {
            get { return signalTypeNew; }
            set { Set(ref signalTypeNew, value); }
        }

        public void ChangeCmd(string parameter)
        {
            // The parameter is a property name; any name other than ModeNew or SignalTypeNew is
            // ignored and raises no event.
            if (parameter == "ModeNew")
            {
                Mode = ModeNew;
                OnParameterChanged(null);
            }
            else if (parameter == "SignalTypeNew")
            {
                SignalType = SignalTypeNew;
                OnParameterChanged(null);
            }
        }

        public override byte[] GetBytesFromConfig()
        {
            // Byte 0 is 1, byte 2 the pending mode and byte 4 the pending signal type, and the
            // rest are zero; e.g. ModeNew 2 and SignalTypeNew 3 give {1,0,2,0,3,0,0,0,0,0}.
            return new byte[]
            {
                (byte) 1,
                0x00,
                ModeNew,
                0x00,
                SignalTypeNew,
                0x00,
                0x00,
                0x00,
                0x00,
                0x00
            };
        }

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
                    // Each channel takes the next little-endian Int32 in list order, so four
                    // channels need 16 bytes; fewer makes ReadInt32 throw EndOfStreamException,
                    // and extra bytes are ignored.
                    foreach (var ch in ChannelList)
                        ch.Data = reader.ReadInt32();
                }
            }
        }
    }

}
