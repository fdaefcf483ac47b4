namespace Dalmemex.Configurator.Common
{
    using System.Collections.Generic;
    using Sharp7;
    using Dalmemex.Common;
    using Dalmemex.Modbus.Device;
    using Dalmemex.ZBUS.Device;

    /// <summary>
    /// One connection object carries a Modbus master, a Z-BUS master and an S7 client together with
    /// register, module, channel, cell and calibration calls. Slave and USO addresses are bytes (0
    /// to 255) and register addresses are ushorts (0 to 65535). In ReadMultipleRegisters each count
    /// is a byte, so one entry asks for at most 255 registers. SetCalibr has two overloads: one per
    /// channel taking a calibration type and an ADC value, and one taking a raw byte array.
    /// </summary>
    public interface IConnection
    {
        /// <summary>
        /// The four flags below are settable by any holder, so every user of this connection sees
        /// the same values.
        /// </summary>
        bool Connected { get; set; }

        bool Rescan { get; set; }

        bool OneSlave { get; set; }

        bool OverHost { get; set; }

        /// <summary>
        /// Gets or sets the modbus master.
        /// </summary>
        /// <value>The modbus master.</value>
        ModbusMaster ModbusMaster { get; set; }

        /// <summary>
        /// Gets or sets the address of the modbus slave.
        /// </summary>
        /// <value>The address of the modbus slave.</value>
        byte ModbusAddress { get; set; }

        /// <summary>
        /// Gets or sets the IP address.
        /// </summary>
        /// <value>The IP address.</value>
        string IPAddress { get; set; }

        /// <summary>
        /// Gets or sets the type of Device.
        /// </summary>
        /// <value>The type of Device.</value>
        DeviceType DeviceType { get; set; }

        /// <summary>
        /// Reads only one register.
        /// </summary>
        /// <param name="regAddress">The reg address.</param>
        /// <returns>The reg data.</returns>
        ushort ReadRegister(ushort regAddress);

        /// <summary>
        /// Reads multiple registers.
        /// </summary>
        /// <param name="regAddrAndCountDict">Dictionary with RegAddress and RegCount.</param>
        /// <returns>Mupliple registers</returns>
        Dictionary<ushort, List<ushort>> ReadMultipleRegisters(Dictionary<ushort, byte> regAddrAndCountDict);

        /// <summary>
        /// Writes the register.
        /// </summary>
        /// <param name="regAddress">The reg address.</param>
        /// <param name="regData">The reg data.</param>
        void WriteRegister(ushort regAddress, ushort regData);

        /// <summary>
        /// Writes multiple registers.
        /// </summary>
        /// <param name="regAddrAndRegDataDict">The reg addr and reg data dict.</param>
        void WriteMultipleRegisters(Dictionary<ushort, List<ushort>> regAddrAndRegDataDict);

        /// <summary>
        /// Reboot device.
        /// </summary>
        void RebootDevice();

        /// <summary>
        /// Uso blink all Led.
        /// </summary>
        /// <param name="usoAddr">Uso address.</param>
        void UsoFindItselfVis(byte usoAddr);

        /// <summary>
        /// Puts the module config.
        /// </summary>
        /// <param name="usoAddr">Uso address.</param>
        /// <param name="cfg">Module config.</param>
        void PutModuleConfig(byte usoAddr, byte[] cfg);

        /// <summary>
        /// Gets the module config.
        /// </summary>
        /// <param name="usoAddr">Uso address.</param>
        /// <returns>Module config.</returns>
        byte[] GetModuleConfig(byte usoAddr);

        /// <summary>
        /// Sets the channel config.
        /// </summary>
        /// <param name="usoAddr">Uso address.</param>
        /// <param name="data">Channel config.</param>
        void PutChannelConfig(byte usoAddr, byte[] data);

        /// <summary>
        /// Sets the calibr.
        /// </summary>
        /// <param name="usoAddr">Uso address.</param>
        /// <param name="chId">Channel ID.</param>
        /// <param name="calibrType">Calibr type.</param>
        /// <param name="adcValue">The adc value.</param>
        void SetCalibr(byte usoAddr, byte chId, byte calibrType, ushort adcValue);

        /// <summary>
        /// Sets the calibr.
        /// </summary>
        /// <param name="slaveId">The slave id.</param>
        /// <param name="data">The data.</param>
        void SetCalibr(byte slaveId, byte[] data);

        /// <summary>
        /// Gets the calibr.
        /// </summary>
        /// <param name="usoAddr">Uso address.</param>
        /// <param name="data">The data.</param>
        /// <returns>CalibrData array.</returns>
        byte[] GetCalibr(byte usoAddr, byte[] data);

        /// <summary>
        /// Exchanges the data.
        /// </summary>
        /// <param name="usoAddr">Uso address.</param>
        /// <param name="data">The data.</param>
        /// <returns>Data array.</returns>
        byte[] ExchData(byte usoAddr, byte[] data);

        /// <summary>
        /// Puts the cell config.
        /// </summary>
        /// <param name="usoAddr">Uso address.</param>
        /// <param name="cellId">The cell id.</param>
        /// <param name="cfgType">Type of the CFG.</param>
        /// <param name="cfgData">The CFG data.</param>
        void PutCellConfig(byte usoAddr, byte cellId, byte cfgType, byte[] cfgData);

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <param name="usoAddr">Uso address.</param>
        /// <returns>Version data.</returns>
        byte[] GetVer(byte usoAddr);

        /// <summary>
        /// Gets or sets the Z-BUS master.
        /// </summary>
        /// <value>The Z-BUS master.</value>
        ZBusMaster ZBusMaster { get; set; }

        /// <summary>
        /// Disconnects this instance.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Gets or sets the S7 client.
        /// </summary>
        /// <value>The S7 client.</value>
        S7Client S7Client { get; set; }
    }
}
