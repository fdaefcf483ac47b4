/*
 * Communication task acting as master of a CP bus. It holds the slave modules, one COM port or two
 * for redundancy, the baud rate and a timeout, and serializes every slave into a stream of
 * records. Each record is a CPDeviceDescription header, then the slave's ISaGRAF-compatible map,
 * then its module config. It carries a CRC over the config and another over the record from byte 4
 * on. New slaves get the lowest free address. ComTaskViewModelFactory registers and resolves
 * communication task types in the shell's container, keyed by task type and an optional suffix.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using Caliburn.Micro;
using Dalmemex.Configurator.Common;
using Dalmemex.Configurator.Contracts;
using Dalmemex.Configurator.Core;
using Dalmemex.Common;
using Dalmemex.Configurator.Devices.Common.CP;
using Dalmemex.Modbus.Helpers;

namespace Dalmemex.Configurator.Devices.Common.ComTask
{
    internal class ComTaskCPMasterViewModel : ComTaskBaseViewModel, IComPortRedundantable
    {
        #region Data

        /// <summary>
        /// This is the owned, mutable list. SlaveDeviceCollection wraps it read-only, so views see
        /// changes but cannot edit it. Slaves are also added to and removed from ChildItems, and
        /// the two lists have to be kept in step.
        /// </summary>
        protected readonly ObservableCollection<DeviceBaseViewModel> slaveDeviceCollection;
        private readonly ReadOnlyObservableCollection<DeviceBaseViewModel> slaveDeviceCollectionReadOnly;

        private DeviceBaseViewModel selectedSlaveDevice;
        private bool isRedund;
        private ComPortBaseViewModel comPortB;
        private BaudrateCodes baudrateCode;
        private ushort timeout;
        
        protected override Dictionary<int, string> optionViewsDict { get; } = new Dictionary<int, string>
                                                                                  {
                                                                                      {0, "Design.General"},
                                                                                      {1, "Design.ComPortSettings"},
                                                                                      {2, "Design.Devices"},
                                                                                      {3, "Debugging.TagViewer"}
                                                                                  };

        /// <summary>
        /// Only these four types can be created by AddNewSlaveDeviceCmd; AddDevice itself does not
        /// check the type.
        /// </summary>
        private readonly List<DeviceType> supportedDeviceTypes = new List<DeviceType>
                                                                     {
                                                                         DeviceType.kDeviceTypeO4DO08R1,
                                                                         DeviceType.kDeviceTypeO6DO12R1,
                                                                         DeviceType.kDeviceTypeR24A8,
                                                                         DeviceType.kDeviceTypeR28A8
                                                                     };

        #endregion

        #region Properties

        public override ComTaskType Type
        {
            get { return ComTaskType.kComTaskTypeCPMaster; }
        }

        public ReadOnlyObservableCollection<DeviceBaseViewModel> SlaveDeviceCollection
        {
            get { return slaveDeviceCollectionReadOnly; }
        }

        public DeviceBaseViewModel SelectedSlaveDevice
        {
            get { return selectedSlaveDevice; }
            set { Set(ref selectedSlaveDevice, value); }
        }

        public bool IsRedund
        {
            get => isRedund;
            set
            {
                // Set returns true only on an actual change, so switching redundancy off releases
                // and clears port B once. Switching it on leaves both ports as they are.
                if (Set(ref isRedund, value) && !isRedund && ComPortB != null)
                {
                    ComPortB.InUse = false;
                    ComPortB = null;
                }
            }
        }

        public List<ComPortBaseViewModel> AvailableComPortCollectionB { get; set; } =
            new List<ComPortBaseViewModel>();

        public override ComPortBaseViewModel ComPortA
        {
            get { return comPortA; }
            set
            {
                var oldCP = comPortA;

                if (!Set(ref comPortA, value))
                {
                    return;
                }
                
                if (oldCP != null)
                {
                    oldCP.InUse = false;
                }

                if (comPortA != null)
                {
                    comPortA.InUse = true;
                }

                // The baud list is rebuilt for the new port, and the baud rate resets to that
                // port's first supported code; with no port or a non-serial one the list stays
                // empty and the baud rate keeps its value.
                BaudrateCodeCollection.Clear();
                var serialPort = comPortA as SerialPortViewModel;
                if (serialPort != null)
                {
                    foreach (var bc in serialPort.SupportedBaudrateCodeCollection)
                    {
                        BaudrateCodeCollection.Add(bc);
                    }

                    BaudrateCode = BaudrateCodeCollection.First();
                }
            }
        }

        /// <summary>
        /// Port B moves the in-use mark the same way as port A, but it leaves the baud list alone.
        /// </summary>
        public ComPortBaseViewModel ComPortB
        {
            get { return comPortB; }
            set
            {
                ComPortBaseViewModel prevCP = comPortB;
                if (Set(ref comPortB, value))
                {
                    if (prevCP != null)
                    {
                        prevCP.InUse = false;
                    }

                    if (comPortB != null)
                    {
                        comPortB.InUse = true;
                    }
                }
            }
        }

        public BaudrateCodes BaudrateCode
        {
            get { return baudrateCode; }
            set { Set(ref baudrateCode, value); }
        }

        public List<BaudrateCodes> BaudrateCodeCollection { get; set; } =
            new List<BaudrateCodes>();

        public ushort Timeout
        {
            get { return timeout; }
            set { Set(ref timeout, value); }
        }

        #endregion

        public ComTaskCPMasterViewModel()
        {
            Name = "CP Master";
            slaveDeviceCollection = new ObservableCollection<DeviceBaseViewModel>();
            slaveDeviceCollectionReadOnly =
                new ReadOnlyObservableCollection<DeviceBaseViewModel>(slaveDeviceCollection);
        }

        /// <summary>
        /// Every slave is disposed before the list is cleared, because this task owns them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // clean up managed resources here
                foreach (DeviceBaseViewModel device in slaveDeviceCollection)
                {
                    device.Dispose();
                }

                slaveDeviceCollection.Clear();
            }

            base.Dispose(disposing);
        }

        protected override void LoadConfigViews()
        {
        }

        protected override void LoadDesignViews()
        {
            OptionExplorerItems.Clear();
            OptionExplorerItems.Add(new OptionExplorerItem("Общие", 0));
            OptionExplorerItems.Add(new OptionExplorerItem("Настройки ком. порта", 1));
            OptionExplorerItems.Add(new OptionExplorerItem("Устройства", 2));

            SelectedOption = optionViewsDict[OptionExplorerItems[0].ViewId];
            OptionExplorerItems[0].IsSelected = true;
        }

        protected override void LoadDebugViews()
        {
            OptionExplorerItems.Clear();
            OptionExplorerItems.Add(new OptionExplorerItem("Просмотр тегов", 3));

            SelectedOption = optionViewsDict[OptionExplorerItems[0].ViewId];
            OptionExplorerItems[0].IsSelected = true;
        }

        /// <summary>
        /// Candidate addresses 1 to 239 are checked in order against every slave, and the first
        /// unused one is returned. With slaves at 1, 2 and 4, the result is 3. A result of 0 means
        /// all 239 are taken.
        /// </summary>
        protected virtual byte GetMinimumFreeAddress()
        {
            byte address;
            var isAddressBusy = false;

            for (address = 1; address <= 239; address++)
            {
                foreach (DeviceBaseViewModel slaveDevice in SlaveDeviceCollection)
                {
                    if (slaveDevice.Address == address)
                    {
                        isAddressBusy = true;
                        break;
                    }
                }

                if (!isAddressBusy)
                {
                    return address;
                }

                // The flag is reset so the next candidate address is judged on its own.
                isAddressBusy = false;
            }

            return 0;
        }

        /// <summary>
        /// No address or duplicate check is made, so callers that bypass AddNewSlaveDeviceCmd must
        /// supply a unique address.
        /// </summary>
        public void AddDevice(CPSlaveViewModel slaveDevice)
        {
            slaveDeviceCollection.Add(slaveDevice);

            ChildItems.Add(slaveDevice);
        }

        public void AddNewSlaveDeviceCmd(DeviceType deviceType)
        {
            if (!supportedDeviceTypes.Contains(deviceType))
            {
                return;
            }

            byte freeAddress = GetMinimumFreeAddress();
            if (freeAddress == 0)
            {
                MessageBox.Show("Нет свободных адресов");
                return;
            }

            // The factory must return a CPSlaveViewModel for the supported types, or this cast
            // throws InvalidCastException.
            CPSlaveViewModel slaveDevice = (CPSlaveViewModel) DeviceViewModelFactory.Create(deviceType);
            slaveDevice.Address = freeAddress;

            AddDevice(slaveDevice);
        }

        public void RemoveSelectedSlaveDeviceCmd()
        {
            if (SelectedSlaveDevice == null)
            {
                return;
            }

            // The device is dropped from the tree, disposed, and then removed from the owned list;
            // SelectedSlaveDevice still refers to it afterwards.
            ChildItems.Remove(SelectedSlaveDevice);
            SelectedSlaveDevice.Dispose();
            slaveDeviceCollection.Remove(SelectedSlaveDevice);
        }

        /// <summary>
        /// Records are concatenated in collection order with no count or separator between them.
        /// Each header's Size lets a reader step to the next record. Every record carries the same
        /// port ids, with 255 meaning no port assigned.
        /// </summary>
        public override byte[] Serialize()
        {
            using (MemoryStream outputStream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(outputStream))
                {
                    foreach (CPSlaveViewModel slaveDeviceViewModel in slaveDeviceCollection)
                    {
                        CPDeviceDescription deviceDescription = new CPDeviceDescription
                                                                   {
                                                                       Size = 0,
                                                                       CRC = 0,
                                                                       Address = slaveDeviceViewModel.
                                                                           Address,
                                                                       Type =
                                                                           (ushort)slaveDeviceViewModel
                                                                               .Type,
                                                                       PortA =
                                                                           (byte)
                                                                           (ComPortA != null
                                                                                ? ComPortA.Id
                                                                                : 255),
                                                                       PortB =
                                                                           (byte)
                                                                           (ComPortB != null
                                                                                ? ComPortB.Id
                                                                                : 255),
                                                                       ConfigCRC = 0,
                                                                       Reserved = new byte[7]
                                                                   };

                        byte[] moduleConfig = slaveDeviceViewModel.Serialize();
                        byte[] isaGraphConfig = slaveDeviceViewModel.GetISaGRAFCompatConfig();
                        // Size covers the whole record. With a one-byte map and a 30-byte config,
                        // it is the header size plus 31.
                        ushort size = (ushort)(Marshal.SizeOf(typeof (CPDeviceDescription)) + moduleConfig.Length + isaGraphConfig.Length);
                        deviceDescription.Size = size;

                        ModbusUtility.CalculateCrc(moduleConfig, moduleConfig.Length);
                        // ConfigCRC covers only the module config, computed with a starting value
                        // of 0xFFFF.
                        deviceDescription.ConfigCRC = ModbusUtility.CalculateCrc(0xFFFF, ref moduleConfig);

                        // The map is placed before the config even though the config was produced
                        // first.
                        var record = new byte[size];
                        Buffer.BlockCopy(deviceDescription.GetBytes(), 0, record, 0,
                            Marshal.SizeOf(typeof (CPDeviceDescription)));
                        Buffer.BlockCopy(isaGraphConfig, 0, record,
                            Marshal.SizeOf(typeof (CPDeviceDescription)), isaGraphConfig.Length);
                        Buffer.BlockCopy(moduleConfig, 0, record,
                            Marshal.SizeOf(typeof (CPDeviceDescription)) + isaGraphConfig.Length,
                            moduleConfig.Length);

                        // The record CRC spans everything after the first four bytes, including
                        // the filled-in ConfigCRC and Size, so it must be computed last. Its two
                        // bytes overwrite offsets 2 and 3 of the header.
                        byte[] crc = ModbusUtility.CalculateCrc(record, 4, record.Length - 4);
                        record[2] = crc[0];
                        record[3] = crc[1];

                        writer.Write(record);
                    }
                }
                return outputStream.ToArray();
            }
        }

        /// <summary>
        /// Only the current port B is kept. Every port not in use is then added, plus port B if it
        /// is not already present; port A, being in use, is left out. The list is sorted by name.
        /// </summary>
        public void GetAvailableComPortsB()
        {
            AvailableComPortCollectionB.RemoveAll(x => x != ComPortB);
            foreach (ComPortBaseViewModel cp in AvailableComPortCollection)
            {
                if (cp.InUse && (cp != ComPortB || AvailableComPortCollectionB.Contains(cp)))
                {
                    continue;
                }

                AvailableComPortCollectionB.Add(cp);
            }

            // A new list instance replaces the old one, so the explicit notification is what makes
            // bindings refresh.
            AvailableComPortCollectionB =
                AvailableComPortCollectionB.OrderBy(x => x.Name).ToList();
            NotifyOfPropertyChange(() => AvailableComPortCollectionB);
        }
    }

    public static class ComTaskViewModelFactory
    {
        /// <summary>
        /// Keys are this prefix followed by the enum name, e.g. "ComTaskType_kComTaskTypeCPMaster",
        /// with "_" and a suffix appended when one is given.
        /// </summary>
        private const string kComTaskTag = "ComTaskType_";

        /// <summary>
        /// Types are registered per request, so each call returns a new instance. An unregistered
        /// type throws ArgumentException.
        /// </summary>
        public static IComTask Create(ComTaskType type)
        {
            string key = GetKey(type);

            if (!ShellBootstrapper.Container.HasHandler(typeof (IComTask), key))
            {
                throw new ArgumentException("Неподдерживаемый тип коммуникационной задачи", "type");
            }

            return ShellBootstrapper.Container.GetInstance<IComTask>(key);
        }

        /// <summary>
        /// A null or empty key resolves the same registration as the overload without a key.
        /// </summary>
        public static IComTask Create(ComTaskType type, string key)
        {
            string subkey = GetKey(type);
            if (!string.IsNullOrEmpty(key))
            {
                subkey = subkey + "_" + key;
            }

            if (!ShellBootstrapper.Container.HasHandler(typeof(IComTask), subkey))
            {
                throw new ArgumentException("Неподдерживаемый тип коммуникационной задачи", "type");
            }

            return ShellBootstrapper.Container.GetInstance<IComTask>(subkey);
        }

        /// <summary>
        /// The new task is filled from the config bytes; any exception from Deserialize reaches the
        /// caller.
        /// </summary>
        public static IComTask Create(ComTaskType type, byte[] config)
        {
            IComTask comTask = Create(type);
            comTask.Deserialize(config);
            return comTask;
        }

        /// <summary>
        /// The first registration for a key wins, and later ones for the same key are ignored.
        /// </summary>
        public static void AddSupportedComTask<T>(ComTaskType type)
        {
            string key = GetKey(type);
            if (ShellBootstrapper.Container.HasHandler(typeof (IComTask), key))
            {
                return;
            }

            ShellBootstrapper.Container.RegisterPerRequest(typeof (IComTask), key, typeof (T));
        }

        public static void AddSupportedComTask<T>(ComTaskType type, string key)
        {
            string subkey = GetKey(type);
            if (!string.IsNullOrEmpty(key))
            {
                subkey = subkey + "_" + key;
            }

            if (ShellBootstrapper.Container.HasHandler(typeof(IComTask), subkey))
            {
                return;
            }

            ShellBootstrapper.Container.RegisterPerRequest(typeof(IComTask), subkey, typeof(T));
        }
    
        private static string GetKey(ComTaskType type)
        {
            return kComTaskTag + type;
        }

    }
}
