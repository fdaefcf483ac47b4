using System;
using Dalmemex.Modbus.Transport;

namespace Dalmemex.Modbus.Device
{
    /// <summary>
    /// A Modbus party on a transport; owns the transport and disposes it.
    /// </summary>
    public class ModbusDevice : IDisposable
    {
        protected ModbusDevice(ModbusTransport transport)
        {
            Transport = transport;
        }

        protected ModbusTransport Transport { get; }

        public void Dispose()
        {
            Transport.Dispose();
        }
    }
}
