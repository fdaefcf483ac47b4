// Stands in for the GW2 Modbus gateway (БШ-2) on its RTU address (serial pty or UDP): info
// items, the config image read and written in parts, and the register file through which the
// program sees the gateway's Modbus slaves (status + read registers at slave<<8, write
// registers and command words at (slave<<8)|0x41).
using System;
using System.Collections.Generic;
using Dalmemex.Common;
using Dalmemex.Modbus.Helpers;

namespace Dalmemex.Standins
{
    public sealed class Gw2Standin : ModbusStandin
    {
        private const int PartSize = 240;
        private byte[] pending = new byte[0];

        public Gw2Standin(byte address)
            : base(DeviceType.GW2, address)
        {
        }

        /// <summary>ReadConfig item 1.</summary>
        public ushort Variant { get; set; } = 1;

        /// <summary>ReadConfig item 2: major.minor.build.</summary>
        public Version SwVersion { get; set; } = new Version(1, 0, 1);

        /// <summary>ReadConfig item 3 (UTC, whole seconds).</summary>
        public DateTime SwDate { get; set; } = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>The config image GetConfigPart reads; PutConfigPart parts replace it on UpdateModuleConfig.</summary>
        public byte[] Config { get; set; } = new byte[0];

        /// <summary>Holding registers (FC03 reads, FC06/FC16 writes); missing ones read 0.</summary>
        public Dictionary<ushort, ushort> Registers { get; } = new Dictionary<ushort, ushort>();

        protected override byte[] AnswerFunction(byte function, byte[] data)
        {
            ushort start = (ushort)(data.Length < 2 ? 0 : data[0] << 8 | data[1]);
            switch (function)
            {
                case ModbusServiceCodes.ReportSlaveId:
                    return SlaveId();
                case ModbusServiceCodes.ReadHoldingRegisters:
                    int count = data[2] << 8 | data[3];
                    var reply = new byte[2 + 2 * count];
                    reply[0] = function;
                    reply[1] = (byte)(2 * count);
                    for (int i = 0; i < count; i++)
                    {
                        Registers.TryGetValue((ushort)(start + i), out var value);
                        reply[2 + 2 * i] = (byte)(value >> 8);
                        reply[3 + 2 * i] = (byte)value;
                    }
                    return reply;
                case ModbusServiceCodes.WriteSingleRegister:
                    Registers[start] = (ushort)(data[2] << 8 | data[3]);
                    return Concat(new[] { function }, data);
                case ModbusServiceCodes.WriteMultipleRegisters:
                    for (int i = 0; i < (data[2] << 8 | data[3]); i++)
                        Registers[(ushort)(start + i)] = (ushort)(data[5 + 2 * i] << 8 | data[6 + 2 * i]);
                    return new[] { function, data[0], data[1], data[2], data[3] };
            }
            return null;
        }

        protected override byte[] AnswerService(byte service, byte[] payload)
        {
            switch (service)
            {
                case ModbusServiceCodes.ReadConfig:
                    return ReadConfig(payload[0]);
                case ModbusServiceCodes.GetConfigPart:
                    int offset = BitConverter.ToUInt16(payload, 0);
                    int n = Math.Max(0, Math.Min(PartSize, Config.Length - offset));
                    var part = new byte[n + 1];
                    part[0] = (byte)n;
                    if (n > 0)
                        Buffer.BlockCopy(Config, offset, part, 1, n);
                    return part;
                case ModbusServiceCodes.PutConfigPart:
                    int at = BitConverter.ToUInt16(payload, 0), length = payload[2];
                    if (pending.Length < at + length)
                        Array.Resize(ref pending, at + length);
                    Buffer.BlockCopy(payload, 3, pending, at, length);
                    return new byte[0];
                case ModbusServiceCodes.UpdateModuleConfig:
                    Config = pending;
                    pending = new byte[0];
                    return new byte[0];
            }
            return base.AnswerService(service, payload);
        }

        /// <summary>Item words as GW2ViewModel.LoadInfo reads them; an unknown item has no words.</summary>
        private byte[] ReadConfig(byte item)
        {
            ushort[] words;
            if (item == 1)
                words = new[] { ModbusUtility.ReverseBytes(Variant) };
            else if (item == 2)
                words = new[] { (ushort)(SwVersion.Major << 8 | SwVersion.Minor), ModbusUtility.ReverseBytes((ushort)SwVersion.Build) };
            else if (item == 3)
            {
                var secs = (uint)(SwDate - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
                words = new[] { (ushort)secs, (ushort)(secs >> 16) };
            }
            else
                words = new ushort[0];
            var bytes = new byte[words.Length * 2];
            Buffer.BlockCopy(words, 0, bytes, 0, bytes.Length);
            return bytes;
        }
    }
}
