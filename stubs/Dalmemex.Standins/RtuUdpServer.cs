// Stands in for the Ethernet link of a Dalmemex device: Modbus RTU ADUs, one per UDP datagram,
// answered by a device stand-in on 127.0.0.1.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Dalmemex.Standins
{
    public sealed class RtuUdpServer : IDisposable
    {
        private readonly UdpClient socket;
        private readonly ModbusStandin device;

        /// <param name="port">UDP port on 127.0.0.1; 0 takes a free one (see Port).</param>
        public RtuUdpServer(ModbusStandin device, int port)
        {
            this.device = device;
            socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            Port = ((IPEndPoint)socket.Client.LocalEndPoint).Port;
            new Thread(Run) { IsBackground = true, Name = "RtuUdpServer " + Port }.Start();
        }

        public int Port { get; }

        private void Run()
        {
            try
            {
                while (true)
                {
                    var remote = new IPEndPoint(IPAddress.Any, 0);
                    var request = socket.Receive(ref remote);
                    var reply = device.Process(request);
                    if (reply != null)
                        socket.Send(reply, reply.Length, remote);
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        public void Dispose() => socket.Close();
    }
}
