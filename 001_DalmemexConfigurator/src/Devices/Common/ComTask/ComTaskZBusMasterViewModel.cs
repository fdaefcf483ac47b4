/*
 * Models a ZBus master com task: a primary port, an optional redundant port B, a bus baud rate, a
 * fixed set of status data points and the slave devices on the bus. Slaves are added through
 * AddNewSlaveDeviceCmd and removed through RemoveSelectedSlaveDeviceCmd. Each slave is kept in
 * slaveDeviceCollection, DataPointSourceList and ChildItems at once. Serialize packs the header,
 * master settings and every slave's own bytes into one binary block. Deserialize reads that block
 * back in the same order and also recovers port B from the header's port bit mask. SerializeXml
 * wraps that block, together with readable copies of key settings, the data points and the slaves,
 * in a ComTask element.
 */
using System;
using System.Xml;
using System.IO;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Dalmemex.Common;
using Dalmemex.ZBUS;
using Dalmemex.ZBUS.Device;
using Dalmemex.Configurator.Devices.Common.ZBus;
using Dalmemex.Configurator.Contracts;

namespace Dalmemex.Configurator.Devices.Common.ComTask
{
    internal class ComTaskZBusMasterViewModel : ComTaskBaseViewModel, IComPortRedundantable
    {
        /// <summary>
        /// Views see this list through SlaveDeviceCollection, a read-only wrapper over the same
        /// list, so every change made here shows there.
        /// </summary>
        protected readonly ObservableCollection<ZBusSlaveViewModel> slaveDeviceCollection;
        private readonly ReadOnlyObservableCollection<ZBusSlaveViewModel> slaveDeviceCollectionReadOnly;

        /// <summary>
        /// Ids 0 to 3 are design pages and 4 is the debug tag viewer; LoadDesignViews and
        /// LoadDebugViews look the view names up here.
        /// </summary>
        protected override Dictionary<int, string> optionViewsDict { get; } =
            new Dictionary<int, string>() {
                { 0, "Design.General" },
                { 1, "Design.ComPortSettings" },
                { 2, "Design.Devices" },
                { 3, "Design.IOTagBinding" },
                { 4, "Debugging.TagViewer" }
            };

        public override ComTaskType Type
        {
            get { return ComTaskType.ZBusMaster; }
        }

        public ReadOnlyObservableCollection<ZBusSlaveViewModel> SlaveDeviceCollection
        {
            get { return slaveDeviceCollectionReadOnly; }
        }

        private ZBusSlaveViewModel selectedSlaveDevice;
        public ZBusSlaveViewModel SelectedSlaveDevice
        {
            get
            {
                return selectedSlaveDevice;
            }
            set
            {
                Set<ZBusSlaveViewModel>(ref selectedSlaveDevice, value);
            }
        }

        private bool isRedund;
        public bool IsRedund
        {
            get
            {
                return isRedund;
            }
            set
            {
                var changed = Set<bool>(ref isRedund, value);
                // Turning redundancy off frees port B and clears it; turning it on leaves B empty
                // until one is chosen.
                if (changed && !isRedund && ComPortB != null)
                {
                    ComPortB.InUse = false;
                    ComPortB = null;
                }
            }
        }

