// Stands in for the RS-485 line of Dalmemex devices: Modbus RTU frames on a serial port (a pty
// from socat), 8E1 like the master, answered by the device stand-ins on that line. Opening a pty
// works under .NET 10 only (Mono's SerialPort refuses a pty).
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace Dalmemex.Standins
{
    public sealed class RtuSerialServer : IDisposable
    {
        private readonly SerialPort port;
        private readonly ModbusStandin[] devices;

        public RtuSerialServer(string portName, int baudrate, params ModbusStandin[] devices)
        {
            this.devices = devices;
            port = new SerialPort(portName, baudrate, Parity.Even, 8, StopBits.One) { ReadTimeout = 50 };
            port.Open();
            new Thread(Run) { IsBackground = true, Name = "RtuSerialServer " + portName }.Start();
        }

        /// <summary>A frame ends when its CRC checks; a pause of ReadTimeout drops a broken one.</summary>
        private void Run()
        {
            var frame = new MemoryStream();
            var buffer = new byte[256];
            try
            {
                while (true)
                {
                    int n;
                    try
                    {
                        n = port.Read(buffer, 0, buffer.Length);
                    }
                    catch (TimeoutException)
                    {
                        frame.SetLength(0);
                        continue;
                    }
                    frame.Write(buffer, 0, n);
                    if (frame.Length < 4)
                        continue;
                    var adu = frame.ToArray();
                    if (!ModbusStandin.CrcOk(adu))
                        continue;
                    frame.SetLength(0);
                    var reply = devices.FirstOrDefault(d => d.Serves(adu[0]))?.Process(adu);
                    if (reply != null)
                        port.Write(reply, 0, reply.Length);
                }
            }
            catch (Exception) when (!port.IsOpen) { }
        }

        public void Dispose() => port.Close();
    }
}
