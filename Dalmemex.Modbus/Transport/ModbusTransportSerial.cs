/*
 * Exchanges Modbus RTU frames over a serial port that is opened at construction with even parity.
 * ReadFrame grows a buffer until FrameLength reports the reply as whole. Service and Route replies
 * carry no length in their header, so for them it reads until the CRC checks and Quiet sees no
 * further bytes. Every port call except Open goes through Call, which turns timeouts and port
 * errors into ModbusException.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace Dalmemex.Modbus.Transport
{
    /// <summary>
    /// Modbus RTU on a serial port, 8 data bits, even parity, 1 stop bit.
    /// </summary>
    public class ModbusTransportSerial : ModbusTransport
    {
        private readonly SerialPort port;

        public ModbusTransportSerial(string portName, int baudrate)
        {
            port = new SerialPort(portName, baudrate, Parity.Even, 8, StopBits.One);
            port.Open();
            ApplyReadTimeout();
        }

        public override void Dispose()
        {
            port.Dispose();
        }

        internal override void DiscardInput()
        {
            Call(() => port.DiscardInBuffer());
        }

        internal override void Write(byte[] frame)
        {
            Call(() => port.Write(frame, 0, frame.Length));
        }

        internal override byte[] ReadFrame()
        {
            var frame = new byte[256];
            int count = 0;
            int length;
            while (true)
            {
                // Example of an FC03 reply of two registers: at 0 bytes FrameLength asks for 2, at
                // 2 it asks for 3, and then it asks for 3 + byteCount 4 + 2 CRC = 9.
                length = FrameLength(frame, count);
                if (length == 0)
                {
                    // the maker's functions: whole when the CRC checks and the line stays quiet
                    if (count >= 4 && CrcOk(frame, count) && Quiet())
                    {
                        break;
                    }

                    // With the length unknown, the loop reads one byte at a time; a CRC that
                    // matches too early is rejected by Quiet while bytes are still arriving.
                    length = count + 1;
                }
                else if (count >= length)
                {
                    break;
                }

                if (length > frame.Length)
                {
                    // Doubling the buffer keeps a long Service reply, which grows one byte per
                    // pass, from being resized on every byte.
                    Array.Resize(ref frame, Math.Max(length, frame.Length * 2));
                }

                // Read may return fewer bytes than asked for, so the loop checks the length again;
                // the lambda updates the captured count.
                Call(() => count += port.Read(frame, count, length - count));
            }

            Array.Resize(ref frame, count);
            return frame;
        }

        /// <summary>
        /// No byte within an inter-frame gap (at least 20 ms).
        /// </summary>
        private bool Quiet()
        {
            // 40000 / baud ms is about 3.6 character times of 11 bits; at 9600 baud that comes to
            // 4 ms, so the 20 ms floor applies.
            Thread.Sleep(Math.Max(20, 40000 / port.BaudRate));
            int waiting = 0;
            Call(() => waiting = port.BytesToRead);
            return waiting == 0;
        }

        protected override void ApplyReadTimeout()
        {
            if (port != null)
            {
                port.ReadTimeout = ReadTimeout;
            }
        }

        private static void Call(Action action)
        {
            try
            {
                action();
            }
            catch (TimeoutException ex)
            {
                throw new ModbusException("No reply within the timeout", ex);
            }
            catch (IOException ex)
            {
                throw new ModbusException("Serial port error", ex);
            }
            catch (InvalidOperationException ex)
            {
                throw new ModbusException("Serial port is closed", ex);
            }
        }
    }
}
