// Stands in for the TFTP server of the CPU2 controller (and SER_WL1): RFC 1350, read and write
// requests, octet mode, 512-byte blocks, each transfer on its
// own port (TID), on 127.0.0.1. Files are held by the name the client sends, e.g. c:\config.dat.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Dalmemex.Standins
{
    public sealed class TftpServer : IDisposable
    {
        private const ushort RRQ = 1, DATA = 3, ACK = 4, ERROR = 5;
        private const int BlockSize = 512, Timeout = 1000, Retries = 5;

        private readonly UdpClient socket;

        /// <param name="port">UDP port on 127.0.0.1; 0 takes a free one (see Port).</param>
        public TftpServer(int port)
        {
            socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            Port = ((IPEndPoint)socket.Client.LocalEndPoint).Port;
            new Thread(Run) { IsBackground = true, Name = "TftpServer " + Port }.Start();
        }

        public int Port { get; }

        /// <summary>The files held, by name (case-insensitive). Lock it when touching it while transfers run.</summary>
        public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

        private void Run()
        {
            try
            {
                while (true)
                {
                    var remote = new IPEndPoint(IPAddress.Any, 0);
                    var request = socket.Receive(ref remote);
                    new Thread(() => Transfer(request, remote)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void Transfer(byte[] request, IPEndPoint remote)
        {
            using (var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                peer.Client.ReceiveTimeout = Timeout;
                try
                {
                    var name = Encoding.ASCII.GetString(request, 2, Array.IndexOf(request, (byte)0, 2) - 2);
                    // Any request that is not a read (opcode 1) is served here as a write, and the
                    // mode string after the file name is never read. RFC 1350 also defines
                    // netascii and mail modes, and it answers an illegal operation with an ERROR
                    // packet.
                    if (Word(request, 0) == RRQ)
                        SendFile(peer, remote, name);
                    else
                        ReceiveFile(peer, remote, name);
                }
                catch (SocketException) { }
            }
        }

        private void SendFile(UdpClient peer, IPEndPoint remote, string name)
        {
            byte[] file;
            lock (Files)
            {
                if (!Files.TryGetValue(name, out file))
                {
                    Error(peer, remote, 1, "File not found");
                    return;
                }
            }
            for (ushort block = 1; ; block++)
            {
                var offset = (block - 1) * BlockSize;
                var count = Math.Min(BlockSize, file.Length - offset);
                var packet = new byte[4 + count];
                SetWord(packet, 0, DATA);
                SetWord(packet, 2, block);
                Buffer.BlockCopy(file, offset, packet, 4, count);
                if (!Exchange(peer, remote, packet, p => Word(p, 0) == ACK && Word(p, 2) == block))
                    return;
                if (count < BlockSize)
                    return;
            }
        }

        private void ReceiveFile(UdpClient peer, IPEndPoint remote, string name)
        {
            var file = new MemoryStream();
            var ack = new byte[4];
            SetWord(ack, 0, ACK);
            for (ushort block = 1; ; block++)
            {
                byte[] data = null;
                if (!Exchange(peer, remote, ack, p => { data = p; return Word(p, 0) == DATA && Word(p, 2) == block; }))
                    return;
                file.Write(data, 4, data.Length - 4);
                ack = new byte[4];
                SetWord(ack, 0, ACK);
                SetWord(ack, 2, block);
                if (data.Length - 4 < BlockSize)
                {
                    lock (Files)
                        Files[name] = file.ToArray();
                    peer.Send(ack, 4, remote);
                    return;
                }
            }
        }

        /// <summary>Sends a packet until the peer answers with the expected one (or gives up).</summary>
        private static bool Exchange(UdpClient peer, IPEndPoint remote, byte[] packet, Func<byte[], bool> expected)
        {
            for (int attempt = 0; attempt < Retries; attempt++)
            {
                peer.Send(packet, packet.Length, remote);
                try
                {
                    while (true)
                    {
                        var from = new IPEndPoint(IPAddress.Any, 0);
                        var reply = peer.Receive(ref from);
                        // A packet from another port is dropped without an answer, and an ERROR
                        // packet from the client is not recognised, so the transfer goes on
                        // retrying until it times out. RFC 1350 sends an ERROR packet (unknown
                        // transfer ID) to a wrong source and ends a transfer on an ERROR packet.
                        if (from.Port != remote.Port || reply.Length < 4)
                            continue;
                        if (expected(reply))
                            return true;
                    }
                }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.TimedOut || e.SocketErrorCode == SocketError.WouldBlock) { }
            }
            return false;
        }

        private static void Error(UdpClient peer, IPEndPoint remote, ushort code, string message)
        {
            var text = Encoding.ASCII.GetBytes(message);
            var packet = new byte[5 + text.Length];
            SetWord(packet, 0, ERROR);
            SetWord(packet, 2, code);
            Buffer.BlockCopy(text, 0, packet, 4, text.Length);
            peer.Send(packet, packet.Length, remote);
        }

        private static ushort Word(byte[] p, int i) => (ushort)(p[i] << 8 | p[i + 1]);

        private static void SetWord(byte[] p, int i, ushort v)
        {
            p[i] = (byte)(v >> 8);
            p[i + 1] = (byte)v;
        }

        public void Dispose() => socket.Close();
    }
}
