// Stands in for a ZBus slave device (a TADIO3V2 I/O module as Dalmemex.ZBUS.Device.ZBusMaster meets it on the
// line). Runs on one end of a pseudo-terminal pair (socat), 8E1. Answers only frames addressed to its own
// address: the FDL status probe (SD1), ReadDiagData (ident in diag bytes 5-6), SetPrm/CheckCfg (stored; the
// input/output images are sized from the cfg descriptors), GetPrm/GetCfg (stored), data exchange and slot
// service read/write (held per slot/index). Broadcasts (global control) get no answer.
// Data exchange: the received outputs are kept, and the inputs returned are those outputs repeated or cut
// to the input length (input byte i = output byte i mod output length; zeros when there are no outputs).
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;

namespace Dalmemex.ZBusSlaveStandin
{
    public sealed class ZBusSlaveStandin : IDisposable
    {
        private const byte SD1 = 0x10, SD2 = 0x68, ED = 0x16;
        private const byte AckDL = 0x08, AckRS = 0x03;
        private static readonly byte[] DataTypeSize = { 0, 1, 1, 2, 4, 1, 2, 4, 4 };

        private readonly SerialPort port;
        private readonly Thread thread;
        private readonly byte address;
        private readonly ushort ident;
        private readonly List<byte> rx = new List<byte>();
        private readonly Dictionary<int, byte[]> slotData = new Dictionary<int, byte[]>();
        private byte[] prm = new byte[0];
        private byte[] cfg = new byte[0];
        private byte[] outputs = new byte[0];
        private int inputLength;
        private bool prmSet, cfgSet;
        private volatile bool closed;

        public ZBusSlaveStandin(string portName, byte address, ushort ident, int baudrate)
        {
            this.address = address;
            this.ident = ident;
            port = new SerialPort(portName, baudrate, Parity.Even, 8, StopBits.One);
            port.Open();
            port.DiscardInBuffer();
            thread = new Thread(Run) { Name = "ZBusSlaveStandin", IsBackground = true };
            thread.Start();
        }

        public void Dispose()
        {
            closed = true;
            port.Close();
            thread.Join(1000);
        }

        private void Run()
        {
            var buffer = new byte[512];
            try
            {
                while (true)
                {
                    int n = port.BaseStream.Read(buffer, 0, buffer.Length);
                    for (int i = 0; i < n; i++) rx.Add(buffer[i]);
                    while (TakeFrame()) { }
                }
            }
            catch (Exception) when (closed) { }
        }

        // Takes one frame from the head of rx and handles it; drops a byte that starts no valid frame.
        // Returns false when more bytes are needed.
        private bool TakeFrame()
        {
            if (rx.Count == 0) return false;
            if (rx[0] == SD1)
            {
                if (rx.Count < 5) return false;
                if (rx[4] == ED && (byte)(rx[1] + rx[2]) == rx[3])
                {
                    var da = rx[1];
                    var fc = rx[2];
                    rx.RemoveRange(0, 5);
                    if ((da & 0x7F) == address && (fc & 0x4F) == 0x49)
                        port.BaseStream.Write(new byte[] { SD1, 0, 0, 0, ED }, 0, 5);
                    return true;
                }
            }
            else if (rx[0] == SD2)
            {
                if (rx.Count < 4) return false;
                int le = rx[1];
                if (rx[2] == le && rx[3] == SD2 && le >= 2)
                {
                    if (rx.Count < le + 6) return false;
                    byte cs = 0;
                    for (int i = 4; i < 4 + le; i++) cs += rx[i];
                    if (rx[4 + le] == cs && rx[5 + le] == ED)
                    {
                        var frame = rx.GetRange(4, le).ToArray();
                        rx.RemoveRange(0, le + 6);
                        if ((frame[0] & 0x7F) == address && (frame[1] & 0x40) != 0)
                            HandleRequest(frame);
                        return true;
                    }
                }
            }
            rx.RemoveAt(0);
            return true;
        }

