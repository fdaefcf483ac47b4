/*
 * Reaches a module behind a host: every routed request is addressed to hostAddress and names
 * usoAddress as the inner target, so ModbusMaster wraps the inner PDU in a Route request for the
 * host to relay. Apart from the extra host address, these calls mirror the direct ones of
 * ModbusMasterClp and ModbusMasterClp2 and send the same payloads, including the cell config built
 * by the shared CellConfig. A host whose module stays silent answers with a GatewayTargetFailed
 * exception, which reaches the caller as a failed exchange.
 */
using System.Collections.Generic;
using Dalmemex.Modbus.Device;
using Dalmemex.Modbus.Extensions.CLP2;
using Dalmemex.Modbus.Helpers;

namespace Dalmemex.Modbus.Extensions.IXL
{
    /// <summary>
    /// Requests to a module (usoAddress) behind a host (hostAddress), carried by the Route function.
    /// </summary>
    public static class ModbusMasterIXL
    {
        public static ushort ModuleReadRegister(this ModbusMaster master, byte hostAddress, byte usoAddress, ushort registerAddress)
        {
            // Reads with a count of 1, so the only element of the returned array is the register
            // value.
            return master.ReadHolding(hostAddress, usoAddress, registerAddress, 1)[0];
        }

        public static Dictionary<ushort, List<ushort>> ModuleReadMultipleRegisters(this ModbusMaster master, byte hostAddress, byte usoAddress, Dictionary<ushort, byte> startAndCount)
        {
            // Keys are start addresses and the values are byte-sized counts; as in
            // ModbusMasterClp, the result maps each start address to the registers read from it.
            return master.ReadBlocks(hostAddress, usoAddress, startAndCount);
        }

        public static void ModuleWriteRegister(this ModbusMaster master, byte hostAddress, byte usoAddress, ushort registerAddress, ushort value)
        {
            master.WriteSingle(hostAddress, usoAddress, registerAddress, value);
        }

        public static void ModuleWriteMultipleRegisters(this ModbusMaster master, byte hostAddress, byte usoAddress, Dictionary<ushort, List<ushort>> startAndValues)
        {
            master.WriteBlocks(hostAddress, usoAddress, startAndValues);
        }

        public static void ModuleRebootDevice(this ModbusMaster master, byte hostAddress, byte usoAddress)
        {
            // The direct RebootDevice calls ModbusMaster.RebootDevice, but the routed reboot is a
            // plain Reboot service inside Route, and the module acks before it restarts.
            master.Service(hostAddress, usoAddress, ModbusServiceCodes.Reboot, null);
        }

        /// <summary>
        /// Asks the device at hostAddress to blink the LEDs of the module usoAddress (itself or one behind it).
        /// </summary>
        public static void UsoFindItselfVis(this ModbusMaster master, byte hostAddress, byte usoAddress)
        {
            // This request is not routed: it passes a null module and sends usoAddress as the
            // payload, so the host decides which device blinks, itself included when usoAddress is
            // its own address.
            master.Service(hostAddress, null, ModbusServiceCodes.FindItself, new[] { usoAddress });
        }

        public static void ModulePutModuleConfig(this ModbusMaster master, byte hostAddress, byte usoAddress, byte[] config)
        {
            master.Service(hostAddress, usoAddress, ModbusServiceCodes.PutModuleConfig, config);
        }

        public static byte[] ModuleGetModuleConfig(this ModbusMaster master, byte hostAddress, byte usoAddress)
        {
            return master.Service(hostAddress, usoAddress, ModbusServiceCodes.GetModuleConfig, null);
        }

        public static void ModuleSetCalibr(this ModbusMaster master, byte hostAddress, byte usoAddress, byte channelId, byte calibrType, ushort adcValue)
        {
            // Uses the same four-byte layout as the direct SetCalibr, with adc low byte then high
            // byte; for example, 0x0400 goes out as 0x00, 0x04.
            master.Service(hostAddress, usoAddress, ModbusServiceCodes.SetCalibr, new[] { channelId, calibrType, (byte)adcValue, (byte)(adcValue >> 8) });
        }

        public static void ModuleSetCalibr(this ModbusMaster master, byte hostAddress, byte usoAddress, byte[] data)
        {
            master.Service(hostAddress, usoAddress, ModbusServiceCodes.SetCalibr, data);
        }

        public static void ModulePutChannelConfig(this ModbusMaster master, byte hostAddress, byte usoAddress, byte[] data)
        {
            master.Service(hostAddress, usoAddress, ModbusServiceCodes.PutChannelConfig, data);
        }

        public static byte[] ModuleGetCalibr(this ModbusMaster master, byte hostAddress, byte usoAddress, byte[] data)
        {
            return master.Service(hostAddress, usoAddress, ModbusServiceCodes.GetCalibr, data);
        }

        public static byte[] ModuleExchData(this ModbusMaster master, byte hostAddress, byte usoAddress, byte[] data)
        {
            return master.Service(hostAddress, usoAddress, ModbusServiceCodes.ExchData, data);
        }

        public static void ModulePutCellConfig(this ModbusMaster master, byte hostAddress, byte usoAddress, byte cellId, byte cfgType, byte[] cfgData)
        {
            // Reuses the CLP2 payload builder, so a module gets identical bytes whether it is
            // reached directly or through a host.
            master.Service(hostAddress, usoAddress, ModbusServiceCodes.PutCellConfig, ModbusMasterClp2.CellConfig(cellId, cfgType, cfgData));
        }

        public static byte[] ModuleGetVer(this ModbusMaster master, byte hostAddress, byte usoAddress)
        {
            return master.Service(hostAddress, usoAddress, ModbusServiceCodes.Version, null);
        }
    }
}