        public override ComPortBaseViewModel ComPortA
        {
            get
            {
                return comPortA;
            }
            set
            {
                var oldComPortValue = comPortA;
                if (!Set<ComPortBaseViewModel>(ref comPortA, value))
                {
                    return;
                }

                if (oldComPortValue != null)
                    oldComPortValue.InUse = false;

                if (comPortA != null)
                    comPortA.InUse = true;

                // Changing BaudrateCodeCollection; with no port or a non-serial one it stays empty
                // and the baud rate keeps its value.
                BaudrateCodeCollection.Clear();
                var serialPort = comPortA as SerialPortViewModel;
                if (serialPort == null)
                {
                    return;
                }

                // The port's supported list is copied, so the loops below run over a separate
                // list.
                var curentSerialPortSupportedBaudrateCodeCollection = serialPort.SupportedBaudrateCodeCollection;
                List<BaudrateCodes> comTaskSupportedBaudrateCodeCollection = new List<BaudrateCodes>(curentSerialPortSupportedBaudrateCodeCollection);

                Array baudrateCodeTypes = Enum.GetValues(typeof(ZBusBaudrateCode));

                // Keeps each ZBus code whose baud rate equals a rate the serial port supports, in
                // the port's order and without duplicates. For example, if the port lists codes
                // for 9600 and 19200 baud and ZBus codes exist for both, the list holds those two
                // and the 9600 one is selected.
                foreach (var serialPortBaudrateCode in comTaskSupportedBaudrateCodeCollection)
                {
                    foreach (ZBusBaudrateCode comTaskBaudrateCode in baudrateCodeTypes)
                    {
                        if (ZBusBaudrateCodeHelper.ToBaudrate(comTaskBaudrateCode) == BaudrateCodesHelper.ToBaudrate(serialPortBaudrateCode)
                            && !BaudrateCodeCollection.Contains(comTaskBaudrateCode))
                        {
                            BaudrateCodeCollection.Add(comTaskBaudrateCode);
                        }
                    }
                }
                // First throws when no ZBus code matches any rate the port supports.
                BaudrateCode = this.BaudrateCodeCollection.First();
            }
        }

        /// <summary>
        /// Ports offered for B; the list is rebuilt by GetAvailableComPortsB.
        /// </summary>
        public List<ComPortBaseViewModel> AvailableComPortCollectionB { get; set; } = new List<ComPortBaseViewModel>();

        private ComPortBaseViewModel comPortB;
        public ComPortBaseViewModel ComPortB
        {
            get
            {
                return comPortB;
            }
            set
            {
                var oldComPortValue = comPortB;
                // Like ComPortA, keeps InUse true for the held port and false for the released
                // one; a null value only frees the old port.
                if (Set<ComPortBaseViewModel>(ref comPortB, value))
                {
                    if (oldComPortValue != null)
                        oldComPortValue.InUse = false;

                    if (comPortB != null)
                        comPortB.InUse = true;
                }
            }
        }

        public List<ZBusBaudrateCode> BaudrateCodeCollection { get; set; } = new List<ZBusBaudrateCode>();
        private ZBusBaudrateCode baudrateCode;
        /// <summary>
        /// Only these device types can be added as slaves; AddNewSlaveDeviceCmd ignores any other
        /// type.
        /// </summary>
        private readonly List<DeviceType> supportedDeviceTypes = new List<DeviceType>()
        {
            DeviceType.ZBusSlaveDiscr,
            DeviceType.ZBusSlaveAnalog,
            DeviceType.ZBusSlaveAnalogDiscr,
            DeviceType.ZBusSlaveCounter
        };
        public ZBusBaudrateCode BaudrateCode
        {
            get
            {
                return baudrateCode;
            }
            set
            {
                Set<ZBusBaudrateCode>(ref baudrateCode, value);
            }
        }

        public ComTaskZBusMasterViewModel() : base()
        {
            this.Name = "ZBus Master";

            this.slaveDeviceCollection = new ObservableCollection<ZBusSlaveViewModel>();
            this.slaveDeviceCollectionReadOnly = new ReadOnlyObservableCollection<ZBusSlaveViewModel>(this.slaveDeviceCollection);

            // Status values of the master task: five FLOATs at offsets 0, 4, 8, 12 and 16, four
            // bytes apart, and a UINT16 entry at 127.
            DataPointList.Add(new DataPointMy("BusCycleMin", DataAreaType.InputReg, SystemDataType.FLOAT, 0));
            DataPointList.Add(new DataPointMy("BusCycleCurrent", DataAreaType.InputReg, SystemDataType.FLOAT, 4));
            DataPointList.Add(new DataPointMy("BusCycleMax", DataAreaType.InputReg, SystemDataType.FLOAT, 8));
            DataPointList.Add(new DataPointMy("BusError", DataAreaType.InputReg, SystemDataType.FLOAT, 12));
            DataPointList.Add(new DataPointMy("BusTout", DataAreaType.InputReg, SystemDataType.FLOAT, 16));
            DataPointList.Add(new DataPointMy("Reserved", DataAreaType.InputReg, SystemDataType.UINT16, 127));
        }

