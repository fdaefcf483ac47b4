/*
 * Drives an RTU master over UDP against a loopback peer whose background thread records each
 * request frame and replies with whatever the current answer delegate builds. Each test sets
 * answer, calls the master, then checks both the decoded results and the exact bytes sent. The
 * transport allows one retry with a 300 ms timeout, and the failure cases count on this: link
 * faults show up as two recorded requests, Modbus exceptions as one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Dalmemex.Modbus;
using Dalmemex.Modbus.Device;
using Dalmemex.Modbus.Extensions.IXL;
using Dalmemex.Modbus.Helpers;
using Dalmemex.Modbus.Transport;
using Xunit;

namespace Dalmemex.Tests
{
    public class ModbusMasterTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free loopback port; the constructor reads it back to point
        /// the transport at this peer.
        /// </summary>
        private readonly UdpClient peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        private readonly List<byte[]> requests = new List<byte[]>();
        private readonly ModbusMaster master;
        /// <summary>
        /// Each test sets this before its first master call; the serving thread only invokes it
        /// after a request arrives, so it is already set by then.
        /// </summary>
        private Func<byte[], byte[]> answer;

        public ModbusMasterTests()
        {
            // Background, so a thread blocked in Receive cannot keep the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
            var transport = new ModbusTransportUdp { ReadTimeout = 300, Retries = 1 };
            Assert.Equal(0, transport.OpenSocket("127.0.0.1", (ushort)((IPEndPoint)peer.Client.LocalEndPoint).Port));
            master = ModbusMasterRtu.Create(transport);
        }

        public void Dispose()
        {
            // Closing the peer afterwards makes the blocked Receive throw, which the catch below
            // swallows to end the serving thread.
            master.Dispose();
            peer.Close();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    var request = peer.Receive(ref from);
                    lock (requests)
                    {
                        requests.Add(request);
                    }

                    // Returning null simulates a silent device, so the master waits out its read
                    // timeout.
                    var reply = answer(request);
                    if (reply != null)
                    {
                        peer.Send(reply, reply.Length, from);
                    }
                }
            }
            catch (Exception)
            {
                // socket closed at the end of the test
            }
        }

        private static byte[] Frame(params byte[] body)
        {
            // The CRC bytes follow the body in the order CalculateCrc returns them; for example,
            // 01 03 00 00 00 02 gets C4 0B, as the first test expects.
            var crc = ModbusUtility.CalculateCrc(body, body.Length);
            return body.Concat(crc).ToArray();
        }

        [Fact]
        public void Requests_and_replies_are_framed_as_rtu_with_crc()
        {
            // FC03 standard frame; service 0x41 [svc][payload]; IXL route 0x42 [uso][inner PDU] via 0xFD
            answer = rq => rq[1] == 0x03 ? Frame(1, 3, 4, 0x12, 0x34, 0xAB, 0xCD)
                : rq[1] == 0x41 ? Frame(0xFD, 0x41, ModbusServiceCodes.DeviceInfo, 51, 0, (byte)'1')
                : Frame(0xFD, 0x42, 7, 0x41, ModbusServiceCodes.Version, (byte)'V');

            // Byte count 4 carries two big-endian registers, 0x1234 and 0xABCD.
            Assert.Equal(new ushort[] { 0x1234, 0xABCD }, ModbusMasterRtu.ReadMultipleRegisters(master, 1, 0, 2));
            Assert.Equal(new byte[] { 51, 0, (byte)'1' }, master.GetVer());
            Assert.Equal(new[] { (byte)'V' }, master.ModuleGetVer(0xFD, 7));
            // A zero-count read returns empty without sending anything, which the request count of
            // three below confirms.
            Assert.Empty(ModbusMasterRtu.ReadMultipleRegisters(master, 1, 0, 0));

            Assert.Equal(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x02, 0xC4, 0x0B }, requests[0]);
            Assert.Equal(Frame(0xFD, 0x41, ModbusServiceCodes.DeviceInfo), requests[1]);
            Assert.Equal(Frame(0xFD, 0x42, 7, 0x41, ModbusServiceCodes.Version), requests[2]);
            Assert.Equal(3, requests.Count);
        }

        [Theory]
        [InlineData("crc", 2)]
        [InlineData("silence", 2)]
        [InlineData("short", 2)]
        [InlineData("exception", 1)]
        [InlineData("routed exception", 1)]
        public void Failures_raise_ModbusException_and_only_link_faults_are_retried(string fault, int attempts)
        {
            answer = rq =>
            {
                switch (fault)
                {
                    // The body is five bytes, so index 5 is the first CRC byte; inverting it
                    // breaks the checksum.
                    case "crc": return Frame(1, 3, 2, 0, 5).Select((b, i) => i == 5 ? (byte)~b : b).ToArray();
                    case "silence": return null;
                    // The byte count says 2 but only one data byte follows.
                    case "short": return Frame(1, 3, 2, 0);
                    case "exception": return Frame(1, 0x83, 2);
                    // A routed reply whose inner PDU carries the exception function 0x83 with code
                    // 4.
                    default: return Frame(1, 0x42, 7, 0x83, 4);
                }
            };

            Assert.Throws<ModbusException>(() => fault == "routed exception"
                ? master.ModuleReadRegister(1, 7, 0)
                : ModbusMasterRtu.ReadMultipleRegisters(master, 1, 0, 1)[0]);
            // Gives the serving thread time to record a late retry before the requests are
            // counted.
            Thread.Sleep(50);
            Assert.Equal(attempts, requests.Count);
        }
    }
}
