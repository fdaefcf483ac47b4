using System.Collections.Generic;
using Dalmemex.Modbus.Device;

namespace Dalmemex.Modbus.Extensions.Clp
{
    /// <summary>
    /// Register access and identification of a directly connected device.
    /// </summary>
    public static class ModbusMasterClp
    {
        public static ushort ReadRegister(ModbusMaster master, byte slaveAddress, ushort registerAddress)
        {
            return master.ReadHolding(slaveAddress, null, registerAddress, 1)[0];
        }

        /// <summary>
        /// Keys are start addresses; the values are the register counts asked and the registers read.
        /// </summary>
        public static Dictionary<ushort, List<ushort>> ReadMultipleRegisters(ModbusMaster master, byte slaveAddress, Dictionary<ushort, byte> startAndCount)
        {
            return master.ReadBlocks(slaveAddress, null, startAndCount);
        }

        public static void WriteRegister(ModbusMaster master, byte slaveAddress, ushort registerAddress, ushort value)
        {
            master.WriteSingle(slaveAddress, null, registerAddress, value);
        }

        public static void WriteMultipleRegisters(ModbusMaster master, byte slaveAddress, Dictionary<ushort, List<ushort>> startAndValues)
        {
            master.WriteBlocks(slaveAddress, null, startAndValues);
        }

        public static void RebootDevice(ModbusMaster master, byte slaveAddress)
        {
            master.RebootDevice(slaveAddress);
        }

        /// <summary>
        /// FC17: the address the device reports and its family (ver).
        /// </summary>
        public static void GetID(ModbusMaster master, byte slaveAddress, out byte mbAddress, out byte ver)
        {
            var id = master.ReportSlaveId(slaveAddress, null);
            mbAddress = id[0];
            ver = id[1];
        }
    }
}
