/*
 * Carries Modbus frames over a connected UDP socket: OpenSocket creates and connects it, Write
 * sends each frame as one datagram, and ReadFrame returns one received datagram as one frame.
 * ReadFrame and DiscardInput receive into one shared 2048-byte buffer. OpenSocket must succeed
 * before the other calls. Call turns socket failures into ModbusException, and ApplyReadTimeout
 * passes ReadTimeout to the socket.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Dalmemex.Modbus.Transport
{
    /// <summary>
    /// Modbus RTU frames, one per UDP datagram, to ip:port.
    /// </summary>
    public class ModbusTransportUdp : ModbusTransport
    {
        private readonly byte[] buffer = new byte[2048];
        private Socket socket;

        /// <summary>
        /// Returns 0 when the socket is open, 1 on failure.
        /// </summary>
        public int OpenSocket(string ip, ushort port)
        {
            try
            {
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                ApplyReadTimeout();
                // Connecting fixes the peer, so Send and Receive need no endpoint. A bad ip string
                // makes Parse throw FormatException, which gives 1.
                socket.Connect(IPAddress.Parse(ip), port);
                return 0;
            }
            catch (Exception ex) when (ex is SocketException || ex is FormatException || ex is ArgumentException)
            {
                Dispose();
                return 1;
            }
        }

        public override void Dispose()
        {
            if (socket != null)
            {
                socket.Dispose();
                socket = null;
            }
        }

        internal override void DiscardInput()
        {
            // late replies and pending ICMP errors of earlier requests
            try
            {
                // Each Receive removes one queued datagram until Available is 0. A socket error
                // stops the draining without failing.
                while (socket.Available > 0)
                {
                    socket.Receive(buffer);
                }
            }
            catch (SocketException)
            {
            }
        }

        internal override void Write(byte[] frame)
        {
            Call(() => socket.Send(frame));
        }

        internal override byte[] ReadFrame()
        {
            int count = 0;
            Call(() => count = socket.Receive(buffer));
            var frame = new byte[count];
            // Copying out count bytes (for example 8 for an 8-byte reply) keeps the returned frame
            // apart from the reused buffer.
            Buffer.BlockCopy(buffer, 0, frame, 0, count);
            return frame;
        }

        protected override void ApplyReadTimeout()
        {
            if (socket != null)
            {
                socket.ReceiveTimeout = ReadTimeout;
            }
        }

        private static void Call(Action action)
        {
            try
            {
                action();
            }
            catch (SocketException ex)
            {
                // Both codes are reported as a missing reply; any other code is a general socket
                // error.
                throw new ModbusException(ex.SocketErrorCode == SocketError.TimedOut || ex.SocketErrorCode == SocketError.WouldBlock
                    ? "No reply within the timeout" : "Socket error", ex);
            }
            catch (ObjectDisposedException ex)
            {
                throw new ModbusException("Socket is closed", ex);
            }
        }
    }
}
