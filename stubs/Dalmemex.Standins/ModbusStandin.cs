// Stands in for the Modbus RTU slave side that every Dalmemex device shares (CPU2, GW2, the CLP2
// IO modules): frame check, addressing, the service function of ModbusServiceCodes, GetVer,
// GetTime, reboot and exception replies. The devices answer from the state they hold.
using System;
using System.Text;
using Dalmemex.Common;
using Dalmemex.Modbus.Helpers;

namespace Dalmemex.Standins
{
    public abstract class ModbusStandin
    {
        private TimeSpan clockOffset;

        protected ModbusStandin(DeviceType type, byte address)
        {
            Type = type;
            Address = address;
        }

        public DeviceType Type { get; }

        /// <summary>Own RTU address; the device also answers HostAddress (0xFD).</summary>
        public byte Address { get; }

        /// <summary>Text after the two type bytes of GetVer, and the CLP2 version reply.</summary>
        public string Version { get; set; } = "1.0";

        /// <summary>When not 0, the next request is answered with this Modbus exception code.</summary>
        public byte RefuseNext { get; set; }

        public int RebootCount { get; private set; }

        /// <summary>The device clock (GetTime); setting it moves the clock, which then runs on.</summary>
        public DateTime Time
        {
            get => DateTime.Now + clockOffset;
            set => clockOffset = value - DateTime.Now;
        }

        public bool Serves(byte address) => address == Address || address == ModbusServiceCodes.HostAddress;

        /// <summary>A whole ADU in; the reply ADU, or null when the frame is bad or not for this device.</summary>
        public byte[] Process(byte[] adu)
        {
            if (!CrcOk(adu) || !Serves(adu[0]))
                return null;
            var data = new byte[adu.Length - 4];
            Buffer.BlockCopy(adu, 2, data, 0, data.Length);
            var pdu = Answer(adu[1], data);
            if (pdu == null)
                return null;
            var reply = new byte[pdu.Length + 3];
            reply[0] = adu[0];
            Buffer.BlockCopy(pdu, 0, reply, 1, pdu.Length);
            var crc = ModbusUtility.CalculateCrc(reply, 0, reply.Length - 2);
            reply[reply.Length - 2] = crc[0];
            reply[reply.Length - 1] = crc[1];
            return reply;
        }

        public static bool CrcOk(byte[] adu)
        {
            if (adu.Length < 4)
                return false;
            var crc = ModbusUtility.CalculateCrc(adu, 0, adu.Length - 2);
            return crc[0] == adu[adu.Length - 2] && crc[1] == adu[adu.Length - 1];
        }

        /// <summary>A PDU (function + data) in, the reply PDU out; also used by a host routing to this device.</summary>
        public byte[] Answer(byte function, byte[] data)
        {
            lock (this)
            {
                if (RefuseNext != 0)
                {
                    var code = RefuseNext;
                    RefuseNext = 0;
                    return new[] { (byte)(function | 0x80), code };
                }
                byte[] reply;
                try
                {
                    if (function == ModbusServiceCodes.Service && data.Length > 0)
                    {
                        var payload = new byte[data.Length - 1];
                        Buffer.BlockCopy(data, 1, payload, 0, payload.Length);
                        var answer = AnswerService(data[0], payload);
                        reply = answer == null ? null : Concat(new[] { function, data[0] }, answer);
                    }
                    else
                    {
                        reply = AnswerFunction(function, data);
                    }
                }
                catch (Exception)
                {
                    return new[] { (byte)(function | 0x80), (byte)3 };
                }
                return reply ?? new[] { (byte)(function | 0x80), (byte)1 };
            }
        }

        /// <summary>Reply payload of a service (after the service byte), or null for an unknown service.</summary>
        protected virtual byte[] AnswerService(byte service, byte[] payload)
        {
            switch (service)
            {
                case ModbusServiceCodes.DeviceInfo:
                    return Concat(TypeBytes(), Encoding.ASCII.GetBytes(Version));
                case ModbusServiceCodes.GetTime:
                    var t = Time;
                    var st = new ushort[] { (ushort)t.Year, (ushort)t.Month, (ushort)t.DayOfWeek, (ushort)t.Day,
                                            (ushort)t.Hour, (ushort)t.Minute, (ushort)t.Second, (ushort)t.Millisecond };
                    var bytes = new byte[16];
                    Buffer.BlockCopy(st, 0, bytes, 0, 16);
                    return bytes;
                case ModbusServiceCodes.Reboot:
                    RebootCount++;
                    return new byte[0];
            }
            return null;
        }

        /// <summary>Reply PDU of a function other than the service function, or null for an unknown one.</summary>
        protected abstract byte[] AnswerFunction(byte function, byte[] data);

        /// <summary>The two type bytes of GetVer: [code][0] for a code below 256 (the Ethernet search
        /// reads [0] alone), else [hi][lo].</summary>
        private byte[] TypeBytes()
        {
            var code = (ushort)Type;
            return code < 256 ? new[] { (byte)code, (byte)0 } : new[] { Utility.HiByte(code), Utility.LoByte(code) };
        }

        /// <summary>Family byte of GetID and GetIDs: the high byte of the device type (TADIO3 family 120).</summary>
        public byte Family => Utility.HiByte((ushort)Type);

        /// <summary>GetID reply PDU: [0x11][byteCount][address][family].</summary>
        protected byte[] SlaveId() => new[] { ModbusServiceCodes.ReportSlaveId, (byte)2, Address, Family };

        protected static byte[] Concat(byte[] a, byte[] b)
        {
            var r = new byte[a.Length + b.Length];
            Buffer.BlockCopy(a, 0, r, 0, a.Length);
            Buffer.BlockCopy(b, 0, r, a.Length, b.Length);
            return r;
        }
    }
}
