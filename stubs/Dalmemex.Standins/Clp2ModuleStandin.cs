// Stands in for a CLP2 IO module of the TADIO3 family: TADIO3AI16, TADIO3DI32, TADIO3DO32 and the
// cellular TADIO3 (RC, eight cells), reached directly on its RTU address or behind a host (IXL
// routing through 0xFD). It holds its config block (default: what the configurator's Serialize
// writes for a fresh module), its inputs and the outputs, calibrations and commands it was sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Dalmemex.Common;
using Dalmemex.Modbus.Helpers;

namespace Dalmemex.Standins
{
    public sealed class Clp2ModuleStandin : ModbusStandin
    {
        private const int HeaderSize = 12, Cells = 8;

        public Clp2ModuleStandin(DeviceType type, byte address)
            : base(type, address)
        {
            Config = DefaultConfig(type);
        }

        /// <summary>The config block GetModuleConfig returns and PutModuleConfig replaces.</summary>
        public byte[] Config { get; set; }

        /// <summary>First byte of the ExchData reply of AI16/DI32/DO32 (bit 0 warning, the CP Error bit = fault).</summary>
        public byte Status { get; set; }

        /// <summary>TADIO3AI16: the 16 channel values.</summary>
        public short[] AnalogInputs { get; } = new short[16];

        /// <summary>TADIO3DI32: bit n = channel n.</summary>
        public uint DigitalInputs { get; set; }

        /// <summary>TADIO3 RC: input bytes per cell slot (AI4 2, DI5 1, FI3 16 = 4 x i32 counters; cut or padded with 0).</summary>
        public byte[][] CellInputs { get; } = new byte[Cells][];

        /// <summary>The output bytes of the last ExchData (DO32: 4 bytes; RC: the cells' outputs in slot order).</summary>
        public byte[] Outputs { get; private set; } = new byte[0];

        /// <summary>SetCalibr payloads in the order received (an empty payload is kept as an empty array).</summary>
        public List<byte[]> Calibrations { get; } = new List<byte[]>();

        /// <summary>PutChannelConfig payloads [cell][channel][cfg...] in the order received.</summary>
        public List<byte[]> ChannelConfigs { get; } = new List<byte[]>();

        public int FindItselfCount { get; private set; }

        /// <summary>GetDeviceIntParam values by parameter number (missing = 0).</summary>
        public Dictionary<ushort, int> IntParams { get; } = new Dictionary<ushort, int>();

        protected override byte[] AnswerFunction(byte function, byte[] data)
        {
            return function == ModbusServiceCodes.ReportSlaveId ? SlaveId() : null;
        }

        protected override byte[] AnswerService(byte service, byte[] payload)
        {
            switch (service)
            {
                case ModbusServiceCodes.Version:
                    return Encoding.ASCII.GetBytes(Version);
                case ModbusServiceCodes.GetModuleConfig:
                    return (byte[])Config.Clone();
                case ModbusServiceCodes.PutModuleConfig:
                    Config = payload;
                    return new byte[0];
                case ModbusServiceCodes.ExchData:
                    return ExchData(payload);
                case ModbusServiceCodes.SetCalibr:
                    Calibrations.Add(payload);
                    return new byte[0];
                case ModbusServiceCodes.PutChannelConfig:
                    ChannelConfigs.Add(payload);
                    if (Type == DeviceType.TADIO3)
                        PutChannelConfig(payload[0], payload[1], payload);
                    return new byte[0];
                case ModbusServiceCodes.PutCellConfig:
                    if (Type != DeviceType.TADIO3 || payload[1] != 0)
                        return null;
                    var cells = ReadCells(Config);
                    cells[payload[0]] = new Cell { Type = payload[2], Settings = DefaultSettings(payload[2]) };
                    Config = CellConfig(Config, cells);
                    return new byte[0];
                case ModbusServiceCodes.FindItself:
                    if (payload[0] != Address)
                        return null;
                    FindItselfCount++;
                    return new byte[0];
                case ModbusServiceCodes.GetDeviceIntParam:
                    IntParams.TryGetValue(BitConverter.ToUInt16(payload, 0), out var value);
                    return BitConverter.GetBytes(value);
            }
            return base.AnswerService(service, payload);
        }

        private byte[] ExchData(byte[] outputs)
        {
            Outputs = outputs;
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            if (Type == DeviceType.TADIO3)
            {
                // WDogTime, DetectNoPowerSource and the offset of the cell table from the config, PresenceMcd
                w.Write(Config, 3, 4);
                w.Write(Config, HeaderSize, 2);
                w.Write((byte)1);
                var cells = ReadCells(Config);
                for (int i = 0; i < Cells; i++)
                {
                    var input = new byte[InputSize(cells[i].Type)];
                    if (CellInputs[i] != null)
                        Buffer.BlockCopy(CellInputs[i], 0, input, 0, Math.Min(input.Length, CellInputs[i].Length));
                    w.Write(input);
                }
                return ms.ToArray();
            }
            w.Write(Status);
            w.Write(new byte[6]);
            if (Type == DeviceType.TADIO3AI16)
                foreach (var v in AnalogInputs)
                    w.Write(v);
            else if (Type == DeviceType.TADIO3DI32)
                w.Write(DigitalInputs);
            else
                w.Write(outputs);
            return ms.ToArray();
        }

