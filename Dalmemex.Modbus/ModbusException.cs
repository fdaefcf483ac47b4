using System;

namespace Dalmemex.Modbus
{
    /// <summary>
    /// Every failure of a Modbus exchange: timeout, CRC mismatch, short or malformed reply,
    /// exception reply of the device, port or socket error.
    /// </summary>
    public class ModbusException : Exception
    {
        public ModbusException(string message)
            : base(message)
        {
        }

        public ModbusException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
