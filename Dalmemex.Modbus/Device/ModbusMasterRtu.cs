using Dalmemex.Modbus.Transport;

namespace Dalmemex.Modbus.Device
{
    /// <summary>
    /// Modbus RTU master on a serial or UDP transport.
    /// </summary>
    public static class ModbusMasterRtu
    {
        public static ModbusMaster Create(ModbusTransport transport)
        {
            return new ModbusMaster(transport);
        }

        public static void WriteSingleRegister(ModbusMaster master, byte slaveAddress, ushort registerAddress, ushort value)
        {
            master.WriteSingle(slaveAddress, null, registerAddress, value);
        }

        /// <summary>
        /// FC03 in requests of at most 125 registers; count 0 gives an empty array.
        /// </summary>
        public static ushort[] ReadMultipleRegisters(ModbusMaster master, byte slaveAddress, ushort startAddress, ushort count)
        {
            return master.ReadHolding(slaveAddress, null, startAddress, count);
        }
    }
}
