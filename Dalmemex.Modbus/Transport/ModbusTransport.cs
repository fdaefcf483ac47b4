using System;
using Dalmemex.Modbus.Helpers;

namespace Dalmemex.Modbus.Transport
{
    /// <summary>
    /// Carries Modbus RTU frames ([address][function][data][crc lo][crc hi]) to a device and back.
    /// </summary>
    public abstract class ModbusTransport : IDisposable
    {
        private int readTimeout = 1000;

        /// <summary>
        /// Time to wait for a reply, ms.
        /// </summary>
        public int ReadTimeout
        {
            get { return readTimeout; }
            set
            {
                readTimeout = value;
                ApplyReadTimeout();
            }
        }

        /// <summary>
        /// Repeats of a request whose reply did not come or came broken.
        /// </summary>
        public int Retries { get; set; } = 3;

        public abstract void Dispose();

        internal abstract void DiscardInput();

        internal abstract void Write(byte[] frame);

        /// <summary>
        /// Reads one whole reply frame; throws ModbusException on timeout or link error.
        /// </summary>
        internal abstract byte[] ReadFrame();

        protected abstract void ApplyReadTimeout();

        internal static bool CrcOk(byte[] frame, int count)
        {
            var crc = ModbusUtility.CalculateCrc(frame, 0, count - 2);
            return crc[0] == frame[count - 2] && crc[1] == frame[count - 1];
        }

        /// <summary>
        /// Length of a reply frame as far as its first count bytes tell; the frame is whole when count reaches it.
        /// 0 for the maker's functions, whose frames end where the CRC checks.
        /// </summary>
        internal static int FrameLength(byte[] frame, int count)
        {
            if (count < 2)
            {
                return 2;
            }

            var function = frame[1];
            if ((function & 0x80) != 0)
            {
                return 5;
            }

            switch (function)
            {
                case ModbusServiceCodes.ReadHoldingRegisters:
                case ModbusServiceCodes.ReportSlaveId:
                    return count < 3 ? 3 : 3 + frame[2] + 2;
                case ModbusServiceCodes.WriteSingleRegister:
                case ModbusServiceCodes.WriteMultipleRegisters:
                    return 8;
                case ModbusServiceCodes.Service:
                case ModbusServiceCodes.Route:
                    return 0;
                default:
                    throw new ModbusException(string.Format("Reply with unknown function 0x{0:X2}", function));
            }
        }
    }
}
