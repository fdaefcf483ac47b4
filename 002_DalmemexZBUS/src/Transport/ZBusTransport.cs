/*
 * Abstract byte transport: a subclass supplies raw WriteData and ReadData, and callers send a
 * whole array with Transmit and collect one reply of up to 256 bytes with Receive. Receive goes
 * through the virtual ReadAnyData, which by default makes a single ReadData call; an override can
 * poll until bytes stop arriving. Retries and ReadTimeout hold settings that may not be negative.
 */
using System;
using System.Threading;

namespace Dalmemex.ZBUS.Transport
{
    /// <summary>
    /// ZBusTransport.
    /// </summary>
    internal abstract class ZBusTransport : IDisposable
    {
        int retries = 3;

        /// <summary>
        /// Количество попыток приёма/передачи данных
        /// </summary>
        public int Retries
        {
            get { return retries; }
            set
            {
                // Negative values are rejected, and zero is accepted.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("Retries не может быть меньше 0");
                }
                retries = value;
            }
        }

        int readTimeout = 25;
        /// <summary>
        /// Таймаут между получаемыми через интерфейс байтами
        /// </summary>
        public int ReadTimeout
        {
            get { return readTimeout; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("ReadTimeout не может быть меньше 0");
                }
                readTimeout = value;
            }
        }

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        public ZBusTransport()
        {
        }

        /// <summary>
        /// Освобождение ресурсов.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Освобождение ресурсов.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        { }

        protected abstract int WriteData(byte[] outBuffer, int offset, int count);

        protected abstract int ReadData(byte[] inBuffer, int offset, int count);

        /// <summary>
        /// Передает исходящие данные в порт.
        /// </summary>
        public int Transmit(ref byte[] data)
        {
            // The result is whatever WriteData returns, and ZBus treats any non-zero value as a
            // send failure.
            return WriteData(data, 0, data.Length);
        }

        /// <summary>
        /// получает входящие данные из порта.
        /// </summary>
        public byte[] Receive()
        {
            // The fixed 256-byte buffer caps the size of one reply.
            byte[] inBuffer = new byte[256];

            bool stop = false;
            int count = ReadAnyData(inBuffer, 0, 256, ref stop);
            // Zero or a negative count means no reply and yields null; the serial override returns
            // -1 when no byte arrived before its timeout, and ZBus turns null into -2.
            if (count <= 0)
            {
                return null;
            }

            // Trimming leaves only the received bytes, so frame parsing checks lengths against
            // real data.
            Array.Resize(ref inBuffer, count);
            return inBuffer;
        }

        /// <summary>
        /// Чтение данных
        /// </summary>
        protected virtual int ReadAnyData(byte[] buffer, int offset, int count, ref bool stop)
        {
            // The count argument is ignored here; the read is sized by the space left in the
            // buffer after offset.
            return ReadData(buffer, offset, buffer.Length - offset);
        }

        /// <summary>
        /// Блокировка
        /// </summary>
        protected static void Sleep(int millisecondsTimeout)
        {
            Thread.Sleep(millisecondsTimeout);
        }
    }
}
