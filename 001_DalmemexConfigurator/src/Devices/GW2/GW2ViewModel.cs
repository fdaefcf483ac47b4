/*
 * Configures a gateway with five RS485 ports and a list of Modbus slave devices it polls, by
 * exchanging one binary configuration image with the device and with files. Connect reads three
 * info items and then the config image in parts, and Deserialize rebuilds the port settings and
 * the device list from that image. Serialize builds the same layout from the current state and
 * adds two CRCs, and WriteConfigToDevice sends the result in portions. Whenever a port task
 * changes, UpdateDevicePort rebuilds the list of ports that devices may use and reassigns each
 * device's port. ReadData polls each slave's status and registers through the gateway and measures
 * the cycle time.
 */
namespace Dalmemex.Configurator.Devices.GW2
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Windows;
    using Caliburn.Micro;
    using Microsoft.Win32;
    using Dalmemex.Common;
    using Dalmemex.Common.Res;
    using Dalmemex.Configurator.Common;
    using Dalmemex.Configurator.Core;
    using Dalmemex.Configurator.Devices.Common;
    using Dalmemex.Modbus;
    using Dalmemex.Modbus.Device;
    using Dalmemex.Modbus.Extensions.Clp;
    using Dalmemex.Modbus.Extensions.CLP2;
    using Dalmemex.Modbus.Helpers;

    /// <summary>
    /// View model for the gateway device, built on DeviceBaseViewModel and using Caliburn.Micro
    /// change notification through Set.
    /// </summary>
    internal class GW2ViewModel : DeviceBaseViewModel
    {
        /// <summary>
        /// Not referenced by the methods here; LoadConfig and SaveConfig take their path from the
        /// caller.
        /// </summary>
        private const string GwConfigFileName = "gwcfg.dat";

        /// <summary>
        /// Максимальное число устройств подключенных к шлюзуу
        /// </summary>
        private const int MaxNumberOfDevices = 238;

        /// <summary>
        /// The task choices offered for each port; a port lists its devices only when its task is
        /// renRTU.
        /// </summary>
        public List<ComTaskType> TaskTypeCollection { get; }
            = new List<ComTaskType>() { ComTaskType.Off, ComTaskType.AccessDispatcher, ComTaskType.renRTU };

        public ComTaskType Port1Task
        {
            get => this.port1Task;
            set
            {
                // Set returns true only when the value really changes, so an unchanged assignment
                // does not rebuild the port list.
                if (this.Set(ref this.port1Task, value))
                {
                    // Changing a task can take a port out of the available list, which moves its
                    // devices to the dummy port.
                    UpdateDevicePort();
                }
            }
        }

        public ComTaskType Port2Task
        {
            get => this.port2Task;
            set
            {
                if (this.Set(ref this.port2Task, value))
                {
                    UpdateDevicePort();
                }
            }
        }

        public ComTaskType Port3Task
        {
            get => this.port3Task;
            set
            {
                if (this.Set(ref this.port3Task, value))
                {
                    UpdateDevicePort();
                }
            }
        }

        public ComTaskType Port4Task
        {
            get => this.port4Task;
            set
            {
                if (this.Set(ref this.port4Task, value))
                {
                    UpdateDevicePort();
                }
            }
        }

        public ComTaskType Port5Task
        {
            get => this.port5Task;
            set
            {
                if (this.Set(ref this.port5Task, value))
                {
                    UpdateDevicePort();
                }
            }
        }

        /// <summary>
        /// Filled by LoadInfo from info item 1 and shown as read, with no check against
        /// GatewayVariant.
        /// </summary>
        public ushort Variant
        {
            get => this.variant;
            set => Set(ref this.variant, value);
        }

        public string SwVersion
        {
            get => this.swVersion;
            set => Set(ref this.swVersion, value);
        }

        public DateTime SwDate
        {
            get => this.swDate;
            set => Set(ref this.swDate, value);
        }

        public uint Port1Br
        {
            get => this.port1Br;
            set => Set(ref this.port1Br, value);
        }

        public uint Port2Br
        {
            get => this.port2Br;
            set => Set(ref this.port2Br, value);
        }

        public uint Port3Br
        {
            get => this.port3Br;
            set => Set(ref this.port3Br, value);
        }

        public uint Port4Br
        {
            get => this.port4Br;
            set => Set(ref this.port4Br, value);
        }

        public uint Port5Br
        {
            get => this.port5Br;
            set => Set(ref this.port5Br, value);
        }

        public ushort Port1Timeout
        {
            get => this.port1Timeout;
            set => this.Set(ref this.port1Timeout, value);
        }

        public ushort Port2Timeout
        {
            get => this.port2Timeout;
            set => this.Set(ref this.port2Timeout, value);
        }

        public ushort Port3Timeout
        {
            get => this.port3Timeout;
            set => this.Set(ref this.port3Timeout, value);
        }

        public ushort Port4Timeout
        {
            get => this.port4Timeout;
            set => this.Set(ref this.port4Timeout, value);
        }

        public ushort Port5Timeout
        {
            get => this.port5Timeout;
            set => this.Set(ref this.port5Timeout, value);
        }

        /// <summary>
        /// Sent in the low 16 bits of the port's 32-bit parameter word, and the matching timeout
        /// goes in the high 16 bits.
        /// </summary>
        public ushort Port1TIdle
        {
            get => this.port1TIdle;
            set => this.Set(ref this.port1TIdle, value);
        }

        public ushort Port2TIdle
        {
            get => this.port2TIdle;
            set => this.Set(ref this.port2TIdle, value);
        }

        public ushort Port3TIdle
        {
            get => this.port3TIdle;
            set => this.Set(ref this.port3TIdle, value);
        }

        public ushort Port4TIdle
        {
            get => this.port4TIdle;
            set => this.Set(ref this.port4TIdle, value);
        }

        public ushort Port5TIdle
        {
            get => this.port5TIdle;
            set => this.Set(ref this.port5TIdle, value);
        }

        /// <summary>
        /// Holds the slaves in the same order that Serialize writes them, so this order is also the
        /// order of the slave records in the image.
        /// </summary>
        public ObservableCollection<DevicePort> DevicePortCollection { get; }
            = new ObservableCollection<DevicePort>();

        public List<uint> Options { get; } = new List<uint>();

        /// <summary>
        /// Defaults until a configuration is loaded: port 3 is set to AccessDispatcher and the
        /// others to renRTU, each at 19200 baud with timeout 150 and idle 0.
        /// </summary>
        private ComTaskType port1Task = ComTaskType.renRTU;
        private ComTaskType port2Task = ComTaskType.renRTU;
        private ComTaskType port3Task = ComTaskType.AccessDispatcher;
        private ComTaskType port4Task = ComTaskType.renRTU;
        private ComTaskType port5Task = ComTaskType.renRTU;
        private ushort variant;
        private string swVersion = "";
        private DateTime swDate = DateTime.MinValue;
        private uint port1Br = 19200;
        private uint port2Br = 19200;
        private uint port3Br = 19200;
        private uint port4Br = 19200;
        private uint port5Br = 19200;
        private ushort port1Timeout = 150;
        private ushort port2Timeout = 150;
        private ushort port3Timeout = 150;
        private ushort port4Timeout = 150;
        private ushort port5Timeout = 150;
        private ushort port1TIdle = 0;
        private ushort port2TIdle = 0;
        private ushort port3TIdle = 0;
        private ushort port4TIdle = 0;
        private ushort port5TIdle = 0;

        private enum GatewayVariant { kGwHwVerErr = 0, kGwHwVerMM = 1, kGwHwVerP = 2, kGwHwVerPP = 3 }

        /// <summary>
        /// SerialPortCollection is filled by its property initializer before this body runs, so the
        /// adds below append to an empty list.
        /// </summary>
        public GW2ViewModel()
        {
            this.type = DeviceType.GW2;
            this.Name = "БШ-2";
            // The order matters, because Deserialize uses a slave's Port value as an index here: 0
            // gives "RS485-1" and 4 gives "RS485-5".
            this.SerialPortCollection.Add("RS485-1");
            this.SerialPortCollection.Add("RS485-2");
            this.SerialPortCollection.Add("RS485-3");
            this.SerialPortCollection.Add("RS485-4");
            this.SerialPortCollection.Add("RS485-5");
        }

        public List<string> SerialPortCollection { get; } = new List<string>();

        /// <summary>
        /// The "no port" entry. It is always the first item of AvailablePortList, and new devices
        /// and devices on a disabled port get it.
        /// </summary>
        private readonly string dummyPort = "Нет";

        /// <summary>
        /// Rebuilt from scratch by UpdateDevicePort, so any item added elsewhere is lost on the
        /// next task change.
        /// </summary>
        public ObservableCollection<string> AvailablePortList { get; private set; }
            = new ObservableCollection<string>();

        private ushort numberOfReadGroups;

        private ushort numberOfWriteGroups;

        private object selectedRegisterGroup;

        private DevicePort selectedDevice;

        /// <summary>
        /// Milliseconds taken by the last ReadData pass; 999999 marks a failed pass.
        /// </summary>
        private long cycleTime;

        public ObservableCollection<RegisterGroupBaseViewModel> RegisterGroupCollection { get; }
            = new ObservableCollection<RegisterGroupBaseViewModel>();

        public DevicePort SelectedDevice
        {
            get => this.selectedDevice;
            set => this.Set(ref this.selectedDevice, value);
        }

        public ushort NumberOfReadGroups
        {
            get => this.numberOfReadGroups;
            set => this.Set(ref this.numberOfReadGroups, value);
        }

        public ushort NumberOfWriteGroups
        {
            get => this.numberOfWriteGroups;
            set => this.Set(ref this.numberOfWriteGroups, value);
        }

        public object SelectedItem
        {
            get => this.selectedRegisterGroup;
            set
            {
                // Caliburn.Micro pairs CanRemoveGroupCmd with RemoveGroupCmd, so this notification
                // makes the remove command re-check its guard after each selection change.
                if (this.Set(ref this.selectedRegisterGroup, value))
                {
                    this.NotifyOfPropertyChange(nameof(CanRemoveGroupCmd));
                }
            }
        }

        public long CycleTime
        {
            get => this.cycleTime;
            set => this.Set(ref this.cycleTime, value);
        }

        private bool wrRegValueUpdate;

        /// <summary>
        /// When true, ReadData also reads each slave's write registers back from the gateway.
        /// </summary>
        public bool WrRegValueUpdate
        {
            get => this.wrRegValueUpdate;
            set => Set(ref this.wrRegValueUpdate, value);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // Selection is cleared first so nothing keeps pointing at a group that is
                    // about to be disposed.
                    this.SelectedItem = null;

                    foreach (var registerGroup in this.RegisterGroupCollection)
                    {
                        registerGroup.Dispose();
                    }

                    this.RegisterGroupCollection.Clear();
                }
                catch
                {
                    // ignored
                }
            }

            // Runs even when disposing the groups throws, because the catch above swallows the
            // exception.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Reads three info items one after another. Each item is applied only if its read
        /// succeeds, so a failed read leaves the earlier value in place.
        /// </summary>
        private void LoadInfo(IConnection connection)
        {
            ushort[] registers;

            // читаем вариант
            if (connection.ModbusMaster.ReadConfig(connection.ModbusAddress, 1, out registers))
            {
                this.Variant = ModbusUtility.ReverseBytes(registers[0]);
            }

            // чиатем версию ПО
            if (connection.ModbusMaster.ReadConfig(connection.ModbusAddress, 2, out registers))
            {
                // Major and minor come from the high and low byte of the first register, and the
                // build number from the second register padded to four digits. For example, 0x0102
                // gives "1.2." and a build of 7 gives "0007", so the result is "1.2.0007".
                this.SwVersion = (((registers[0] & 0xFF00) >> 8).ToString()) + "." +
                                  ((registers[0] & 0xFF).ToString()) + "." +
                                  (ModbusUtility.ReverseBytes(registers[1]).ToString("D4"));
            }

            // читаем дату ПО
            if (connection.ModbusMaster.ReadConfig(connection.ModbusAddress, 3, out registers))
            {
                // The low word comes first. Registers 0x5678 and 0x1234 give 0x12345678 seconds,
                // which is then read as a Unix timestamp.
                var secs = (uint)(registers[0] | (registers[1] << 16));
                this.SwDate = ModbusUtility.UnixTimeStampToDateTime(secs);
            }
        }

        /// <summary>
        /// Fetches the config image part by part until a part reports zero bytes. Each part carries
        /// its byte count in byte 0 and its data from byte 1 on, and configPartAddr is both the
        /// device offset of the next request and the write position in the 2047-byte buffer. Bytes
        /// past the last part stay zero before Deserialize parses the buffer.
        /// </summary>
        private void LoadConfig(IConnection connection)
        {
            var config = new byte[2047];
            byte[] part = null;
            ushort configPartAddr = 0;

            while (true)
            {
                try
                {
                    part = connection.ModbusMaster.GetConfigPart(connection.ModbusAddress, configPartAddr);
                }
                catch (ModbusException ex)
                {
                    throw ex;
                }

                var bytesCount = part[0];
                if (bytesCount == 0)
                {
                    break; // прочитали всю конфигурацию
                }

                // For example, after parts of 243 and 243 bytes the address is 486, so a later
                // part may add at most 1561 bytes. A part that would end past byte 2047 aborts the
                // load.
                if (configPartAddr + bytesCount > 2047)
                {
                    // вылезли за буфер
                    throw new InvalidOperationException();
                }

                Buffer.BlockCopy(part, 1, config, configPartAddr, bytesCount);
                // Parts of 243, 243 and 10 bytes advance the address to 496, and the next request
                // asks for offset 496.
                configPartAddr += bytesCount;
            }

            // десериализуем конфигурацию
            this.Deserialize(config);
        }

        /// <summary>
        /// The order matters: the info items and the config are loaded first, and only then are the
        /// device ports checked against the port tasks just read. Only a ModbusException turns into
        /// false; the InvalidOperationException from an oversized config passes on to the caller.
        /// </summary>
        public override bool Connect(IConnection connection)
        {
            try
            {
                this.LoadInfo(connection);
                this.LoadConfig(connection);

                this.UpdateDevicePort();

                return true;
            }
            catch (ModbusException)
            {
                return false;
            }
        }

        public override void Disconnect()
        {
        }

        /// <summary>
        /// The configuration is read as on connecting: the info items and the config parts.
        /// </summary>
        public override bool ReadConfigFromDevice(IConnection connection)
        {
            return this.Connect(connection);
        }

        public override bool ReadData()
        {
            // The connection comes from the shell rather than from a parameter, so a pass needs a
            // connection already open in the shell.
            var conn = shell.Connection;

            try
            {
                this.OnlineStatus = OnlineState.Online;

                var stopwatch = new Stopwatch();
                stopwatch.Start();

                // читаем регистры чтения
                foreach (var port in this.DevicePortCollection)
                {
                    // Only ModbusDeviceViewModel slaves are polled; ports holding any other device
                    // type are skipped.
                    if (port.Device is ModbusDeviceViewModel)
                    {
                        // Before each slave is read, the pending commands of all devices are sent.
                        // Each handled command resets ExecCmdType to NoExecuted, so it is written
                        // only once.
                        foreach (var devicePort in this.DevicePortCollection)
                        {
                            var dev = devicePort.Device as ModbusDeviceViewModel;
                            // A slave's gateway registers start at Address << 8 and its write
                            // registers at offset 0x41. For address 5, the read block is at 0x0500
                            // and the write block at 0x0541.
                            var cmdAddress = (ushort)(dev.Address << 8);
                            var writeAddress = (ushort)((dev.Address << 8) | 0x41);

                            if (dev.ExecCmdType == (int)Dalmemex.Modbus.Helpers.ModbusFunction.WriteResetStat)
                            {
                                ModbusMasterRtu.WriteSingleRegister(conn.ModbusMaster, conn.ModbusAddress, writeAddress, ModBusAddress.DIR_RESET_STAT);
                                dev.ExecCmdType = (int)Common.DevCmdStatus.NoExecuted;      // Сброс статистики
                            }
                            else if (dev.ExecCmdType == (int)Dalmemex.Modbus.Helpers.ModbusFunction.WriteResetCount)
                            {
                                ModbusMasterRtu.WriteSingleRegister(conn.ModbusMaster, conn.ModbusAddress, writeAddress, ModBusAddress.DIR_RESET_COUNT);
                                dev.ExecCmdType = (int)Common.DevCmdStatus.NoExecuted;      // Сброс счетчика потерь
                            }
                            else if (dev.ExecCmdType == (int)Dalmemex.Modbus.Helpers.ModbusFunction.WriteResetCountPart)
                            {
                                ModbusMasterRtu.WriteSingleRegister(conn.ModbusMaster, conn.ModbusAddress, writeAddress, ModBusAddress.DIR_RESET_COUNT_PART);
                                dev.ExecCmdType = (int)Common.DevCmdStatus.NoExecuted;      // Сброс поинтов
                            }
                            else if (dev.ExecCmdType == (int)Dalmemex.Modbus.Helpers.ModbusFunction.WriteResetPos)
                            {
                                // The position value is ORed into the command word, so it must fit
                                // in the bits that DIR_RESET_POS leaves clear.
                                ushort commandWord = (ushort)(ModBusAddress.DIR_RESET_POS | dev.PosValue);
                                ModbusMasterRtu.WriteSingleRegister(conn.ModbusMaster, conn.ModbusAddress, writeAddress, commandWord);
                                dev.ExecCmdType = (int)Common.DevCmdStatus.NoExecuted;
                            }
                            else if (dev.ExecCmdType == (int)Dalmemex.Modbus.Helpers.ModbusFunction.WriteDevDeactivated)
                            {
                                // Записать устройство неактивным 0x0000 - устр.(вкл) / 0x0001 - устр.(откл)
                                var commandWord = dev.DeactivatedNew ? ModBusAddress.DEACTIVATED_DEVICE : ModBusAddress.ACTIVATED_DEVICE;
                                // This command goes to the block's base address, while the reset
                                // commands above go to the write address.
                                ModbusMasterRtu.WriteSingleRegister(conn.ModbusMaster, conn.ModbusAddress, cmdAddress, commandWord);
                                dev.ExecCmdType = (int)Common.DevCmdStatus.NoExecuted; // что бы как можно быстрее снять ремарку об обработке
                            }
                        }

                        var modbusDevice = port.Device as ModbusDeviceViewModel;
                        var readAddress = (ushort)(modbusDevice.Address << 8);
                        // One extra register is read, because the block begins with a status word
                        // before the device's read registers.
                        var numOfReadReg = (ushort)(modbusDevice.RegisterReadCollection.Count + 1);

                        ushort[] readValues = ModbusMasterRtu.ReadMultipleRegisters(conn.ModbusMaster, conn.ModbusAddress, readAddress, numOfReadReg);

                        // In the status word, the low byte is the link state (0 means a timeout)
                        // and the high byte is the deactivated flag.
                        var linkState = (byte)(readValues[0] & 0xFF);
                        var deactivated = (byte)(readValues[0] >> 8);

                        if (linkState == 0)
                        {
                            modbusDevice.OnlineStatus = RegisterSourceType.Timeout;
                        }
                        else
                        {
                            modbusDevice.OnlineStatus = RegisterSourceType.Ok;
                        }

                        if (deactivated == (ushort)DevDeactivated.ACTIVATED_DEVICE)
                        {
                            modbusDevice.DevDeactivated = false;
                        }
                        else
                        {
                            modbusDevice.DevDeactivated = true;
                        }

                        // записываем в соответствующие регистры коллекции
                        for (int i = 1, j = 0; (i < readValues.Length) && (j < modbusDevice.RegisterReadCollection.Count); i++, j++)
                        {
                            // Values are copied from index 1 on, after the status word. The loop
                            // stops at the shorter of the reply and the collection, so a short
                            // reply leaves the remaining registers unchanged.
                            modbusDevice.RegisterReadCollection[j].Value = readValues[i];
                        }

                        if (this.WrRegValueUpdate)
                        {
                            // For address 5 this is 0x0541, which is the same block the commands
                            // above are written to.
                            var writeRegAddress = (ushort)((modbusDevice.Address << 8) | 0x41);
                            var numOfWriteReg = (ushort)(modbusDevice.RegisterWriteCollection.Count);

                            var writeValues = ModbusMasterRtu.ReadMultipleRegisters(conn.ModbusMaster, conn.ModbusAddress, writeRegAddress, numOfWriteReg);

                            // записываем в соответствующие регистры коллекции
                            for (int i = 0, j = 0; (i < writeValues.Length) && (j < modbusDevice.RegisterWriteCollection.Count); i++, j++)
                            {
                                modbusDevice.RegisterWriteCollection[j].Value = writeValues[i];
                            }
                        }
                    }
                }

                // The measured time covers the commands, the reads and the optional write-register
                // reads of every slave.
                stopwatch.Stop();
                this.CycleTime = stopwatch.ElapsedMilliseconds;

                return true;
            }
            catch (ModbusException)
            {
            }
            catch (Exception)
            {
            }

            // Any exception ends the pass here: the devices polled before the failure keep their
            // new values, and the gateway is marked offline.
            this.CycleTime = 999999;
            this.OnlineStatus = OnlineState.Offline;
            return false;
        }

        /// <summary>
        /// Returns the first device with the given address, or null if none has it. Addresses are
        /// not forced to be unique, so a duplicate returns whichever comes first in the list.
        /// </summary>
        public IDevice GetDeviceByAddress(byte addr)
        {
            foreach (var devicePort in this.DevicePortCollection)
            {
                if (devicePort.Device.Address == addr)
                {
                    return devicePort.Device;
                }
            }

            return null;
        }

        /// <summary>
        /// Above MaxNumberOfDevices, a device is dropped silently with no error. Deserialize and
        /// AddNewDeviceCmd both add through here.
        /// </summary>
        private void AddNewDevice(IDevice device, string port)
        {
            ThrowIf.Argument.IsNull(device, nameof(device));
            ThrowIf.Argument.IsNull(port, nameof(port));

            // проверяем, не превысили ли максимальное число устройств, подключенных к шлюзу
            if (this.DevicePortCollection.Count >= MaxNumberOfDevices)
            {
                return;
            }

            this.AddDevicePort(device, port);
        }

        /// <summary>
        /// The type is only checked to be a defined DeviceType. A ModbusDeviceViewModel is always
        /// created, placed on the dummy port and given the lowest free address.
        /// </summary>
        public void AddNewDeviceCmd(DeviceType deviceType)
        {
            if (!Enum.IsDefined(typeof(DeviceType), deviceType))
            {
                return;
            }

            IDevice usoModule = new ModbusDeviceViewModel(this)
            {
                Address = this.GetMinimumFreeAddress(),
            };

            this.AddNewDevice(usoModule, this.dummyPort);
        }

        /// <summary>
        /// Scans addresses 1 to 239 and returns the first one no device uses, or 0 if all of them
        /// are taken. For example, with addresses 1, 2 and 4 in use, it returns 3.
        /// </summary>
        private byte GetMinimumFreeAddress()
        {
            var exists = false;

            for (byte i = 1; i <= 239; i++)
            {
                foreach (var devicePort in this.DevicePortCollection)
                {
                    if (devicePort.Device.Address == i)
                    {
                        exists = true;
                        break;
                    }
                }

                if (!exists)
                {
                    return i;
                }

                // Reset for the next candidate address; without this, a single match would make
                // every later address look taken.
                exists = false;
            }

            return 0;
        }

        public void RemoveSelectedDeviceCmd()
        {
            this.RemoveDeviceCmd(this.SelectedDevice);
        }

        /// <summary>
        /// A null argument does nothing. The device port is disposed before it is removed from the
        /// collection.
        /// </summary>
        public void RemoveDeviceCmd(DevicePort device)
        {
            if (device == null)
            {
                return;
            }

            device.Dispose();

            this.DevicePortCollection.Remove(device);
        }

        /// <summary>
        /// A slave's own "Удалить устройство" removes the device port that holds it.
        /// </summary>
        public override void RemoveSlaveDevice(IDevice slaveDevice)
        {
            // If no device port holds the slave, FirstOrDefault gives null and nothing is removed.
            this.RemoveDeviceCmd(this.DevicePortCollection.FirstOrDefault(p => p.Device == slaveDevice));
        }

        private void AddDevicePort(IDevice usoModule, string port)
        {
            this.DevicePortCollection.Add(new DevicePort(this, usoModule, port));
        }

        /// <summary>
        /// Deserialize configuration.
        /// </summary>
        /// <param name="gwCfg">Configuration.</param>
        public override void Deserialize(byte[] gwCfg)
        {
            // The layout is a fixed header followed by slave records: 1 byte address, 5 task
            // bytes, 5 four-byte baud rates, 5 four-byte port parameters, 1 byte slave count, 2
            // bytes slave-block CRC and 2 bytes header CRC. The order must match Serialize and
            // GWConfig byte for byte. The loaded devices replace those already in the list.
            while (this.DevicePortCollection.Count > 0)
            {
                // Every current device is disposed and removed before the image is read, so the
                // loaded list replaces the old one instead of adding to it.
                this.RemoveDeviceCmd(this.DevicePortCollection[0]);
            }

            using (var ms = new MemoryStream(gwCfg))
            {
                using (var reader = new BinaryReader(ms))
                {
                    // Setting the port tasks here runs UpdateDevicePort while the device list is
                    // empty, so only AvailablePortList is rebuilt at this point.
                    this.Address = reader.ReadByte();
                    this.Port1Task = (ComTaskType)reader.ReadByte();
                    this.Port2Task = (ComTaskType)reader.ReadByte();
                    this.Port3Task = (ComTaskType)reader.ReadByte();
                    this.Port4Task = (ComTaskType)reader.ReadByte();
                    this.Port5Task = (ComTaskType)reader.ReadByte();
                    this.Port1Br = reader.ReadUInt32();
                    this.Port2Br = reader.ReadUInt32();
                    this.Port3Br = reader.ReadUInt32();
                    this.Port4Br = reader.ReadUInt32();
                    this.Port5Br = reader.ReadUInt32();

                    // Timeout and idle are taken only for renRTU ports. For other tasks the word
                    // is still read to keep the stream aligned, but the earlier timeout and idle
                    // values are kept.
                    var port1Param = reader.ReadUInt32();
                    if (this.Port1Task == ComTaskType.renRTU)
                    {
                        // For example, the word 0x00960000 gives a timeout of 150 (0x0096) and an
                        // idle of 0.
                        this.Port1Timeout = (ushort)(port1Param >> 16);
                        this.Port1TIdle = (ushort)(port1Param & 0xffff);
                    }

                    var port2Param = reader.ReadUInt32();
                    if (this.Port2Task == ComTaskType.renRTU)
                    {
                        this.Port2Timeout = (ushort)(port2Param >> 16);
                        this.Port2TIdle = (ushort)(port2Param & 0xffff);
                    }

                    var port3Param = reader.ReadUInt32();
                    if (this.Port3Task == ComTaskType.renRTU)
                    {
                        this.Port3Timeout = (ushort)(port3Param >> 16);
                        this.Port3TIdle = (ushort)(port3Param & 0xffff);
                    }

                    var port4Param = reader.ReadUInt32();
                    if (this.Port4Task == ComTaskType.renRTU)
                    {
                        this.Port4Timeout = (ushort)(port4Param >> 16);
                        this.Port4TIdle = (ushort)(port4Param & 0xffff);
                    }

                    var port5Param = reader.ReadUInt32();
                    if (this.Port5Task == ComTaskType.renRTU)
                    {
                        this.Port5Timeout = (ushort)(port5Param >> 16);
                        this.Port5TIdle = (ushort)(port5Param & 0xffff);
                    }

                    // Neither CRC is checked on load; the values are read only to move the reader
                    // past the header.
                    var numOfMbSlave = reader.ReadByte();
                    var mbSlavesConfigCRC = reader.ReadUInt16();
                    var crc = reader.ReadUInt16();

                    // A malformed slave record or a bad port index returns from here. The slaves
                    // added before it are kept, and those after it are not loaded.
                    for (var i = 0; i < numOfMbSlave; i++)
                    {
                        var slaveRecord = new byte[2047];
                        var slaveRecordSize = 0;

                        // Each slave record starts with a GWMbSlaveConfig of its marshalled size.
                        // The same bytes are copied to the front of slaveRecord, because
                        // ModbusDeviceViewModel parses the whole record from there.
                        var slaveConfigBytes = reader.ReadBytes(Marshal.SizeOf(typeof(GWMbSlaveConfig)));
                        Buffer.BlockCopy(slaveConfigBytes, 0, slaveRecord, slaveRecordSize, slaveConfigBytes.Length);
                        slaveRecordSize += slaveConfigBytes.Length;

                        GWMbSlaveConfig slaveConfig;
                        try
                        {
                            slaveConfig = Utility.FromBytes<GWMbSlaveConfig>(slaveConfigBytes);
                        }
                        catch
                        {
                            return;
                        }

                        // The port index picks a name from SerialPortCollection, so 0 maps to
                        // "RS485-1".
                        int portIndex = slaveConfig.Port;
                        if (portIndex < 0 || portIndex >= this.SerialPortCollection.Count)
                        {
                            return;
                        }

                        var port = this.SerialPortCollection[portIndex];

                        // The read-group list is a count byte followed by that many 16-bit
                        // entries, copied to slaveRecord low byte first as they are read.
                        var readCmdNum = reader.ReadByte();
                        slaveRecord[slaveRecordSize++] = readCmdNum;
                        for (var j = 0; j < readCmdNum; j++)
                        {
                            var registerAddress = reader.ReadUInt16();
                            slaveRecord[slaveRecordSize++] = Utility.LoByte(registerAddress);
                            slaveRecord[slaveRecordSize++] = Utility.HiByte(registerAddress);
                        }

                        // Only the low 7 bits of this byte are the count; the top bit is dropped
                        // and is not copied into slaveRecord.
                        var writeCmdNum = (byte)(reader.ReadByte() & 0x7F);
                        slaveRecord[slaveRecordSize++] = writeCmdNum;
                        for (var j = 0; j < writeCmdNum; j++)
                        {
                            var registerAddress = reader.ReadUInt16();
                            slaveRecord[slaveRecordSize++] = Utility.LoByte(registerAddress);
                            slaveRecord[slaveRecordSize++] = Utility.HiByte(registerAddress);
                        }

                        // The record is trimmed to the bytes actually used, so the device sees
                        // exactly one slave record.
                        Array.Resize(ref slaveRecord, slaveRecordSize);

                        // создаем устройство
                        var slave = new ModbusDeviceViewModel(this, slaveRecord)
                        {
                            Address = slaveConfig.Address
                        };

                        // This goes through the MaxNumberOfDevices check, so any slaves past the
                        // limit are skipped quietly.
                        this.AddNewDevice(slave, port);
                    }
                }
            }
        }

        public override bool WriteConfigToDevice(IConnection connection)
        {
            // Sends the serialized image in portions of at most 243 bytes, each at its own offset,
            // and then asks the module to apply the new config. For example, a 500-byte image goes
            // as 243 bytes at offset 0, 243 at 243 and 14 at 486.
            var serializedConfig = this.Serialize();

            try
            {
                // делим конфигурацию на части
                ushort offset = 0;
                var size = (ushort)serializedConfig.Length;
                // 243 also fits in the byte-sized portion count that PutConfigPart takes.
                const byte MaxConfigPortion = 243;

                while (size > 0)
                {
                    var portionSize = MaxConfigPortion;
                    if (size < MaxConfigPortion)
                    {
                        portionSize = (byte)(size);
                    }

                    var portion = new byte[portionSize];
                    // The device offset and the source offset are the same value, so the device
                    // rebuilds the image in the same layout.
                    Buffer.BlockCopy(serializedConfig, offset, portion, 0, portionSize);

                    connection.ModbusMaster.PutConfigPart(
                        connection.ModbusAddress,
                        offset,
                        portionSize,
                        portion);

                        // переходим к следующей порции
                        offset += portionSize;
                        size -= portionSize;
                    }

                // Sent only after every portion has been written; if any earlier write throws,
                // this step does not run.
                connection.ModbusMaster.UpdateModuleConfig(connection.ModbusAddress);
            }
            catch (ModbusException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the GWConfig header, appends the slave records, and then fills in the two CRCs.
        /// The slave-block CRC must be set before the header bytes are produced, because the header
        /// CRC covers that field.
        /// </summary>
        public override byte[] Serialize()
        {
            var config = new GWConfig()
            {
                Address = this.Address,
                PortTask = new byte[5],
                PortBr = new uint[5],
                PortParam = new uint[5],
                NumOfMbSlave = 0,
                MbSlavesConfigCRC = 0,
                CRC = 0
            };

            config.PortTask[0] = (byte)this.Port1Task;
            config.PortBr[0] = this.Port1Br;
            // Timeout goes in the high half and idle in the low half. For example, 150 and 0 give
            // 0x00960000, which Deserialize splits back the same way.
            config.PortParam[0] = ((uint)this.Port1Timeout << 16) | this.Port1TIdle;

            config.PortTask[1] = (byte)this.Port2Task;
            config.PortBr[1] = this.Port2Br;
            config.PortParam[1] = ((uint)this.Port2Timeout << 16) | this.Port2TIdle;

            config.PortTask[2] = (byte)this.Port3Task;
            config.PortBr[2] = this.Port3Br;
            config.PortParam[2] = ((uint)this.Port3Timeout << 16) | this.Port3TIdle;

            config.PortTask[3] = (byte)this.Port4Task;
            config.PortBr[3] = this.Port4Br;
            config.PortParam[3] = ((uint)this.Port4Timeout << 16) | this.Port4TIdle;

            config.PortTask[4] = (byte)this.Port5Task;
            config.PortBr[4] = this.Port5Br;
            config.PortParam[4] = ((uint)this.Port5Timeout << 16) | this.Port5TIdle;

            byte[] mbSlavesConfig = null;
            byte numOfMbSlave = 0;
            using (var mbSlaveStream = new MemoryStream())
            {
                using (var mbSlaveWriter = new BinaryWriter(mbSlaveStream))
                {
                    foreach (var devicePort in this.DevicePortCollection)
                    {
                        // Each DevicePort supplies its complete slave record, in the layout that
                        // Deserialize reads back.
                        var slaveConfig = devicePort.Serialize();

                        // проверка не провышен ли максимальный размер конфигурации
                        if (mbSlaveStream.Length + slaveConfig.Length >=
                            2047 - Marshal.SizeOf(typeof(GWConfig)))
                        {
                            // Slaves stop being added once the next record would bring the header
                            // plus slaves to 2047 bytes or more. This keeps the image within the
                            // 2047-byte buffer of LoadConfig, and any devices after that point are
                            // not saved.
                            break;
                        }

                        // записываем конфигурацию для ведомого устройства
                        mbSlaveWriter.Write(slaveConfig);
                        ++numOfMbSlave;
                    }
                }

                mbSlavesConfig = mbSlaveStream.ToArray();
            }

            // Counts only the records actually written, so it matches the slave block even when
            // the size limit cut the list short.
            config.NumOfMbSlave = numOfMbSlave;
            var crc = ModbusUtility.CalculateCrc(ref mbSlavesConfig);
            // The CRC is stored with crc[1] as the high byte and crc[0] as the low byte.
            config.MbSlavesConfigCRC = (ushort)((crc[1] << 8) | crc[0]);

            byte[] result = null;
            using (var ms = new MemoryStream())
            {
                using (var writer = new BinaryWriter(ms))
                {
                    // The header is written with CRC 0. The real header CRC is filled in below,
                    // once the header bytes exist.
                    writer.Write(Utility.GetBytes(config));
                    writer.Write(mbSlavesConfig);
                }

                result = ms.ToArray();
            }

            // The CRC covers the header up to its last two bytes, which hold the CRC itself and
            // are written low byte first.
            crc = ModbusUtility.CalculateCrc(result, 0, Marshal.SizeOf(typeof(GWConfig)) - 2);
            result[Marshal.SizeOf(typeof(GWConfig)) - 2] = crc[0];
            result[Marshal.SizeOf(typeof(GWConfig)) - 1] = crc[1];

            return result;
        }

        /// <summary>
        /// Creates the target directory if it is missing and overwrites any existing file with the
        /// serialized image.
        /// </summary>
        public override bool SaveConfig(string cfgPath)
        {
            ThrowIf.Argument.IsNull(cfgPath, nameof(cfgPath));

            var cfgDir = Path.GetDirectoryName(cfgPath);

            if (!Directory.Exists(cfgDir))
            {
                Directory.CreateDirectory(cfgDir);
            }

            var conf = this.Serialize();

            File.WriteAllBytes(cfgPath, conf);

            return true;
        }

        public void SaveConfigCmd()
        {
            var dialog = new SaveFileDialog();
            if (dialog.ShowDialog() == true)
            {
                this.SaveConfig(dialog.FileName);
            }
        }

        /// <summary>
        /// A failed load is logged and not rethrown. Deserialize clears the device list before
        /// parsing, so a load that fails partway can leave the list partly filled.
        /// </summary>
        public void LoadConfigCmd()
        {
            var dialog = new OpenFileDialog();
            if (dialog.ShowDialog() == true)
            {
                try
                {
                    this.LoadConfig(dialog.FileName);
                }
                catch (Exception ex)
                {
                    shell.Logger.Error(ex, "Не удалось загрузить конфигурацию из файла");
                }
            }
        }

        /// <summary>
        /// A missing directory raises an IOException with a localized message. Otherwise the whole
        /// file is read and passed to Deserialize.
        /// </summary>
        public override void LoadConfig(string cfgPath)
        {
            ThrowIf.Argument.IsNull(cfgPath, nameof(cfgPath));

            var dir = Path.GetDirectoryName(cfgPath);

            if (!Directory.Exists(dir))
            {
                throw new IOException(string.Format(ResManager.Instance.GetResourceString("WorkspaceView_PathNotFound", CultureManager.Instance.UICulture), dir));
            }

            byte[] cfg;

            using (var cfgReader = new BinaryReader(File.Open(cfgPath, FileMode.Open, FileAccess.Read)))
            {
                cfg = cfgReader.ReadBytes((int)cfgReader.BaseStream.Length);
            }

            this.Deserialize(cfg);
        }

        /// <summary>
        /// Adds as many copies of the chosen slave as the dialog asks for, on the same port and
        /// each with the next free address.
        /// </summary>
        public void CloneDeviceCmd(DevicePort devicePort)
        {
            var target = devicePort.Device as ModbusDeviceViewModel;

            var cloneDialog = new Devices.GW2.GW2.CloneDeviceViewModel();
            dynamic settings = new System.Dynamic.ExpandoObject();
            settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            settings.Title = "Подключение к устройству";
            settings.ResizeMode = ResizeMode.NoResize;

            var windowManager = ShellBootstrapper.Container.GetInstance<IWindowManager>();
            bool? result = windowManager.ShowDialog(cloneDialog, null, settings);
            if (result == true)
            {
                // Получаем количество копий
                var numOfClones = cloneDialog.NumOfClones;
                // The total is capped at MaxNumberOfDevices. For example, with 230 devices and 10
                // requested copies, only 8 are made.
                if ((this.DevicePortCollection.Count + numOfClones) >= MaxNumberOfDevices)
                {
                    numOfClones = MaxNumberOfDevices - this.DevicePortCollection.Count;
                }

                for (var i = 0; i < numOfClones; i++)
                {
                    var clone = target.Clone() as ModbusDeviceViewModel;

                    clone.Address = this.GetMinimumFreeAddress();
                    var port = new DevicePort(this, clone, devicePort.Port);

                    // Clones are added directly rather than through AddNewDevice; the cap above is
                    // their only limit.
                    this.DevicePortCollection.Add(port);
                }
            }
        }

        /// <summary>
        /// Read types create a read group and the two single-write types create a write group. Any
        /// other type adds nothing.
        /// </summary>
        public void AddNewGroupCmd(RegisterGroupType type)
        {
            switch (type)
            {
                case RegisterGroupType.ReadHolding:
                case RegisterGroupType.ReadInput:
                case RegisterGroupType.ReadCoil:
                case RegisterGroupType.ReadDescreet:
                    var readGroup = new RegisterReadGroupViewModel(type);
                    this.RegisterGroupCollection.Add(readGroup);
                    break;

                case RegisterGroupType.WriteSingleCoil:
                case RegisterGroupType.WriteSingleRegister:
                    var writeGroup = new RegisterWriteGroupViewModel(type);
                    this.RegisterGroupCollection.Add(writeGroup);
                    break;
            }
        }

        public void RemoveGroupCmd()
        {
            if (this.SelectedItem is RegisterGroupBaseViewModel)
            {
                this.RegisterGroupCollection.Remove(this.SelectedItem as RegisterGroupBaseViewModel);
            }
        }

        /// <summary>
        /// Caliburn.Micro uses this as the guard for RemoveGroupCmd, and SelectedItem refreshes it
        /// whenever it changes.
        /// </summary>
        public bool CanRemoveGroupCmd =>
            this.SelectedItem != null && this.SelectedItem is IRegisterGroup;

        public void SetSelectedItem(object obj)
        {
            this.SelectedItem = obj;
        }

        /// <summary>
        /// Rebuilds the ports that devices may use and then reassigns each device's port. A device
        /// keeps its port if that port is still in the list, and otherwise gets the dummy port.
        /// </summary>
        private void UpdateDevicePort()
        {
            // The current ports are saved first, because clearing AvailablePortList below could
            // make the port bindings change.
            var oldPorts = new List<string>();

            foreach (var devicePort in this.DevicePortCollection)
            {
                oldPorts.Add(devicePort.Port);
            }

            this.AvailablePortList.Clear();
            // The dummy port comes first, followed by each RS485 port whose task is renRTU, in
            // port order.
            this.AvailablePortList.Add(this.dummyPort);

            if (this.Port1Task == ComTaskType.renRTU)
            {
                this.AvailablePortList.Add("RS485-1");
            }

            if (this.Port2Task == ComTaskType.renRTU)
            {
                this.AvailablePortList.Add("RS485-2");
            }

            if (this.Port3Task == ComTaskType.renRTU)
            {
                this.AvailablePortList.Add("RS485-3");
            }

            if (this.Port4Task == ComTaskType.renRTU)
            {
                this.AvailablePortList.Add("RS485-4");
            }

            if (this.Port5Task == ComTaskType.renRTU)
            {
                this.AvailablePortList.Add("RS485-5");
            }

            for (var i = 0; i < oldPorts.Count; i++)
            {
                var port = this.dummyPort;
                if (this.AvailablePortList.Contains(oldPorts[i]))
                {
                    port = oldPorts[i];
                }

                // This works by index, because oldPorts was filled in collection order. For
                // example, if Port2Task becomes Off, the devices on "RS485-2" move to "Нет".
                this.DevicePortCollection[i].Port = port;
            }
        }
    }
}
