using System;
using System.IO.Ports;
using System.Threading;

namespace Dalmemex.ZBUS.Transport
{
    /// <summary>
    /// Транспортный уровень через последовательный порт.
    /// </summary>
    internal sealed class ZBusTransportSerial : ZBusTransport
    {
        /// <summary>
        /// This is static, so it is shared by all serial transports.
        /// </summary>
        private static readonly AutoResetEvent waitHandler = new AutoResetEvent(false);
        SerialPort port;

        /// <summary>
        /// Конструктор с параметрами
        /// </summary>
        /// <param name="portName">Имя порта ввода-вывода</param>
        /// <param name="baudrate">Скорость</param>
        public ZBusTransportSerial(string portName, int baudrate)
            : base()
        {
            port = new SerialPort();
            port.BaudRate = baudrate;
            // The port uses 8 data bits with even parity and one stop bit, so each byte is 11 bits
            // on the line.
            port.Parity = Parity.Even;
            port.DataBits = 8;
            port.StopBits = StopBits.One;
            // This is the value at construction time. Changing ReadTimeout later affects
            // ReadAnyData but not the port setting.
            port.ReadTimeout = this.ReadTimeout;

            // открываем порт ввода-вывода
            try
            {
                port.PortName = portName;
                port.Open();
            }
            catch (Exception ex)
            {
                // Any open failure is rethrown as the public ZBusException with the original text,
                // so callers need to catch only one type.
                throw new ZBusException("Ошибка открытия порта: " + ex.ToString());
            }
        }

        /// <summary>
        /// Освобождение ресурсов.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // This runs even when disposing is false. The buffers of a port that is already closed
            // (a second Dispose) are not touched, so the call still ends in Close.
            if (port.IsOpen)
            {
                port.DiscardOutBuffer();
                port.DiscardInBuffer();
            }
            port.Close();
        }


        #region Opt

        /// <summary>
        /// Выполнение операции записи
        /// </summary>
        protected override int WriteData(byte[] outBuffer, int offset, int count)
        {
            port.DiscardOutBuffer();	// clear low-level out buffer
            // Stale input is discarded before sending, so a late reply to an earlier request
            // cannot be read as the answer to this one.
            port.DiscardInBuffer(); // clear cmd pool
            port.BaseStream.Flush();

            port.BaseStream.Write(outBuffer, offset, count);

            // This always returns 0. Write failures surface as exceptions, not as a return code.
            return 0; // transmited
        }


        /// <summary>
        /// Чтение любых данных
        /// </summary>
        protected override int ReadAnyData(byte[] buffer, int offset, int count, ref bool stop)
        {
            DateTime startTime = DateTime.Now;
            int maxMs = this.ReadTimeout;
            bool timeoutValue = true;
            while (!stop)
            {
                TimeSpan ts = DateTime.Now - startTime;
                // The first byte is awaited for up to ReadTimeout. After any data arrives, the
                // window drops to 5 ms of silence to mark the end of the frame.
                if (ts.TotalMilliseconds >= maxMs)
                {
                    if (timeoutValue)
                    {
                        // после ответа не было
                        // ни байта
                        return -1; // timeout
                    }
                    else
                    {
                        // после начала приема
                        // истек таймаут
                        return offset;
                    }
                }
                // 2,5 bytes at 9600
                int bytesRead = ReadData(buffer, offset, buffer.Length - offset);
                if (bytesRead != 0)
                {
                    timeoutValue = false; // can`t break
                    offset += bytesRead;
                    // 5 ms is roughly 4.5 byte times at 9600 baud with 11-bit characters, so a gap
                    // longer than that ends the frame.
                    maxMs = 5; // ms
                    startTime = DateTime.Now;
                }
                Thread.Sleep(1);
            }

            return 0;
        }

        #endregion // Opt
        /// <summary>
        /// Чтение данных
        /// </summary>
        protected override int ReadData(byte[] inBuffer, int offset, int count)
        {
            Exception ex = null;

            int total = 0;
            try
            {
                if (!port.IsOpen)
                {
                    throw new TransportClosedException("Порт '" + port.PortName + "' закрыт.");
                }

                int bytes = port.BytesToRead;
                total = bytes;
                // When more bytes are pending than the buffer has room for, nothing is read and 0
                // is returned, so the data stays queued until the timeout ends the read.
                if ((bytes > 0) && (total <= count))
                {
                    // Чтение данных;
                    return port.Read(inBuffer, offset, total);
                }
            }
            catch (ArgumentNullException e1) { ex = e1; }
            catch (ArgumentOutOfRangeException e2) { ex = e2; }
            catch (ObjectDisposedException e3) { ex = e3; }
            catch (System.Security.SecurityException e4) { ex = e4; }
            catch (Exception e) { ex = e; }

            if (ex != null)
            {
                // Every failure, including a closed port, is wrapped in
                // TransportTransmitException.
                throw new TransportTransmitException("WriteData Error", ex);
            }

            return 0;
        }
    }
}
