/*
 * Models one Modbus slave behind the gateway: its address, a deactivation flag, the code of a
 * requested command and two lists of register addresses, read and write, each capped at 63.
 * Whenever Address changes, a PropertyChanged handler recomputes every register's gateway address
 * from the device address and the register's position. Serialize and Deserialize turn the device
 * into a byte record and back: address, a zero byte, the flag, a read count, the read addresses, a
 * write count marked with 0x80, then the write addresses. Clone builds a new instance with the
 * same address, flag and register addresses.
 */
using Caliburn.Micro;
using System;
using System.Collections.ObjectModel;
using Dalmemex.Common;
using Dalmemex.Common.Wpf;
using Dalmemex.Configurator.Contracts;
using Dalmemex.Configurator.Common;
using Dalmemex.Configurator.Devices.Common;
using Dalmemex.Configurator.Devices.GW2.Register;
using Dalmemex.Configurator.Properties;
using Dalmemex.Modbus.Helpers;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;

namespace Dalmemex.Configurator.Devices.GW2
{
    public class ModbusDeviceViewModel : DeviceBaseViewModel, ICloneable
    {
        private IDevice host;
        /// <summary>
        /// With read low bytes starting at 0x01 and write low bytes at 0x41, 63 registers give 0x01
        /// to 0x3F and 0x41 to 0x7F, so the two ranges never meet. The count also fits the 7-bit
        /// count fields of the record.
        /// </summary>
        private const int MaxNumberOfRegisters = 63;
        private bool devDeactivated;
        public bool DevDeactivated
        {
            get => devDeactivated;
            set
            {
                if (Set(ref devDeactivated, value))
                {
                    // Writes the backing field directly rather than through DeactivatedNew, so
                    // loading or cloning the flag does not set ExecCmdType to WriteDevDeactivated.
                    deactivatedNew = value;                    
                    NotifyOfPropertyChange(() => DeactivatedNew);
                }
            }
        }

        private bool deactivatedNew;
        public bool DeactivatedNew
        {
            get => deactivatedNew;
            set
            {
                // A user change of the flag marks the command type as WriteDevDeactivated (0xF0).
                if (Set(ref deactivatedNew, value))
                {
                    ExecCmdType = (int)ModbusFunction.WriteDevDeactivated;
                }
            }
        }

        private byte posValue;
        public byte PosValue
        {
            get => posValue;
            set => Set(ref posValue, value);
        }
      
        /// <summary>
        /// Holds the code of the last requested command: 1 for Open, 2 for Stop, 3 for Close, a
        /// ModbusFunction value, or DevCmdStatus.NoExecuted for an unknown name.
        /// </summary>
        public int ExecCmdType { get; set; }

        public ObservableCollection<RegisterGW2ViewModel> RegisterReadCollection { get; } = new ObservableCollection<RegisterGW2ViewModel>();
        public ObservableCollection<RegisterGW2ViewModel> RegisterWriteCollection { get; } = new ObservableCollection<RegisterGW2ViewModel>();

        public ModbusDeviceViewModel(IDevice host)
        {
            this.host = host ?? throw new System.ArgumentNullException();
            type = DeviceType.None;
            Name = "Mb Slave Device";
            PropertyChanged += ModbusDeviceViewModel_PropertyChanged;
            Address = 0x01;
            ConMenuCmdList.Add(new ContextMenuViewModel("Удалить устройство", RemoveModbusSlaveDeviceCmd));
        }

        public ModbusDeviceViewModel(IDevice host, byte[] cfg)
        {
            this.host = host ?? throw new System.ArgumentNullException();
            Name = "Mb Slave Device";

            Deserialize(cfg);

            // The handler is attached after loading; Deserialize has already computed AddressGW
            // from the loaded address, which stays.
            PropertyChanged += ModbusDeviceViewModel_PropertyChanged;
            ConMenuCmdList.Add(new ContextMenuViewModel("Удалить устройство", RemoveModbusSlaveDeviceCmd));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {  
                    PropertyChanged -= ModbusDeviceViewModel_PropertyChanged;
                }
                catch { }
            }
            base.Dispose(disposing);
        }

