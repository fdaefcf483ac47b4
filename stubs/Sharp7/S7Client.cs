// Stands in for Sharp7's S7Client (outside library, not served): connects to an S7 PLC over ISO-on-TCP
// (RFC 1006 TPKT, COTP connection request, S7 setup communication) and reads the CPU identification
// (SZL 0x001C). Written from the callers and the public protocol. Returns 0 on success, an error code otherwise.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Sharp7
{
    public class S7Client
    {
        public const ushort CONNTYPE_PG = 0x01;

        private const int errTCPConnectionFailed = 0x0001;
        private const int errTCPData = 0x0002;
        private const int errIsoConnect = 0x0003;
        private const int errNegotiatingPDU = 0x0004;
        private const int errInvalidPlcAnswer = 0x0006;

        private const int ConnectTimeout = 2000;
        private const int ReceiveTimeout = 2000;
        private const ushort RequestedPduLength = 480;
        private const ushort SzlComponentIdentification = 0x001C;

        private ushort connectionType = CONNTYPE_PG;
        private string address;
        private ushort localTSAP;
        private ushort remoteTSAP;
        private TcpClient client;
        private NetworkStream stream;
        private ushort pduReference;

        /// <summary>
        /// TCP port of the PLC (ISO-on-TCP, 102).
        /// </summary>
        public int PLCPort { get; set; } = 102;

        public struct S7CpuInfo
        {
            public string ModuleTypeName;
        }

        public int SetConnectionType(ushort connectionType)
        {
            this.connectionType = connectionType;
            return 0;
        }

        /// <summary>
        /// Sets the PLC address and the TSAPs of the connection request. A zero remote TSAP stands for
        /// the connection type to rack 0, slot 0.
        /// </summary>
        public int SetConnectionParams(string address, ushort localTSAP, ushort remoteTSAP)
        {
            this.address = address;
            this.localTSAP = localTSAP;
            this.remoteTSAP = remoteTSAP;
            return 0;
        }

        public int Connect()
        {
            Close();
            client = new TcpClient();
            try
            {
                if (!client.ConnectAsync(address, PLCPort).Wait(ConnectTimeout))
                {
                    Close();
                    return errTCPConnectionFailed;
                }
            }
            catch (Exception)
            {
                Close();
                return errTCPConnectionFailed;
            }
            stream = client.GetStream();
            stream.ReadTimeout = ReceiveTimeout;
            int result = IsoConnect();
            if (result == 0)
                result = NegotiatePduLength();
            if (result != 0)
                Close();
            return result;
        }

        /// <summary>
        /// Reads SZL 0x001C (component identification) and takes the module type name from its records.
        /// </summary>
        public int GetCpuInfo(ref S7CpuInfo info)
        {
            byte[] request =
            {
                0x32, 0x07, 0x00, 0x00, 0x00, 0x00, 0x00, 0x08, 0x00, 0x08,
                // Parameter: userdata head, request, CPU functions, read SZL, sequence 0.
                0x00, 0x01, 0x12, 0x04, 0x11, 0x44, 0x01, 0x00,
                // Data: return code, octet string, length 4, SZL id, SZL index.
                0xFF, 0x09, 0x00, 0x04, SzlComponentIdentification >> 8, SzlComponentIdentification & 0xFF, 0x00, 0x00
            };
            byte[] answer;
            int result = ExchangeS7(request, out answer);
            if (result != 0)
                return result;
            if (answer.Length < 10 || answer[1] != 0x07)
                return errInvalidPlcAnswer;
            int parameterLength = Word(answer, 6);
            int data = 10 + parameterLength;
            if (parameterLength < 12 || answer.Length < data + 12 || Word(answer, 20) != 0 || answer[data] != 0xFF)
                return errInvalidPlcAnswer;
            int recordLength = Word(answer, data + 8);
            int recordCount = Word(answer, data + 10);
            int record = data + 12;
            if (recordLength < 2 || answer.Length < record + recordCount * recordLength)
                return errInvalidPlcAnswer;
            for (int i = 0; i < recordCount; i++, record += recordLength)
            {
                if (Word(answer, record) == 7)
                    info.ModuleTypeName = Encoding.ASCII.GetString(answer, record + 2, recordLength - 2).TrimEnd('\0', ' ');
            }
            return 0;
        }

        /// <summary>
        /// COTP connection request (TPDU size 1024, calling and called TSAP); a connection confirm must answer.
        /// </summary>
        private int IsoConnect()
        {
            ushort calledTSAP = remoteTSAP != 0 ? remoteTSAP : (ushort)(connectionType << 8);
            byte[] request =
            {
                0x03, 0x00, 0x00, 22,
                17, 0xE0, 0x00, 0x00, 0x00, 0x01, 0x00,
                0xC0, 0x01, 0x0A,
                0xC1, 0x02, (byte)(localTSAP >> 8), (byte)localTSAP,
                0xC2, 0x02, (byte)(calledTSAP >> 8), (byte)calledTSAP
            };
            try
            {
                stream.Write(request, 0, request.Length);
                byte[] answer = ReceiveTpkt();
                return answer.Length >= 2 && (answer[1] & 0xF0) == 0xD0 ? 0 : errIsoConnect;
            }
            catch (IOException)
            {
                return errTCPData;
            }
        }

        /// <summary>
        /// S7 setup communication; the PLC answers with the PDU length it grants.
        /// </summary>
        private int NegotiatePduLength()
        {
            byte[] request =
            {
                0x32, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00, 0x08, 0x00, 0x00,
                0xF0, 0x00, 0x00, 0x01, 0x00, 0x01, RequestedPduLength >> 8, RequestedPduLength & 0xFF
            };
            byte[] answer;
            int result = ExchangeS7(request, out answer);
            if (result != 0)
                return result;
            if (answer.Length < 20 || answer[1] != 0x03 || Word(answer, 10) != 0 || answer[12] != 0xF0 || Word(answer, 18) == 0)
                return errNegotiatingPDU;
            return 0;
        }

        /// <summary>
        /// Sends an S7 PDU (with the next PDU reference) in a COTP data TPDU and returns the S7 PDU of the answer.
        /// </summary>
        private int ExchangeS7(byte[] s7, out byte[] answer)
        {
            answer = null;
            pduReference++;
            s7[4] = (byte)(pduReference >> 8);
            s7[5] = (byte)pduReference;
            int length = 7 + s7.Length;
            byte[] frame = new byte[length];
            frame[0] = 0x03;
            frame[2] = (byte)(length >> 8);
            frame[3] = (byte)length;
            frame[4] = 0x02;
            frame[5] = 0xF0;
            frame[6] = 0x80;
            Buffer.BlockCopy(s7, 0, frame, 7, s7.Length);
            byte[] payload;
            try
            {
                stream.Write(frame, 0, frame.Length);
                payload = ReceiveTpkt();
            }
            catch (IOException)
            {
                return errTCPData;
            }
            int start = payload.Length > 0 ? payload[0] + 1 : 0;
            if (payload.Length < 2 || payload[1] != 0xF0 || payload.Length < start + 10 || payload[start] != 0x32)
                return errInvalidPlcAnswer;
            answer = new byte[payload.Length - start];
            Buffer.BlockCopy(payload, start, answer, 0, answer.Length);
            return 0;
        }

        /// <summary>
        /// Reads one TPKT and returns what follows its header (the COTP TPDU).
        /// </summary>
        private byte[] ReceiveTpkt()
        {
            byte[] header = ReadExactly(4);
            if (header[0] != 0x03)
                throw new IOException("Not a TPKT.");
            return ReadExactly(Word(header, 2) - 4);
        }

        private byte[] ReadExactly(int count)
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

        private static int Word(byte[] buffer, int offset)
        {
            return buffer[offset] << 8 | buffer[offset + 1];
        }

        private void Close()
        {
            if (client != null)
                client.Dispose();
            client = null;
            stream = null;
        }
    }
}
