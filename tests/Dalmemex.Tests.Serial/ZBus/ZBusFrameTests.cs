/*
 * Checks how ZBus frames are built, decoded and retried, using a transport held in memory.
 * MemoryTransport records each written frame in Sent. It answers each read with the next queued
 * reply, and gives an empty array (silence) where one is queued or once the queue is empty. The
 * request facts drive the ZBus API and then compare the recorded frames byte by byte.
 * Decode_SD1_SD2_SC calls FindFrame and DecodeFrame directly on hand-built frames. Each fact
 * builds its own transport, so the order of its queued replies is the only shared state a test
 * depends on.
 */
using System;
using System.Collections.Generic;
using Dalmemex.ZBUS;
using Dalmemex.ZBUS.Transport;
using Xunit;

namespace Dalmemex.Tests.Serial.ZBus
{
    /// <summary>The frame rules the jobs rest on, on the internal ZBus/ZBusFrame with a transport in memory.</summary>
    public class ZBusFrameTests
    {
        private static readonly byte[] Silence = new byte[0], SC = { 0xE5 };

        private sealed class MemoryTransport : ZBusTransport
        {
            public readonly List<byte[]> Sent = new List<byte[]>();
            private readonly Queue<byte[]> replies;
            public MemoryTransport(params byte[][] replies) => this.replies = new Queue<byte[]>(replies);
            protected override int WriteData(byte[] outBuffer, int offset, int count)
            {
                // The range expression copies the written bytes into a new array, so the recorded
                // frame stays as it was if the caller reuses its buffer.
                Sent.Add(outBuffer[offset..(offset + count)]);
                return 0;
            }
            protected override int ReadData(byte[] inBuffer, int offset, int count)
            {
                var r = replies.Count > 0 ? replies.Dequeue() : Silence;
                r.CopyTo(inBuffer, offset);
                // The reply's length is the byte count read, so a silent reply reads 0 bytes.
                return r.Length;
            }
        }

        [Fact]
        public void Requests_CarryChecksum_FcbTogglesPerRequestAndRetryKeepsIt()
        {
            // Replies in order: SC for the probe, SC for SetPrm, then silence for the first
            // ReadDiagData try and SC for its retry.
            var t = new MemoryTransport(SC, SC, Silence, SC);
            var zbus = new ZBUS.ZBus(t);
            Assert.Equal(0, zbus.SendRequestFDLStatuswithReply(5));
            Assert.Equal(0, zbus.SetPrm(5, new byte[] { 0xAA }));
            Assert.Equal(0, zbus.ReadDiagData(5));
            // Probe frame: SD1, DA 5, FC 0x49, FCS 0x4E (0x05 + 0x49), ED.
            Assert.Equal(new byte[] { 0x10, 0x05, 0x49, 0x4E, 0x16 }, t.Sent[0]);
            // DA | 0x80 (CMD follows), FC 0x45 | FCB (first request), CMD SetPrm, FCS = 85+65+02+AA
            Assert.Equal(new byte[] { 0x68, 0x04, 0x04, 0x68, 0x85, 0x65, 0x02, 0xAA, 0x96, 0x16 }, t.Sent[1]);
            Assert.Equal(0x5D, t.Sent[2][5]); // 0x4D | FCV, FCB toggled off
            Assert.Equal(t.Sent[2], t.Sent[3]); // the retry after silence repeats the frame
        }