        // frame = DA FC [CMD] data
        private void HandleRequest(byte[] frame)
        {
            bool hasCmd = (frame[0] & 0x80) != 0;
            if (hasCmd && frame.Length < 3) return;
            int cmd = hasCmd ? frame[2] : 0;
            int offset = hasCmd ? 3 : 2;
            var data = new byte[frame.Length - offset];
            Array.Copy(frame, offset, data, 0, data.Length);
            switch (cmd)
            {
                case 0: // data exchange
                    if (!prmSet || !cfgSet) { Reply(AckRS, new byte[0]); break; }
                    outputs = data;
                    var inputs = new byte[inputLength];
                    for (int i = 0; i < inputs.Length && outputs.Length > 0; i++)
                        inputs[i] = outputs[i % outputs.Length];
                    Reply(AckDL, inputs);
                    break;
                case 2: // SetPrm
                    prm = data;
                    prmSet = true;
                    port.BaseStream.Write(new byte[] { 0xE5 }, 0, 1);
                    break;
                case 3: // CheckCfg
                    cfg = data;
                    cfgSet = SizeImages(data);
                    port.BaseStream.Write(new byte[] { 0xE5 }, 0, 1);
                    break;
                case 4: // ReadDiagData
                    bool ready = prmSet && cfgSet;
                    Reply(AckDL, new byte[] { (byte)(ready ? 0 : 0x02), (byte)(prmSet ? 0x04 : 0x05), 0, 0,
                        (byte)(ident >> 8), (byte)ident });
                    break;
                case 8: // GetPrm
                    Reply(AckDL, prm);
                    break;
                case 9: // GetCfg
                    Reply(AckDL, cfg);
                    break;
                case 10: // SlotService [op slot index size][data]
                    if (data.Length < 4) break;
                    int key = data[1] << 8 | data[2];
                    var answer = new byte[4];
                    Array.Copy(data, answer, 4);
                    if (data[0] == 0x03)
                    {
                        slotData.TryGetValue(key, out var stored);
                        Array.Resize(ref answer, 4 + data[3]);
                        if (stored != null) Array.Copy(stored, 0, answer, 4, Math.Min(stored.Length, data[3]));
                    }
                    else if (data[0] == 0x04)
                    {
                        var value = new byte[data.Length - 4];
                        Array.Copy(data, 4, value, 0, value.Length);
                        slotData[key] = value;
                    }
                    else
                        answer[0] |= 0x80;
                    Reply(AckDL, answer);
                    break;
            }
        }

        // cfg = [module count][u16 LE descriptor]...; descriptor bits 15..14 direction (1 in, 2 out, 3 both),
        // 13..8 count - 1, 7..0 data type (bools packed 8 to a byte).
        private bool SizeImages(byte[] c)
        {
            if (c.Length < 1 || c.Length < 1 + 2 * c[0]) return false;
            int inLen = 0, outLen = 0;
            for (int i = 0; i < c[0]; i++)
            {
                int d = c[1 + 2 * i] | c[2 + 2 * i] << 8;
                int count = ((d >> 8) & 0x3F) + 1, type = d & 0xFF;
                int size = type == 1 ? (count + 7) / 8 : type < DataTypeSize.Length ? count * DataTypeSize[type] : 0;
                if ((d & 0x4000) != 0) inLen += size;
                if ((d & 0x8000) != 0) outLen += size;
            }
            inputLength = inLen;
            outputs = new byte[outLen];
            return true;
        }

        // SD2 reply to the master (address 0), no CMD byte; FC = station type slave (0) | ack code.
        private void Reply(byte ack, byte[] data)
        {
            var f = new byte[data.Length + 8];
            f[0] = SD2; f[1] = f[2] = (byte)(data.Length + 2); f[3] = SD2;
            f[4] = 0; f[5] = ack;
            Array.Copy(data, 0, f, 6, data.Length);
            byte cs = 0;
            for (int i = 4; i < 6 + data.Length; i++) cs += f[i];
            f[6 + data.Length] = cs;
            f[7 + data.Length] = ED;
            port.BaseStream.Write(f, 0, f.Length);
        }
    }

    public static class Program
    {
        // dotnet run --project stubs/Dalmemex.ZBusSlaveStandin -- <port> <address 1..125> <ident hex> [baud]
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: Dalmemex.ZBusSlaveStandin <port> <address> <ident hex> [baud]");
                return 2;
            }
            int baud = args.Length > 3 ? int.Parse(args[3]) : 9600;
            using (new ZBusSlaveStandin(args[0], byte.Parse(args[1]), Convert.ToUInt16(args[2], 16), baud))
            {
                Console.WriteLine("ZBus slave " + args[1] + " ident 0x" + args[2] + " on " + args[0]);
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }
    }
}