        /// <summary>
        /// This task has no config pages, so nothing is loaded here.
        /// </summary>
        protected override void LoadConfigViews()
        {

        }

        protected override void LoadDesignViews()
        {
            OptionExplorerItems.Clear();

            OptionExplorerItems.Add(new OptionExplorerItem("Общие", 0)); // General
            OptionExplorerItems.Add(new OptionExplorerItem("Настройки ком. порта", 1)); // ComPortSettings
            OptionExplorerItems.Add(new OptionExplorerItem("Устройства", 2)); // Device
            OptionExplorerItems.Add(new OptionExplorerItem("Привязка с ТПП", 3)); // IOTagBinding

            SelectedOption = optionViewsDict[OptionExplorerItems[0].ViewId];
            OptionExplorerItems[0].IsSelected = true;
        }

        protected override void LoadDebugViews()
        {
            OptionExplorerItems.Clear();

            OptionExplorerItems.Add(new OptionExplorerItem("Просмотр тегов", 4)); // TagViewer

            SelectedOption = optionViewsDict[OptionExplorerItems[0].ViewId];
            OptionExplorerItems[0].IsSelected = true;
        }

        /// <summary>
        /// Returns the lowest address from 2 to 125 that no slave uses, or 0 when all are taken;
        /// address 1 is the master's own.
        /// </summary>
        private byte GetMinimumFreeAddress()
        {
            bool isAddressPresent = false;

            // The flag is reset after every candidate so that one used address does not mark the
            // next one as taken. With slaves at 2, 3 and 5 the scan returns 4; with every address
            // from 2 to 125 in use it returns 0.
            for (byte address = 2; address < 126; address++)
            {
                foreach (var device in SlaveDeviceCollection)
                {
                    if (device.Address == address)
                    {
                        isAddressPresent = true;
                        break;
                    }
                }

                if (!isAddressPresent)
                    return address;

                isAddressPresent = false;
            }
            return 0;
        }

        public void AddNewSlaveDeviceCmd(DeviceType deviceType)
        {
            if (!supportedDeviceTypes.Contains(deviceType))
                return;

            // The factory result is cast, so each supported type must produce a
            // ZBusSlaveViewModel.
            var slaveDevice = (ZBusSlaveViewModel)DeviceViewModelFactory.Create(deviceType);
            // Address 1 is written as the master's own address in Serialize, so the search starts
            // at 2.
            slaveDevice.Address = GetMinimumFreeAddress();

            // The slave joins all three lists that track it; RemoveSelectedSlaveDeviceCmd takes it
            // out of the same three.
            slaveDeviceCollection.Add(slaveDevice);
            DataPointSourceList.Add(slaveDevice);
            ChildItems.Add(slaveDevice);
        }

        // Удаление устройства
        public void RemoveSelectedSlaveDeviceCmd()
        {
            if (SelectedSlaveDevice == null)
                return;

            // The slave is disposed after it leaves ChildItems and before it leaves the other two
            // lists; SelectedSlaveDevice still refers to it throughout.
            ChildItems.Remove(SelectedSlaveDevice);
            SelectedSlaveDevice.Dispose();
            slaveDeviceCollection.Remove(SelectedSlaveDevice);
            DataPointSourceList.Remove(SelectedSlaveDevice);
        }

