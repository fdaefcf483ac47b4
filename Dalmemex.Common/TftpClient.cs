/*
 * Moves whole files to and from a TFTP server over UDP, one lock-step exchange at a time. Download
 * and Upload build a request, then loop over Exchange, which sends a packet, retries on silence
 * and accepts only the reply its predicate allows. The first accepted reply fixes the server's
 * transfer endpoint in peer, and every later packet goes there instead of the request port.
 * Download buffers the whole file in memory and writes it only after the last block, so an aborted
 * transfer writes nothing. Request, Ack, Opcode and BlockNo build and read the big-endian packet
 * headers.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Dalmemex.Common
{
    /// <summary>
    /// TFTP client (RFC 1350, octet mode) for the controller's files.
    /// Download and Upload return 0 on success; -1 when the peer does not answer, -2 when the
    /// local file cannot be read or written, and 1 + the error code of a TFTP ERROR packet.
    /// </summary>
    public static class TftpClient
    {
        private const byte OpRrq = 1;
        private const byte OpWrq = 2;
        private const byte OpData = 3;
        private const byte OpAck = 4;
        private const byte OpError = 5;
        /// <summary>
        /// Data blocks carry at most 512 bytes; a block shorter than that ends a transfer,
        /// including a zero-byte block when the file size is a multiple of 512.
        /// </summary>
        private const int BlockSize = 512;
        /// <summary>
        /// Each Exchange sends up to Tries times and waits about TimeoutMs after each, so a silent
        /// server makes a call give up with -1 after roughly 5 s.
        /// </summary>
        private const int TimeoutMs = 1000;
        private const int Tries = 5;

        /// <summary>
        /// UDP port of the TFTP server on the host.
        /// </summary>
        public static int Port { get; set; } = 69;

        public static int Download(IPAddress host, string remoteFile, string localFile)
        {
            // Port 0 lets the system pick a free local port, which stays the client's endpoint for
            // the whole transfer.
            using (var udp = new UdpClient(0))
            using (var data = new MemoryStream())
            {
                udp.Client.ReceiveTimeout = TimeoutMs;
                byte[] packet = Request(OpRrq, remoteFile);
                IPEndPoint server = new IPEndPoint(host, Port);
                IPEndPoint peer = null;
                // The first DATA block of a read is number 1.
                ushort block = 1;
                while (true)
                {
                    // Only an ERROR or the DATA block with the expected number is accepted; a
                    // repeated earlier block, such as one resent after a lost ACK, is skipped.
                    byte[] reply = Exchange(udp, packet, server, ref peer, r => Opcode(r) == OpError
                        || (Opcode(r) == OpData && BlockNo(r) == block));
                    if (reply == null)
                    {
                        return -1;
                    }
                    if (Opcode(reply) == OpError)
                    {
                        // In an ERROR packet bytes 2-3 hold the error code, read here with
                        // BlockNo; code 1 gives a return value of 2.
                        return 1 + BlockNo(reply);
                    }
                    // Skips the 4-byte opcode and block header and keeps only the file bytes.
                    data.Write(reply, 4, reply.Length - 4);
                    packet = Ack(block);
                    // Later ACKs go to the endpoint the server answered from, not to the request
                    // port.
                    server = peer;
                    // For a 1300-byte file the blocks carry 512, 512 and 276 bytes, so the loop
                    // stops after block 3.
                    if (reply.Length - 4 < BlockSize)
                    {
                        // The final ACK is sent once without waiting, as no reply follows it.
                        udp.Send(packet, packet.Length, peer);
                        break;
                    }
                    block++;
                }
                try
                {
                    File.WriteAllBytes(localFile, data.ToArray());
                }
                catch (Exception)
                {
                    return -2;
                }
                return 0;
            }
        }

        public static int Upload(IPAddress host, string remoteFile, string localFile)
        {
            byte[] content;
            try
            {
                // The whole local file is read before any packet is sent; a read failure returns
                // -2 without contacting the server.
                content = File.ReadAllBytes(localFile);
            }
            catch (Exception)
            {
                return -2;
            }
            using (var udp = new UdpClient(0))
            {
                udp.Client.ReceiveTimeout = TimeoutMs;
                byte[] packet = Request(OpWrq, remoteFile);
                IPEndPoint server = new IPEndPoint(host, Port);
                IPEndPoint peer = null;
                // The server answers the WRQ with ACK 0, so the first awaited block number is 0.
                ushort block = 0;
                int offset = 0;
                while (true)
                {
                    byte[] reply = Exchange(udp, packet, server, ref peer, r => Opcode(r) == OpError
                        || (Opcode(r) == OpAck && BlockNo(r) == block));
                    if (reply == null)
                    {
                        return -1;
                    }
                    if (Opcode(reply) == OpError)
                    {
                        return 1 + BlockNo(reply);
                    }
                    // The block just acknowledged was the last one when it was shorter than 512.
                    if (block > 0 && packet.Length - 4 < BlockSize)
                    {
                        return 0;
                    }
                    // Redirects all later DATA packets to the server's transfer endpoint.
                    server = peer;
                    block++;
                    // For 1024 bytes the blocks carry 512, 512 and then 0 bytes, and that empty
                    // block signals the end; an empty file is sent as one empty block 1.
                    int n = Math.Min(BlockSize, content.Length - offset);
                    packet = new byte[4 + n];
                    // packet[0] stays 0 because every opcode fits in the low byte.
                    packet[1] = OpData;
                    // The block number is written big-endian in bytes 2-3.
                    packet[2] = (byte)(block >> 8);
                    packet[3] = (byte)block;
                    Array.Copy(content, offset, packet, 4, n);
                    offset += n;
                }
            }
        }

        /// <summary>
        /// Sends the packet and waits for an answer that fits; resends on a timeout. The first
        /// answer fixes the server's transfer port, and later answers from other ports are ignored.
        /// </summary>
        private static byte[] Exchange(UdpClient udp, byte[] packet, IPEndPoint to, ref IPEndPoint peer, Func<byte[], bool> fits)
        {
            // Each pass resends the same packet, so a lost packet or a lost reply is both
            // recovered by resending.
            for (int i = 0; i < Tries; i++)
            {
                udp.Send(packet, packet.Length, to);
                // The deadline also bounds the time spent discarding packets that do not fit, so
                // foreign traffic cannot keep a pass alive forever.
                DateTime end = DateTime.Now.AddMilliseconds(TimeoutMs);
                while (DateTime.Now < end)
                {
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] reply;
                    try
                    {
                        // Waits at most ReceiveTimeout; a timeout surfaces as SocketException,
                        // which ends this pass and triggers a resend.
                        reply = udp.Receive(ref from);
                    }
                    catch (SocketException)
                    {
                        break;
                    }
                    // Packets shorter than a 4-byte header are dropped, and once peer is set so
                    // are packets from any other endpoint.
                    if (reply.Length < 4 || (peer != null && !peer.Equals(from)))
                    {
                        continue;
                    }
                    if (fits(reply))
                    {
                        // Only a reply that fits sets peer, so the first such reply fixes the
                        // transfer endpoint.
                        peer = from;
                        return reply;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Layout is [0][opcode][file name][0]["octet"][0]; the zero bytes come from the new
        /// array's default, and "a.bin" gives 2 + 5 + 1 + 5 + 1 = 14 bytes.
        /// </summary>
        private static byte[] Request(ushort opcode, string file)
        {
            // Encoding.ASCII turns any non-ASCII character of the name into '?'.
            byte[] name = Encoding.ASCII.GetBytes(file);
            byte[] mode = Encoding.ASCII.GetBytes("octet");
            byte[] packet = new byte[2 + name.Length + 1 + mode.Length + 1];
            packet[1] = (byte)opcode;
            Array.Copy(name, 0, packet, 2, name.Length);
            Array.Copy(mode, 0, packet, 3 + name.Length, mode.Length);
            return packet;
        }

        private static byte[] Ack(ushort block)
        {
            return new byte[] { 0, OpAck, (byte)(block >> 8), (byte)block };
        }

        /// <summary>
        /// The opcode and block number are read big-endian from bytes 0-1 and 2-3; callers make
        /// sure the packet has at least 4 bytes.
        /// </summary>
        private static ushort Opcode(byte[] p)
        {
            return (ushort)(p[0] << 8 | p[1]);
        }

        private static ushort BlockNo(byte[] p)
        {
            return (ushort)(p[2] << 8 | p[3]);
        }
    }
}