        private void ModbusDeviceViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only property names raised by this object reach the switch; every name other than
            // "Address" is ignored.
            if (sender is ModbusDeviceViewModel)
            {
                switch (e.PropertyName)
                {
                    case "Address":
                        RefreshRegGroups();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Подготовка AddressGW в регистровых группах (в соответствии с адресом устройства)
        /// </summary>
        private void RefreshRegGroups()
        {
            // Регистры Read
            for (int i = 0; i < RegisterReadCollection.Count; i++)
            {
                // The high byte is the device address and the low byte is 0x01 plus the position.
                // For example, address 5 and the third read register give 0x0503.
                RegisterReadCollection[i].AddressGW = (ushort)((Address << 8) | (0x01 + i));
            }

            // Регистры Write
            for (int i = 0; i < RegisterWriteCollection.Count; i++)
            {
                // Write registers use the same high byte with 0x41 plus the position, so the first
                // write register of address 5 is 0x0541.
                RegisterWriteCollection[i].AddressGW = (ushort)((Address << 8) | (0x41 + i));
            }
        }

        public object Clone()
        {
            // Built through the host constructor, so the clone gets its own handler and context
            // menu entry. Value, Description and Name are not copied.
            var clone = new ModbusDeviceViewModel(host);
            clone.Address = this.Address;

            clone.DevDeactivated = this.DevDeactivated;

            foreach (var item in RegisterReadCollection)
            {
                var register = new RegisterGW2ViewModel();
                register.Address = item.Address;
                // The copied gateway address equals what RefreshRegGroups would compute, because
                // the clone has the same address and register order.
                register.AddressGW = item.AddressGW;
                
                clone.RegisterReadCollection.Add(register);
            }

            foreach (var item in RegisterWriteCollection)
            {
                var register = new RegisterGW2ViewModel();
                register.Address = item.Address;
                register.AddressGW = item.AddressGW;

                clone.RegisterWriteCollection.Add(register);
            }
            return clone;
        }
      
        /// <summary>
        /// Добавление нового регистра
        /// </summary>
        public void AddNewRegisterReadCmd()
        {
            RegisterGW2ViewModel register = new RegisterGW2ViewModel();
            RegisterReadCollection.Add(register);
            // The refresh gives the new register its gateway address from its position, and the
            // notification lets the view re-evaluate the Can guard, which turns false at 63.
            RefreshRegGroups();
            NotifyOfPropertyChange(nameof(CanAddNewRegisterReadCmd));
        }

        public void AddNewRegisterWriteCmd()
        {
            RegisterGW2ViewModel register = new RegisterGW2ViewModel();
            RegisterWriteCollection.Add(register);
            RefreshRegGroups();
            NotifyOfPropertyChange(nameof(CanAddNewRegisterWriteCmd));
        }

        /// <summary>
        /// Удаление регистра
        /// </summary>
        public void RemoveRegisterCmd(RegisterGW2ViewModel register)
        {
            // The caller does not say which list holds the register, so it is removed from both.
            // Removing an item that is not in a list does nothing.
            RegisterReadCollection.Remove(register);
            RegisterWriteCollection.Remove(register);
            // Renumbers the registers that remain: with address 5, removing the first read
            // register turns the former 0x0502 into 0x0501.
            RefreshRegGroups();
            NotifyOfPropertyChange(nameof(CanAddNewRegisterReadCmd));
            NotifyOfPropertyChange(nameof(CanAddNewRegisterWriteCmd));
        }

        public bool CanAddNewRegisterReadCmd => RegisterReadCollection.Count < MaxNumberOfRegisters;
        public bool CanAddNewRegisterWriteCmd => RegisterWriteCollection.Count < MaxNumberOfRegisters;

        public void ExecCmd(string commandName)
        {
            if (commandName.Equals("Close"))
            {
                ExecCmdType = 3;
                return;
            }
            if (commandName.Equals("Stop"))
            {
                ExecCmdType = 2;
                return;
            }
            if (commandName.Equals("Open"))
            {
                ExecCmdType = 1;
                return;
            }
            if (commandName.Equals("ZdnPos"))
            {
                ExecCmdType = (int)ModbusFunction.WriteResetPos;
                return;
            }
            // Any name other than the four above resets the command to NoExecuted.
            ExecCmdType = (int)DevCmdStatus.NoExecuted;
        }

        /// <summary>
        /// Сериализация
        /// </summary>
        public override byte[] Serialize()
        {
            using (MemoryStream memStream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(memStream))
            {
                writer.Write(Address);
                writer.Write((byte)0);
                writer.Write(System.Convert.ToByte(DevDeactivated));
                // The read count byte keeps the top bit clear, and the write count below sets it
                // with 0x80. Each register address is a two-byte ushort written low byte first, so
                // 0x1234 is stored as 34 12.
                writer.Write((byte)(RegisterReadCollection.Count & 0x7F));
                foreach (var item in RegisterReadCollection)
                {
                    writer.Write(item.Address);
                }
                writer.Write((byte)(0x80 | (RegisterWriteCollection.Count & 0x7F)));
                foreach (var item in RegisterWriteCollection)
                {
                    writer.Write(item.Address);
                }
                return memStream.ToArray();
            }
        }

        /// <summary>
        /// Rebuilds the registers from a record in the layout the ctor(host, cfg) takes.
        /// </summary>
        public override void Deserialize(byte[] data)
        {
            // Clears both lists first, so loading replaces the registers instead of adding to
            // them.
            RegisterReadCollection.Clear();
            RegisterWriteCollection.Clear();
            using (MemoryStream ms = new MemoryStream(data))
            using (BinaryReader reader = new BinaryReader(ms))
            {
                Address = reader.ReadByte();
                reader.ReadByte();
                // Any nonzero byte loads as deactivated.
                DevDeactivated = System.Convert.ToBoolean(reader.ReadByte());
                // The read count is taken as the whole byte, while the write count below is masked
                // with 0x7F to drop the 0x80 marker that Serialize sets.
                byte numOfReadReg = reader.ReadByte();
                for (int i = 0; i < numOfReadReg; i++)
                {
                    ushort registerAddress = reader.ReadUInt16();
                    RegisterGW2ViewModel register = new RegisterGW2ViewModel();
                    // Register addresses are stored low byte first, as Serialize writes them.
                    register.Address = registerAddress;
                    RegisterReadCollection.Add(register);
                }

                byte numOfWriteReg = (byte)(reader.ReadByte() & 0x7F);
                for (int i = 0; i < numOfWriteReg; i++)
                {
                    ushort registerAddress = reader.ReadUInt16();
                    RegisterGW2ViewModel register = new RegisterGW2ViewModel();
                    register.Address = registerAddress;
                    RegisterWriteCollection.Add(register);
                }
            }

            // The registers built here have no gateway address yet, and in the cfg constructor the
            // Address handler is not attached yet, so this call is what fills them in.
            RefreshRegGroups();
        }

        #region Properties

        /// <summary>
        /// Удаление устройство из списка (ContextMenu)
        /// </summary>
        private RelayCommand removeModbusSlaveDeviceCmd;
        public RelayCommand RemoveModbusSlaveDeviceCmd
        {
            // Created on first access and reused after that.
            get => removeModbusSlaveDeviceCmd ?? (removeModbusSlaveDeviceCmd = new RelayCommand(RemoveModbusSlaveDeviceCmdExecute));
            private set => removeModbusSlaveDeviceCmd = value;
        }

        private void RemoveModbusSlaveDeviceCmdExecute(object obj)
        {
            host.RemoveSlaveDevice(this);
            // Clears the explorer selection only when a shell is set, so the removed device does
            // not stay selected.
            if(shell != null)
            {
                shell.ExplorerSelectedItem = null;
            }
        }

        #endregion
    }
}