        public override byte[] Serialize()
        {
            // Only the baud rate comes from the settings; every timing field is written as zero,
            // matching the zeros that SerializeXml writes for TslotInit and MaxTsdr.
            ZBusBusCfg busCfg = new ZBusBusCfg
            {
                BaudrateCode = (byte)BaudrateCode,
                TslotInit = 0,
                MaxTsdr = 0,
                MinTsdr = 0,
                Tset = 0,
                Tqui = 0,
                RetryLimit = 0,
                Tslot = 0,
                Tid2 = 0,
                Trdy = 0,
                Tid1 = 0,
                Watchdog = 0,
            };
            ZBusMasterCfg masterCfg = new ZBusMasterCfg
            {
                Address = 1,
                BusCfg = busCfg,
                Reserved = new byte[8]
            };

            ComTaskCfgHeader comTaskHeader = new ComTaskCfgHeader
            {
                Type = (byte)this.Type,
                Id = this.Id,
                ComPortIds = (ushort)((ComPortA == null ? 0 : (1 << ComPortA.Id)) | (ComPortB == null ? 0 : (1 << ComPortB.Id))),
                Reserved = new byte[64],
            };

            ComTaskZBusMasterCfg cfg = new ComTaskZBusMasterCfg()
            {
                Header = comTaskHeader,
                MasterCfg = masterCfg,
            };
            byte[] serialized = null;
            // The slave count, then as Deserialize reads them each slave's size as a UInt16 and
            // then the slave configs.
            cfg.NumOfSlaveCfgs = (byte)this.SlaveDeviceCollection.Count;
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter bw = new BinaryWriter(stream))
            {
                bw.Write(Utility.GetBytes(cfg));
                // Each slave is serialized once into a list, so the sizes written first match the
                // bytes written after them.
                var slaveCfgs = SlaveDeviceCollection.Select(x => x.Serialize()).ToList();
                foreach (var slaveCfg in slaveCfgs)
                    bw.Write((ushort)slaveCfg.Length);
                foreach (var slaveCfg in slaveCfgs)
                    bw.Write(slaveCfg);

                serialized = stream.ToArray();
            }
            return serialized;
        }

        public override void Deserialize(byte[] data)
        {
            base.Deserialize(data);

            // Port B is taken from the first set bit above ComPortA's id, so bits at or below that
            // id are ignored. With mask 5 and A at id 0, B becomes the port with id 2 if it is not
            // in use. If that port is missing or in use, B is set to null and IsRedund is not
            // switched on here.
            ComTaskCfgHeader header = Utility.FromBytes<ComTaskCfgHeader>(data);
            if (ComPortA != null)
            {
                for (int i = ComPortA.Id + 1; i < 16; i++)
                {
                    if ((header.ComPortIds & (1 << i)) != 0)
                    {
                        ComPortB = AvailableComPortCollection.FirstOrDefault(x => x.Id == i && x.InUse == false);
                        break;
                    }
                }

                if (ComPortB != null)
                    this.IsRedund = true;

                // Refreshes B's choices once A and B are settled; this only runs when ComPortA is
                // set.
                GetAvailableComPortsB();
            }

            // 255 slots cover every count a byte can hold.
            uint[] slaveCfgSizes = new uint[255];
            using (MemoryStream stream = new MemoryStream(data))
            using (BinaryReader br = new BinaryReader(stream))
            {
                // The reader first consumes the whole fixed-size config struct, so the UInt16
                // sizes that Serialize wrote right after it come next.
                ComTaskZBusMasterCfg cfg = Utility.FromBytes<ComTaskZBusMasterCfg>(br.ReadBytes(System.Runtime.InteropServices.Marshal.SizeOf(typeof(ComTaskZBusMasterCfg))));
                ZBusMasterCfg masterCfg;
                masterCfg = cfg.MasterCfg;
                BaudrateCode = (ZBusBaudrateCode)masterCfg.BusCfg.BaudrateCode;

                byte numOfSlaveCfgs = cfg.NumOfSlaveCfgs;
                for (int i = 0; i < numOfSlaveCfgs; i++)
                {
                    // All sizes are read before any slave body, in the same order Serialize writes
                    // them.
                    slaveCfgSizes[i] = br.ReadUInt16();
                }

                for (int i = 0; i < numOfSlaveCfgs; i++)
                {
                    var cfgSize = slaveCfgSizes[i];
                    // Each slave is rebuilt from exactly its recorded number of bytes and joins
                    // the same three lists that AddNewSlaveDeviceCmd uses.
                    ZBusSlaveViewModel slaveDevice = ZBusSlaveViewModel.Create(br.ReadBytes((int)cfgSize));

                    slaveDeviceCollection.Add(slaveDevice);
                    DataPointSourceList.Add(slaveDevice);
                    ChildItems.Add(slaveDevice);
                }
            }
        }

