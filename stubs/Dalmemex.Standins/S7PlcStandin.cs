// Stands in for a Siemens S7 PLC on ISO-on-TCP, for the S7 search of the connection dialog: on 127.0.0.1
// it confirms the COTP connection request, answers the S7 setup communication and the SZL read 0x001C
// (component identification) with the module type name it holds.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Dalmemex.Standins
{
    /// <summary>
    /// An accept thread hands each TCP client to its own thread, which reads one TPKT frame at a
    /// time (its 4-byte header gives the length), answers it and writes the reply back, ending the
    /// connection when the answer is null.
    /// </summary>
    public sealed class S7PlcStandin : IDisposable
    {
        private const int MaxPduLength = 480;
        private const int SzlRecordLength = 34;
        private readonly TcpListener listener;

        /// <param name="port">TCP port on 127.0.0.1; 0 takes a free one (see Port).</param>
        public S7PlcStandin(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true, Name = "S7PlcStandin " + Port }.Start();
        }

        public int Port { get; }

        public string ModuleTypeName { get; set; } = "";

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true, Name = "S7PlcStandin client" }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    while (true)
                    {
                        byte[] header = ReadExactly(stream, 4);
                        byte[] reply = Answer(ReadExactly(stream, Word(header, 2) - 4));
                        // This stub closes the connection on any request it does not recognise,
                        // where a real S7 PLC would answer other jobs with data or an error.
                        if (reply == null)
                            return;
                        stream.Write(reply, 0, reply.Length);
                    }
                }
                catch (IOException) { }
            }
        }

        /// <summary>
        /// Answers one COTP TPDU (what follows the TPKT header); null for what a PLC would not answer here.
        /// </summary>
        private byte[] Answer(byte[] tpdu)
        {
            if (tpdu.Length < 7)
                return null;
            if ((tpdu[1] & 0xF0) == 0xE0)
            {
                // Connection confirm: the request's parameters, its source reference as destination.
                byte[] confirm = (byte[])tpdu.Clone();
                confirm[1] = 0xD0;
                confirm[2] = tpdu[4];
                confirm[3] = tpdu[5];
                confirm[4] = 0x00;
                confirm[5] = 0x01;
                return Tpkt(confirm);
            }
            int s7 = tpdu[0] + 1;
            if (tpdu[1] != 0xF0 || tpdu.Length < s7 + 10 || tpdu[s7] != 0x32)
                return null;
            if (tpdu[s7 + 1] == 0x01 && tpdu.Length >= s7 + 18 && tpdu[s7 + 10] == 0xF0)
                return SetupCommunication(tpdu, s7);
            if (tpdu[s7 + 1] == 0x07 && tpdu.Length >= s7 + 26 && tpdu[s7 + 15] == 0x44 && tpdu[s7 + 16] == 0x01)
                return ReadSzl(tpdu, s7);
            return null;
        }

        private static byte[] SetupCommunication(byte[] tpdu, int s7)
        {
            int pduLength = Math.Min(Word(tpdu, s7 + 16), MaxPduLength);
            return Data(new byte[]
            {
                0x32, 0x03, 0x00, 0x00, tpdu[s7 + 4], tpdu[s7 + 5], 0x00, 0x08, 0x00, 0x00, 0x00, 0x00,
                0xF0, 0x00, tpdu[s7 + 12], tpdu[s7 + 13], tpdu[s7 + 14], tpdu[s7 + 15], (byte)(pduLength >> 8), (byte)pduLength
            });
        }

        /// <summary>
        /// SZL 0x001C: one record, index 7, the module type name.
        /// </summary>
        private byte[] ReadSzl(byte[] tpdu, int s7)
        {
            int data = s7 + 10 + Word(tpdu, s7 + 6);
            byte[] reply = new byte[22 + 12 + SzlRecordLength];
            byte[] head = { 0x32, 0x07, 0x00, 0x00, tpdu[s7 + 4], tpdu[s7 + 5], 0x00, 12, 0, 0, 0x00, 0x01, 0x12, 0x08, 0x12, 0x84, 0x01, tpdu[s7 + 17], 0x00, 0x00, 0x00, 0x00 };
            Buffer.BlockCopy(head, 0, reply, 0, head.Length);
            SetWord(reply, 8, 12 + SzlRecordLength);
            reply[22] = 0xFF;
            reply[23] = 0x09;
            SetWord(reply, 24, 8 + SzlRecordLength);
            SetWord(reply, 26, Word(tpdu, data + 4));
            SetWord(reply, 28, Word(tpdu, data + 6));
            SetWord(reply, 30, SzlRecordLength);
            // The reply always holds exactly one record, index 7, whatever SZL index the request
            // asked for, while a real PLC answers 0x001C with the records the index selects.
            SetWord(reply, 32, 1);
            SetWord(reply, 34, 7);
            byte[] text = Encoding.ASCII.GetBytes(ModuleTypeName);
            Buffer.BlockCopy(text, 0, reply, 36, Math.Min(text.Length, SzlRecordLength - 2));
            return Data(reply);
        }

        private static byte[] Data(byte[] s7)
        {
            byte[] tpdu = new byte[3 + s7.Length];
            tpdu[0] = 0x02;
            tpdu[1] = 0xF0;
            tpdu[2] = 0x80;
            Buffer.BlockCopy(s7, 0, tpdu, 3, s7.Length);
            return Tpkt(tpdu);
        }

        private static byte[] Tpkt(byte[] tpdu)
        {
            byte[] frame = new byte[4 + tpdu.Length];
            frame[0] = 0x03;
            SetWord(frame, 2, frame.Length);
            Buffer.BlockCopy(tpdu, 0, frame, 4, tpdu.Length);
            return frame;
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int offset = 0;
            while (offset < buffer.Length)
            {
                int read = stream.Read(buffer, offset, buffer.Length - offset);
                if (read == 0)
                    throw new IOException("Connection closed.");
                offset += read;
            }
            return buffer;
        }

        private static int Word(byte[] buffer, int offset) => buffer[offset] << 8 | buffer[offset + 1];

        private static void SetWord(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 8);
            buffer[offset + 1] = (byte)value;
        }

        public void Dispose() => listener.Stop();
    }
}