        /// <summary>A counter cell (FI3) takes [0] as "reset the channel's counter"; other cells take
        /// the channel's settings bytes.</summary>
        private void PutChannelConfig(byte cell, byte channel, byte[] payload)
        {
            var cells = ReadCells(Config);
            if (cells[cell].Type == (byte)CellType.FI3)
            {
                if (CellInputs[cell] != null)
                    Array.Clear(CellInputs[cell], channel * 4, Math.Max(0, Math.Min(4, CellInputs[cell].Length - channel * 4)));
                return;
            }
            var perChannel = cells[cell].Type == (byte)CellType.AO4 ? 2 : cells[cell].Type == (byte)CellType.AI4 ? 3 : 1;
            Buffer.BlockCopy(payload, 2, cells[cell].Settings, channel * perChannel, payload.Length - 2);
            Config = CellConfig(Config, cells);
        }

        private sealed class Cell
        {
            public byte Type;
            public byte[] Settings;
        }

        /// <summary>Settings bytes after the cell type byte, as TADIO3RCViewModel reads them; an unknown type is a free cell.</summary>
        private static int SettingsSize(byte type)
        {
            switch ((CellType)type)
            {
                case CellType.AI4: return 3;
                case CellType.DI5: return 4;
                case CellType.DO6: return 4;
                case CellType.FI3: return 2;
                case CellType.AO4: return 4;
            }
            return 0;
        }

        private static int InputSize(byte type)
        {
            switch ((CellType)type)
            {
                case CellType.AI4: return 2;
                case CellType.DI5: return 1;
                case CellType.FI3: return 16;
            }
            return 0;
        }

        /// <summary>A new cell's settings as a fresh cell view model of the configurator serializes them.</summary>
        private static byte[] DefaultSettings(byte type)
        {
            switch ((CellType)type)
            {
                case CellType.AI4: return new byte[] { 0, (byte)MeasuringRange.AI_4_20mA, 0 };
                case CellType.FI3: return new byte[] { 1, 1 };
                case CellType.AO4: return new byte[] { (byte)MeasuringRange.m0_5, 0, (byte)MeasuringRange.m0_5, 0 };
            }
            return new byte[SettingsSize(type)];
        }

        private static ushort Descriptor(byte type)
        {
            switch ((CellType)type)
            {
                case CellType.AI4: return 0x4003;
                case CellType.DI5: return 0x4301;
                case CellType.DO6: return 0x8301;
                case CellType.FI3: return 0x4304;
                case CellType.AO4: return 0x8103;
            }
            return 0x4000;
        }

        private static Cell[] ReadCells(byte[] config)
        {
            var cells = new Cell[Cells];
            int pos = HeaderSize + 2;
            for (int i = 0; i < Cells; i++)
            {
                var type = config[pos++];
                if (!Enum.IsDefined(typeof(CellType), type))
                    type = (byte)CellType.Undefined;
                var settings = new byte[SettingsSize(type)];
                Buffer.BlockCopy(config, pos, settings, 0, settings.Length);
                pos += settings.Length;
                cells[i] = new Cell { Type = type, Settings = settings };
            }
            return cells;
        }

        /// <summary>The RC block: the header of the given config, then the cells as TADIO3RCViewModel.Serialize writes them.</summary>
        private static byte[] CellConfig(byte[] header, Cell[] cells)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(header, 0, HeaderSize);
            ushort offset = 2;
            foreach (var cell in cells)
                offset += (ushort)(1 + cell.Settings.Length);
            w.Write(offset);
            foreach (var cell in cells)
            {
                w.Write(cell.Type);
                w.Write(cell.Settings);
            }
            w.Write((byte)Cells);
            foreach (var cell in cells)
                w.Write(Descriptor(cell.Type));
            return ms.ToArray();
        }

        /// <summary>The block the configurator's Serialize writes for a fresh module of this type.</summary>
        private static byte[] DefaultConfig(DeviceType type)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write((ushort)type);
            w.Write((byte)(4 | 8));
            w.Write((ushort)0);     // WDogTime / 10
            w.Write((ushort)11);
            w.Write(new byte[5]);
            if (type == DeviceType.TADIO3)
            {
                var cells = new Cell[Cells];
                for (int i = 0; i < Cells; i++)
                    cells[i] = new Cell { Type = (byte)CellType.Undefined, Settings = new byte[0] };
                return CellConfig(ms.ToArray(), cells);
            }
            if (type == DeviceType.TADIO3AI16)
            {
                w.Write((ushort)19);
                w.Write((byte)34);
                for (int i = 0; i < 16; i++)
                    w.Write((byte)MeasuringRange.I4_20);
                w.Write((byte)1);
                w.Write((ushort)0x4F03);
            }
            else
            {
                w.Write((ushort)35);
                w.Write((byte)(type == DeviceType.TADIO3DI32 ? 0x63 : 0xA1));
                w.Write(new byte[32]);
                w.Write((byte)1);
                w.Write((ushort)(type == DeviceType.TADIO3DI32 ? 0x5F01 : 0x9F01));
            }
            return ms.ToArray();
        }
    }
}
