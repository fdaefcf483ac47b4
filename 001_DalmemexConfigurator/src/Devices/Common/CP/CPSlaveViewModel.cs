/*
 * Base view model for slave modules on a CP bus. It reads a module's configuration and firmware
 * version through an IConnection, and writes the serialized configuration back. It decodes 16-bit
 * module descriptor words into I/O mode, value count, data type and byte size, using a fixed table
 * of type sizes. Deserialize parses a common header holding device type, flags and watchdog time.
 * When a component reports a parameter change and this module is the shell's current device, the
 * configuration is written to the device and then read back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Dalmemex.Common;
using Dalmemex.Configurator.Common;
using Dalmemex.Configurator.Core;
using Dalmemex.Configurator.Devices.Common;
using Dalmemex.Modbus;

namespace Dalmemex.Configurator.Devices.Common.CP
{
    /// <summary>
    /// Fields are laid out in declaration order with no padding, so the struct's marshalled size is
    /// exactly the sum of its field sizes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=1)]
    public struct CPDataTypeDesc
    {
        public DataTypes Type;
        public byte SizeInBytes;

        public CPDataTypeDesc(DataTypes type, byte sizeInBytes)
        {
            Type = type;
            SizeInBytes = sizeInBytes;
        }
    }

    internal abstract class CPSlaveViewModel : DeviceBaseViewModel
    {
        #region Predefined data

        /// <summary>
        /// CPGetDataTypeSize looks entries up by position, so the entry at index n must describe
        /// the DataTypes value n. A type value past the last entry makes the indexer throw.
        /// </summary>
        private static readonly IList<CPDataTypeDesc> CPDataTypesDescription =
            new ReadOnlyCollection<CPDataTypeDesc>(
                new[]
                    {
                        new CPDataTypeDesc(DataTypes.kDataTypeNone, 0),
                        new CPDataTypeDesc(DataTypes.kDataTypeBool, 1),
                        new CPDataTypeDesc(DataTypes.kDataTypeInt8, 1),
                        new CPDataTypeDesc(DataTypes.kDataTypeInt16, 2),
                        new CPDataTypeDesc(DataTypes.kDataTypeInt32, 4),
                        new CPDataTypeDesc(DataTypes.kDataTypeUInt8, 1),
                        new CPDataTypeDesc(DataTypes.kDataTypeUInt16, 2),
                        new CPDataTypeDesc(DataTypes.kDataTypeUInt32, 4),
                        new CPDataTypeDesc(DataTypes.kDataTypeFloat, 4)
                    }
                );

        #endregion

        protected object selectedItem;
        private ushort wDogTime = 500;

        public ObservableCollection<object> ComponentList { get; private set; }

        public ObservableCollection<DataPointCPU2> DataPointList { get; }

        /// <summary>
        /// Each ushort is a packed module descriptor, decoded by the CPGet* helpers below.
        /// </summary>
        protected List<ushort> modules;
        private string versionSW;

        public abstract byte CellsAmount
        {
            get;
        }

        public ushort WDogTime
        {
            get => wDogTime;
            set => Set(ref wDogTime, value);
        }

        public ReadOnlyCollection<ushort> Modules => modules.AsReadOnly();

        public virtual object SelectedItem
        {
            get => selectedItem;
            set => Set(ref selectedItem, value);
        }

        public string VersionSw
        {
            get => versionSW;
            set => Set(ref versionSW, value);
        }

        protected CPSlaveViewModel()
        {
            DataPointList = new ObservableCollection<DataPointCPU2>();
            ComponentList = new ObservableCollection<object>();
            modules = new List<ushort>();
            versionSW = "unknow";
        }

        public override bool Connect(IConnection connection)
        {
            return ReadConfigFromDevice(connection);
        }

        /// <summary>
        /// Address is set from the connection before anything is read, so the model keeps it even
        /// when the read fails. If GetVer fails after Deserialize succeeded, the deserialized state
        /// stays but false is returned. Every failure is only logged.
        /// </summary>
        public override bool ReadConfigFromDevice(IConnection connection)
        {
            Address = connection.ModbusAddress;

            try
            {
                var config = connection.GetModuleConfig(Address);
                Deserialize(config);
                
                var version = connection.GetVer(Address);
                // Encoding.Default decodes the version bytes with the system's default code page.
                VersionSw = Encoding.Default.GetString(version);
                return true;
            }
            catch (ModbusException ex)
            {
                CfgViewModelBase.shell.Logger.Warn(ex, "Ошибка чтения конфигурации из устройства");
            }
            catch (Exception ex)
            {
                CfgViewModelBase.shell.Logger.Warn(ex, "Ошибка чтения конфигурации из устройства");
            }

            return false;
        }

        /// <summary>
        /// The target address comes from the connection, not from this model's Address. Failures of
        /// serialization or transfer are logged and reported as false.
        /// </summary>
        public override bool WriteConfigToDevice(IConnection connection)
        {
            try
            {
                var config = Serialize();
                connection.PutModuleConfig(connection.ModbusAddress, config);
            }
            catch (ArgumentException ex)
            {
                CfgViewModelBase.shell.Logger.Warn(ex, "Ошибка отправки конфигурации на устройство");
                return false;
            }
            catch (ModbusException ex)
            {
                CfgViewModelBase.shell.Logger.Warn(ex, "Ошибка отправки конфигурации на устройство");
                return false;
            }
            catch (Exception ex)
            {
                CfgViewModelBase.shell.Logger.Warn(ex, "Ошибка отправки конфигурации на устройство");
                return false;
            }

            CfgViewModelBase.shell.Logger.Info("Конфигурация успешно отправлена");
            return true;
        }

        public override void Disconnect()
        {
        }

        public virtual void SetSelectedItemCmd(object obj)
        {
            SelectedItem = obj;
        }

        public void FindItselfVisCmd()
        {
            CfgViewModelBase.shell.Connection.UsoFindItselfVis(Address);
        }

        public override byte[] GetData()
        {
            return null;
        }

        /// <summary>
        /// ISaGRAF-compatible I/O map of the module, written before its config in cpdevconf.dat:
        /// a count and that many variables; no variables unless the module type overrides it.
        /// </summary>
        public virtual byte[] GetISaGRAFCompatConfig()
        {
            return new byte[1];
        }

        /// <summary>
        /// The 16-bit device type is split across two bytes: for a type of 0x1203, Type is 0x12 and
        /// ExType is 0x03. Size and WDogTime are left at zero.
        /// </summary>
        protected USOOffline_CfgHdr GetUSOOffline_CfgHdr()
        {
            return new USOOffline_CfgHdr
                       {
                           Size = 0,
                           Addr = Address,
                           Type = Utility.HiByte((ushort)type),
                           ExType = Utility.LoByte((ushort)type),
                           WDogTime = 0,
                           Reserved = new uint[4]
                       };
        }

        /// <summary>
        /// Only ModbusException is caught here; any other exception from the reboot call reaches
        /// the caller.
        /// </summary>
        public void ResetCmd()
        {
            try
            {
                CfgViewModelBase.shell.Connection.RebootDevice();
                CfgViewModelBase.shell.Logger.Info("Команда \"Перезагрузка\" отправлена");
            }
            catch (ModbusException ex)
            {
                CfgViewModelBase.shell.Logger.Warn(ex, "Ошибка перезагрузки");
            }
        }

        #region CP device description

        /// <summary>
        /// Descriptor layout: bits 15-14 hold the I/O mode, bits 13-8 the value count minus one,
        /// and bits 7-0 the data type. For 0x4503 this gives mode 1, 6 values and type 3.
        /// </summary>
        public static IOModes CPGetIOMode(ushort module)
        {
            return (IOModes)((module & 0xC000) >> 14);
        }

        public static byte CPGetNumberOfData(ushort module)
        {
            // Adding one maps the 6-bit field 0..63 to counts 1..64.
            return (byte)(((module & 0x3F00) >> 8) + 1);
        }

        public static DataTypes CPGetDataType(ushort module)
        {
            return (DataTypes)(module & 0xFF);
        }

        public static ushort CPGetDataSize(ushort module)
        {
            var numberOfData = CPGetNumberOfData(module);
            var dataType = CPGetDataType(module);
            if (dataType == DataTypes.kDataTypeBool)
            {
                // Booleans are packed eight per byte and rounded up, so 10 values take (10+7)/8 =
                // 2 bytes.
                return (byte)((numberOfData + 7) / 8);
            }

            // Other types take count times type size. For example, 6 values of a 4-byte type take
            // 24 bytes, and 64 of them 256.
            return (ushort)(numberOfData * CPGetDataTypeSize(dataType));
        }

        public static byte CPGetDataTypeSize(DataTypes dataType)
        {
            return CPDataTypesDescription[(byte)dataType].SizeInBytes;
        }

        #endregion CP device description

        /// <summary>
        /// After the configuration is written, it is read back so the model shows what the device
        /// holds; errors from either call are only logged.
        /// </summary>
        protected void Component_ParameterChanged(object sender, EventArgs e)
        {
            // Unless this module is the shell's online device, the edit belongs to the project only.
            if (CfgViewModelBase.shell.Device != this)
            {
                return;
            }

            WriteConfigToDevice(CfgViewModelBase.shell.Connection);
            ReadConfigFromDevice(CfgViewModelBase.shell.Connection);
        }

        /// <summary>
        /// The header is 12 bytes: a ushort device type, a flag byte, a ushort watchdog value, then
        /// a ushort and 5 bytes that are skipped.
        /// </summary>
        public override void Deserialize(byte[] data)
        {
            ThrowIf.Argument.IsNull(data, "data");

            using (MemoryStream inputStream = new MemoryStream(data))
            {
                using (BinaryReader reader = new BinaryReader(inputStream))
                {
                    type = (DeviceType)reader.ReadUInt16();
                    var flags = reader.ReadByte();
                    var inUse = (flags & 0x08) == 0 ? 0 : 1;
                    // The stored watchdog value is one tenth of WDogTime, so a raw 50 gives 500,
                    // the same as the default.
                    WDogTime = (ushort)(reader.ReadUInt16() * 10);
                    reader.ReadUInt16();
                    reader.ReadBytes(5);
                }
            }
        }
    }
}
