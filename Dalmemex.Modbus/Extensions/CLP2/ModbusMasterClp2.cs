/*
 * Sends the maker's Service requests straight to a module at its own Modbus address. Each call
 * passes null where ModbusMasterIXL passes a routed module, so the request is not wrapped in
 * Route. Each method picks one service code and hands its payload to ModbusMaster.Service. The
 * void methods drop the reply, since an empty reply is the ack and a failed exchange surfaces as
 * ModbusException. CellConfig builds the PutCellConfig payload and is shared with the routed
 * calls.
 */
using Dalmemex.Modbus.Device;
using Dalmemex.Modbus.Helpers;

namespace Dalmemex.Modbus.Extensions.CLP2
{
    /// <summary>
    /// Module (USO) services of a directly connected module; usoAddress is its Modbus address.
    /// </summary>
    public static class ModbusMasterClp2
    {
        public static void PutModuleConfig(ModbusMaster master, byte usoAddress, byte[] config)
        {
            master.Service(usoAddress, null, ModbusServiceCodes.PutModuleConfig, config);
        }

        public static byte[] GetModuleConfig(ModbusMaster master, byte usoAddress)
        {
            return master.Service(usoAddress, null, ModbusServiceCodes.GetModuleConfig, null);
        }

        public static void SetCalibr(ModbusMaster master, byte usoAddress, byte channelId, byte calibrType, ushort adcValue)
        {
            // adcValue goes low byte first, because multi-byte values inside services are
            // little-endian: channel 2, type 1 and adc 0x1234 send {2, 1, 0x34, 0x12}.
            master.Service(usoAddress, null, ModbusServiceCodes.SetCalibr, new[] { channelId, calibrType, (byte)adcValue, (byte)(adcValue >> 8) });
        }

        public static void SetCalibr(ModbusMaster master, byte usoAddress, byte[] data)
        {
            master.Service(usoAddress, null, ModbusServiceCodes.SetCalibr, data);
        }

        public static void PutChannelConfig(ModbusMaster master, byte usoAddress, byte[] data)
        {
            master.Service(usoAddress, null, ModbusServiceCodes.PutChannelConfig, data);
        }

        public static byte[] GetCalibr(ModbusMaster master, byte usoAddress, byte[] data)
        {
            return master.Service(usoAddress, null, ModbusServiceCodes.GetCalibr, data);
        }

        public static byte[] ExchData(ModbusMaster master, byte usoAddress, byte[] data)
        {
            return master.Service(usoAddress, null, ModbusServiceCodes.ExchData, data);
        }

        public static void PutCellConfig(ModbusMaster master, byte usoAddress, byte cellId, byte cfgType, byte[] cfgData)
        {
            master.Service(usoAddress, null, ModbusServiceCodes.PutCellConfig, CellConfig(cellId, cfgType, cfgData));
        }

        /// <summary>
        /// Version text of the module.
        /// </summary>
        public static byte[] GetVer(ModbusMaster master, byte usoAddress)
        {
            return master.Service(usoAddress, null, ModbusServiceCodes.Version, null);
        }

        /// <summary>
        /// PutCellConfig payload [cell][cfgType][cfgData...].
        /// </summary>
        internal static byte[] CellConfig(byte cellId, byte cfgType, byte[] cfgData)
        {
            // Two header bytes go ahead of the data. cfgData must not be null, since its Length is
            // read, but it may be empty, which gives just {cell, cfgType}. Cell 3, type 1 and data
            // {0xAA, 0xBB} give {3, 1, 0xAA, 0xBB}.
            var payload = new byte[cfgData.Length + 2];
            payload[0] = cellId;
            payload[1] = cfgType;
            System.Buffer.BlockCopy(cfgData, 0, payload, 2, cfgData.Length);
            return payload;
        }
    }
}