        public void GetAvailableComPortsB()
        {
            // Keeps only the current B, then adds every port that is not in use. The setters mark
            // both ComPortA and ComPortB as InUse, so A is left out. B is either kept here or
            // added by the second test, and appears once.
            AvailableComPortCollectionB.RemoveAll(x => x != ComPortB);
            foreach (var comPort in AvailableComPortCollection)
            {
                if (comPort.InUse == false || (comPort == ComPortB && !AvailableComPortCollectionB.Contains(comPort)))
                    AvailableComPortCollectionB.Add(comPort);
            }

            // The list is sorted by name into a new list, and the change is announced so that
            // views rebind to it.
            AvailableComPortCollectionB = AvailableComPortCollectionB.OrderBy(x => x.Name).ToList();

            NotifyOfPropertyChange("AvailableComPortCollectionB");
        }

        public override XmlNode SerializeXml(XmlDocument document)
        {
            // Создаем узел для ComTask
            XmlNode comTaskNode = document.CreateElement("ComTask");

            // Имя задачи
            XmlAttribute nameAtr = document.CreateAttribute("Name");
            comTaskNode.Attributes.Append(nameAtr);
            nameAtr.Value = this.Name;

            // Тип задачи
            XmlAttribute typeAtr = document.CreateAttribute("Type");
            comTaskNode.Attributes.Append(typeAtr);
            typeAtr.Value = this.Type.ToString();

            // Конфигурация задачи
            XmlNode configNode = document.CreateElement("Config");
            comTaskNode.AppendChild(configNode);
            // The whole binary config is embedded as Base64, so the XML carries everything
            // Serialize produces.
            configNode.AppendChild(CreateXmlNode(document, "Binary", Convert.ToBase64String(Serialize())));
            {
                // Port ids as a comma-separated list: "0,2" with both ports, a single id with one
                // port, and an empty string with none.
                string comPortIds = "";
                if (ComPortA != null)
                {
                    comPortIds = ComPortA.Id.ToString();
                }
                if (ComPortB != null)
                {
                    if (!string.IsNullOrWhiteSpace(comPortIds))
                        comPortIds += ",";

                    comPortIds += ComPortB.Id.ToString();
                }

                configNode.AppendChild(CreateXmlNode(document, "ComPortIds", comPortIds));
            }

            // The baud rate is written as its byte code, the same value that is stored in the
            // binary block.
            configNode.AppendChild(CreateXmlNode(document, "BaudrateCode", (byte)BaudrateCode));
            configNode.AppendChild(CreateXmlNode(document, "TslotInit", 0));
            configNode.AppendChild(CreateXmlNode(document, "MaxTsdr", 0));

            {
                // Создаем узел для тегов
                XmlNode dataPointsNode = document.CreateElement("DataPoints");
                comTaskNode.AppendChild(dataPointsNode);

                // Создаем каждый тег
                foreach (DataPointMy dataPoint in DataPointList)
                {
                    XmlNode dataPointNode = document.CreateElement("DataPoint");
                    dataPointsNode.AppendChild(dataPointNode);

                    dataPointNode.AppendChild(CreateXmlNode(document, "AreaType", (byte)dataPoint.AreaType));
                    dataPointNode.AppendChild(CreateXmlNode(document, "DataType", (byte)dataPoint.DataType));
                    dataPointNode.AppendChild(CreateXmlNode(document, "AdditionalProperties", dataPoint.AdditionalProperties));
                    dataPointNode.AppendChild(CreateXmlNode(document, "RelativeOffset", dataPoint.RelativeOffset));

                    // Empty when the data point has no tag bound; otherwise the bound tag's
                    // address.
                    string plcTagAddress = "";
                    if (dataPoint.SelectedTag != null)
                    {
                        plcTagAddress = dataPoint.SelectedTag.Address.ToString();
                    }
                    dataPointNode.AppendChild(CreateXmlNode(document, "PlcTagAddress", plcTagAddress));
                }
            }

            // Создаем узел для устройств
            XmlNode devicesNode = document.CreateElement("Devices");
            comTaskNode.AppendChild(devicesNode);

            // Создаем каждое устройство
            foreach (ZBusSlaveViewModel device in SlaveDeviceCollection)
            {
                // Each slave builds its own XML node, added in the order of SlaveDeviceCollection.
                XmlNode deviceNode = device.SerializeXml(document);
                devicesNode.AppendChild(deviceNode);
            }

            return comTaskNode;
        }
    }
}