        [Fact]
        public void Decode_SD1_SD2_SC()
        {
            var zbf = new ZBusFrame();
            int length = 0;
            // LE 5 counts DA, FC, CMD and two data bytes. FCS 0xBF = 0x80 + 0x08 + 0x04 + 0x11 +
            // 0x22. DA 0x80 is address 0 with the flag that a CMD byte follows.
            var sd2 = new byte[] { 0x68, 0x05, 0x05, 0x68, 0x80, 0x08, 0x04, 0x11, 0x22, 0xBF, 0x16 };
            Assert.Equal((int)VarDef.ZBusDelimiter.SD2, ZBusFrame.FindFrame(ref sd2, ref length));
            Assert.Equal(11, length);
            Assert.Equal(0, Decode(VarDef.ZBusDelimiter.SD2, zbf, sd2, 0, VarDef.ZBusStationStatus.Master));
            Assert.Equal((VarDef.ZBusCommand.ReadDiagData, ZBusFrameType.Reply, VarDef.ZBusACK.DL, 2),
                (zbf.CMD, zbf.FrameType, zbf.ACK, zbf.DataLength));
            Assert.Equal(new byte[] { 0x11, 0x22 }, zbf.Data[..2]);

            var sd1 = new byte[] { 0x10, 0x05, 0x49, 0x4E, 0x16 };
            Assert.Equal((int)VarDef.ZBusDelimiter.SD1, ZBusFrame.FindFrame(ref sd1, ref length));
            // Station address 5 matches the frame's DA, so it decodes; with 6 the same frame gives
            // -1.
            Assert.Equal(0, Decode(VarDef.ZBusDelimiter.SD1, zbf, sd1, 5, VarDef.ZBusStationStatus.Slave));
            Assert.Equal(ZBusFrameType.RequestFDLStatusWithReply, zbf.FrameType);
            Assert.Equal(-1, Decode(VarDef.ZBusDelimiter.SD1, zbf, sd1, 6, VarDef.ZBusStationStatus.Slave));

            // global control to the broadcast address is taken by every slave as its own
            var gc = new byte[] { 0x68, 0x05, 0x05, 0x68, 0xFF, 0x46, 0x05, 0x00, 0x00, 0x4A, 0x16 };
            // DA 0xFF, FC 0x46, CMD 0x05; FCS 0x4A is the low byte of 0xFF + 0x46 + 0x05. The
            // decoded DA is the receiving station's own 5.
            Assert.Equal(0, Decode(VarDef.ZBusDelimiter.SD2, zbf, gc, 5, VarDef.ZBusStationStatus.Slave));
            Assert.Equal((5, ZBusFrameType.SDN, VarDef.ZBusCommand.GlobalControl), (zbf.DA, zbf.FrameType, zbf.CMD));

            // FindFrame takes the array by ref, so a copy keeps the shared SC reply unchanged for
            // the other facts.
            var sc = (byte[])SC.Clone();
            Assert.Equal((int)VarDef.ZBusDelimiter.SC, ZBusFrame.FindFrame(ref sc, ref length));
            Assert.Equal(1, length);
            Assert.Equal(0, Decode(VarDef.ZBusDelimiter.SC, new ZBusFrame(), sc, 0, VarDef.ZBusStationStatus.Master));
        }

        [Fact]
        public void CorruptedReply_CountsAsSilence_ThreeTriesThenNoAnswer_ProbeTriesOnce()
        {
            // badEcho has LE 5 but a repeated LE of 4. noEnd has a correct FCS of 0x09 but 0x00
            // where ED belongs. The third reply is a well-formed DL reply with no data (LE 2, FCS
            // 0x08).
            var badEcho = new byte[] { 0x68, 0x05, 0x04, 0x68, 0x00, 0x08, 0x01, 0x02, 0x03, 0x0E, 0x16 };
            var noEnd = new byte[] { 0x68, 0x03, 0x03, 0x68, 0x00, 0x08, 0x01, 0x09, 0x00 };
            var t = new MemoryTransport(badEcho, noEnd, new byte[] { 0x68, 0x02, 0x02, 0x68, 0x00, 0x08, 0x08, 0x16 });
            var zbus = new ZBUS.ZBus(t);
            Assert.Equal(0, zbus.ReadDiagData(5));
            // Both corrupted replies count as silence, so the third send gets the valid reply.
            Assert.Equal(3, t.Sent.Count);

            // The queue is empty now, so every read is silent: three more sends, then -2.
            Assert.Equal(-2, zbus.ReadDiagData(5));
            Assert.Equal(6, t.Sent.Count);
            // The FDL status probe sends only once before giving -2.
            Assert.Equal(-2, zbus.SendRequestFDLStatuswithReply(5));
            Assert.Equal(7, t.Sent.Count);
        }

        private static int Decode(VarDef.ZBusDelimiter d, ZBusFrame zbf, byte[] data, byte ts, VarDef.ZBusStationStatus status) =>
            ZBusFrame.DecodeFrame(d, ref zbf, ref data, ts, VarDef.ZBusCommand.Default, status);
    }
}
