/*
 * Wraps one device link used across the workspace. It holds a Modbus master, a ZBUS master, an S7
 * client and the device's address and type. Each register and module operation branches on
 * OverHost. When it is false, the call goes straight to the device through the Clp or Clp2
 * helpers. When it is true, the same operation goes to the IXL Module variant, addressed to
 * ModbusServiceCodes.HostAddress with the target address passed on. ModbusMaster must be assigned
 * before any operation. Disconnect releases both masters and resets the address and type.
 */
using System;
using System.Collections.Generic;
using Sharp7;
using Dalmemex.Common;
using Dalmemex.Configurator.Common;
using Dalmemex.Modbus.Device;
using Dalmemex.Modbus.Extensions.CLP2;
using Dalmemex.Modbus.Extensions.Clp;
using Dalmemex.Modbus.Extensions.IXL;
using Dalmemex.Modbus.Helpers;
using Dalmemex.ZBUS.Device;

namespace Dalmemex.Configurator.Workspace
{
    // Класс для подключения к читомодулю или устройствам по протоколу WI-FI-MASTER или ZBUS-MASTER
    public class Connection : NotifyPropertyChangedBase, IConnection
    {
        public bool Connected { get; set; }

        // Состояние Wi-Fi_MASTER или ZBUS-MASTER, один модуль или много
        public bool OneSlave { get; set; }

        // Если клиент вмешался в работу модулей и перегруппировал их - требуется пересканирование
        public bool Rescan { get; set; }

        // Сканирование устройств через Хост (через модуль УСО)
        public bool OverHost { get; set; }

        public string IPAddress { get; set; }
        public ModbusMaster ModbusMaster { get; set; }
        public byte ModbusAddress { get; set; }
        public DeviceType DeviceType { get; set; }
        public ZBusMaster ZBusMaster { get; set; }
        public S7Client S7Client { get; set; }

        public Connection()
        {

        }

        /// <summary>
        /// Releases and clears the Modbus and ZBUS masters and resets the state flag, the address
        /// (0) and the DeviceType (Unknown). S7Client is left as it is.
        /// </summary>
        public void Disconnect()
        {
            if (ModbusMaster != null)
            {
                ModbusMaster.Dispose();
                ModbusMaster = null;
            }

            if (ZBusMaster != null)
            {
                ZBusMaster.Dispose();
                ZBusMaster = null;
            }

            Connected = false;
            ModbusAddress = 0;
            DeviceType = DeviceType.Unknown;
        }

        /// <summary>
        /// The register operations use the stored ModbusAddress. The module operations below take
        /// their own usoAddr argument instead.
        /// </summary>
        public ushort ReadRegister(ushort regAddress)
        {
            if (!OverHost)
            {
                return ModbusMasterClp.ReadRegister(ModbusMaster, ModbusAddress, regAddress);
            }

            return ModbusMasterIXL.ModuleReadRegister(ModbusMaster, ModbusServiceCodes.HostAddress, ModbusAddress, regAddress);
        }

        /// <summary>
        /// Keys are starting register addresses. For reads, the values are register counts. The
        /// result maps each starting address to the values read there.
        /// </summary>
        public Dictionary<ushort, List<ushort>> ReadMultipleRegisters(Dictionary<ushort, byte> regAddrAndCountDict)
        {
            if (!OverHost)
            {
                return ModbusMasterClp.ReadMultipleRegisters(ModbusMaster, ModbusAddress, regAddrAndCountDict);
            }

            return ModbusMasterIXL.ModuleReadMultipleRegisters(ModbusMaster, ModbusServiceCodes.HostAddress, ModbusAddress, regAddrAndCountDict);
        }

        public void WriteRegister(ushort regAddress, ushort regData)
        {
            if (!OverHost) 
            {
                ModbusMasterClp.WriteRegister(ModbusMaster, ModbusAddress, regAddress, regData);
                return;
            }

            ModbusMasterIXL.ModuleWriteRegister(ModbusMaster, ModbusServiceCodes.HostAddress, ModbusAddress, regAddress, regData);
        }

        public void WriteMultipleRegisters(Dictionary<ushort, List<ushort>> regAddrAndRegDataDict)
        {
            if (!OverHost)
            {
                        ModbusMasterClp.WriteMultipleRegisters(ModbusMaster, ModbusAddress, regAddrAndRegDataDict);
            }
            else
            {
                ModbusMasterIXL.ModuleWriteMultipleRegisters(ModbusMaster, ModbusServiceCodes.HostAddress, ModbusAddress, regAddrAndRegDataDict);
            }
        }

        public void RebootDevice()
        {
            if (!OverHost)
            {
                    ModbusMasterClp.RebootDevice(ModbusMaster, ModbusAddress);
            }
            else
            {
                ModbusMasterIXL.ModuleRebootDevice(ModbusMaster, ModbusServiceCodes.HostAddress, ModbusAddress);
            }
        }

        /// <summary>
        /// Only sends the request when OverHost is false; over the host it does nothing. Any
        /// exception from the call is swallowed, so the caller gets no signal of failure.
        /// </summary>
        public void UsoFindItselfVis(byte usoAddr)
        {
            try
            {
                if (!OverHost)
                {
                    ModbusMasterIXL.UsoFindItselfVis(ModbusMaster, ModbusServiceCodes.HostAddress, usoAddr);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Clp2 helpers take usoAddr directly as the device address; ModbusAddress is not used on
        /// the direct path.
        /// </summary>
        public void PutModuleConfig(byte usoAddr, byte[] cfg)
        {
            if (!OverHost)
            {
                        ModbusMasterClp2.PutModuleConfig(ModbusMaster, usoAddr, cfg);
            }
            else
            {
                ModbusMasterIXL.ModulePutModuleConfig(ModbusMaster, ModbusServiceCodes.HostAddress, usoAddr, cfg);
            }
        }

        public byte[] GetModuleConfig(byte usoAddr)
        {
            if (!OverHost)
            {
                        return ModbusMasterClp2.GetModuleConfig(ModbusMaster, usoAddr);
            }
            else
            {
                return ModbusMasterIXL.ModuleGetModuleConfig(ModbusMaster, ModbusServiceCodes.HostAddress, usoAddr);
            }
        }

        public void SetCalibr(byte usoAddr, byte chId, byte calibrType, ushort adcValue)
        {
            if (!OverHost)
            {
                        ModbusMasterClp2.SetCalibr(ModbusMaster, usoAddr, chId, calibrType, adcValue);
            }
            else
            {
                ModbusMasterIXL.ModuleSetCalibr(ModbusMaster, ModbusServiceCodes.HostAddress, usoAddr, chId, calibrType, adcValue);
            }
        }

        public void PutChannelConfig(byte usoAddr, byte[] data)
        {
            if (!OverHost)
            {
                    ModbusMasterClp2.PutChannelConfig(ModbusMaster, usoAddr, data);
            }
            else
            {
                ModbusMasterIXL.ModulePutChannelConfig(ModbusMaster, ModbusServiceCodes.HostAddress, usoAddr, data);
            }
        }

        public void SetCalibr(byte usoAddr, byte[] data)
        {
            if (!OverHost)
            {
                ModbusMasterClp2.SetCalibr(ModbusMaster, usoAddr, data);
            }
            else
            {
                ModbusMasterIXL.ModuleSetCalibr(ModbusMaster, ModbusServiceCodes.HostAddress, usoAddr, data);
            }
        }

        /// <summary>
        /// The data argument is passed through unchanged to whichever helper is chosen, and that
        /// helper's result is returned.
        /// </summary>
        public byte[] GetCalibr(byte usoAddr, byte[] data)
        {
            if (!OverHost)
            {
                return ModbusMasterClp2.GetCalibr(ModbusMaster, usoAddr, data);
            }
            else
            {
                return ModbusMasterIXL.ModuleGetCalibr(ModbusMaster, ModbusServiceCodes.HostAddress, usoAddr, data);
            }
        }

        /// <summary>
        /// Sends a raw data exchange to the module and returns the bytes the chosen helper gives
        /// back.
        /// </summary>
        public byte[] ExchData(byte usoAddr, byte[] data)
        {
            if (!OverHost)
            {
                return ModbusMasterClp2.ExchData(ModbusMaster, usoAddr, data);
            }
            else
            {
                return ModbusMasterIXL.ModuleExchData(ModbusMaster, ModbusServiceCodes.HostAddress, usoAddr, data);
            }
        }

        public void PutCellConfig(byte usoAddr, byte cellId, byte cfgType, byte[] cfgData)
        {
            if (!OverHost)
            {
                ModbusMasterClp2.PutCellConfig(ModbusMaster, usoAddr, cellId, cfgType, cfgData);
            }
            else
            {
                ModbusMasterIXL.ModulePutCellConfig(ModbusMaster, ModbusServiceCodes.HostAddress, usoAddr, cellId, cfgType, cfgData);
            }
        }

        public byte[] GetVer(byte usoAddr)
        {
            if (!OverHost)
            {
                        return ModbusMasterClp2.GetVer(ModbusMaster, usoAddr);
            }
            else
            {
                return ModbusMasterIXL.ModuleGetVer(ModbusMaster, ModbusServiceCodes.HostAddress, usoAddr);
            }
        }
    }
}
