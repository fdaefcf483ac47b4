/*
 * Remote I/O task that manages a set of slave gateway devices under its explorer node. Each new
 * device comes from the factory, gets the lowest free bus address, and is registered in three
 * places at once: the slave list, DataPointSourceList and ChildItems. Removal takes it out of all
 * three. The constructor fixes a set of status data points. SerializeXml writes the task's name,
 * type, port id, those data points and every device's own XML under one ComTask element.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using Dalmemex.Common;
using Dalmemex.Configurator.Contracts;
using Dalmemex.Configurator.Devices.RemoteGW2;

namespace Dalmemex.Configurator.Devices.Common.ComTask
{
    class ComTaskRemoteIOViewModel : ComTaskBaseViewModel
    {
        /// <summary>
        /// Outside code sees this list only through the read-only wrapper, so devices enter and
        /// leave only via this class, which keeps it in step with DataPointSourceList and
        /// ChildItems.
        /// </summary>
        protected readonly ObservableCollection<RemoteGW2ViewModel> slaveDeviceCollection;
        private readonly ReadOnlyObservableCollection<RemoteGW2ViewModel> slaveDeviceCollectionReadOnly;

        #region Свойства 

        /// <summary>
        /// Keys 0 to 2 back the three design items and key 3 backs the debug item.
        /// </summary>
        protected override Dictionary<int, string> optionViewsDict { get; } = new Dictionary<int, string>
        {
            {0, "Design.General"},
            {1, "Design.Devices"},
            {2, "Design.IOTagBinding"},
            {3, "Debugging.TagViewer"},
        };

        public override ComTaskType Type { get { return ComTaskType.REMOTEIO; } }

        public ReadOnlyObservableCollection<RemoteGW2ViewModel> SlaveDeviceCollection { get { return slaveDeviceCollectionReadOnly; } }

        private RemoteGW2ViewModel selectedSlaveDevice;

        public RemoteGW2ViewModel SelectedSlaveDevice
        {
            get
            {
                return this.selectedSlaveDevice;
            }

            set
            {
                Set(ref this.selectedSlaveDevice, value, nameof(SelectedSlaveDevice));
            }
        }

        #endregion

        #region Конструкторы

        public ComTaskRemoteIOViewModel()
        {
            this.Name = "Remote IO";
           
            this.slaveDeviceCollection = new ObservableCollection<RemoteGW2ViewModel>();
            this.slaveDeviceCollectionReadOnly = new ReadOnlyObservableCollection<RemoteGW2ViewModel>(slaveDeviceCollection);

            // These are fixed status points in the RD area. The INT points sit 4 apart at offsets
            // 0 to 16, and SerializeXml writes them in this order.
            DataPointList.Add(new DataPointMy("BusCycleMin", DataAreaType.RD, SystemDataType.INT, 0));
            DataPointList.Add(new DataPointMy("BusCycleCurrent", DataAreaType.RD, SystemDataType.INT, 4));
            DataPointList.Add(new DataPointMy("BusCycleMax", DataAreaType.RD, SystemDataType.INT, 8));
            DataPointList.Add(new DataPointMy("BusError", DataAreaType.RD, SystemDataType.INT, 12));
            DataPointList.Add(new DataPointMy("BusTout", DataAreaType.RD, SystemDataType.INT, 16));
            DataPointList.Add(new DataPointMy("Reserved", DataAreaType.RD, SystemDataType.BOOL, 127));
        }

        #endregion

        #region Overrides

        protected override void LoadConfigViews()
        {
            
        }        

        protected override void LoadDesignViews()
        {
            this.OptionExplorerItems.Clear();
            this.OptionExplorerItems.Add(new OptionExplorerItem("Общие", 0));
            this.OptionExplorerItems.Add(new OptionExplorerItem("Устройства", 1));
            this.OptionExplorerItems.Add(new OptionExplorerItem("Привязка с ТПП", 2));

            this.SelectedOption = this.optionViewsDict[this.OptionExplorerItems[0].ViewId];

            this.OptionExplorerItems[0].IsSelected = true;
        }

        protected override void LoadDebugViews()
        {
            this.OptionExplorerItems.Clear();
            this.OptionExplorerItems.Add(new OptionExplorerItem("Просмотр тегов", 3));

            this.SelectedOption = this.optionViewsDict[this.OptionExplorerItems[0].ViewId];

            this.OptionExplorerItems[0].IsSelected = true;
        }

        #endregion

        #region Методы

        private byte GetMinimumFreeAddress()
        {
            bool isFound = false;

            // Tries candidates 1 to 125 in order and returns the first one that no device uses.
            // Example: devices at 1, 2 and 4 give 3. When all 125 are taken, it returns 0. Each
            // candidate scans every device, so the cost grows with 125 times the device count.
            for (byte i = 1; i < 126; i++)
            {
                foreach (RemoteGW2ViewModel item in this.SlaveDeviceCollection)
                {
                    if (item.Address == i)
                    {
                        isFound = true;
                        break;
                    }
                }

                if (isFound == false)
                {
                    return i;
                }
                else
                {
                    // Reset so that the next candidate starts unmatched.
                    isFound = false;
                }
            }

            return 0;
        }

        public void AddNewRemoteIODeviceCmd(DeviceType deviceType)
        {
            // Values outside the enum are ignored and nothing is created.
            if (Enum.IsDefined(typeof(DeviceType), deviceType) == false)
            {
                return;
            }

            // The remote gateway is registered under the device type's "Remote" sub key; the plain
            // key gives the online-access view model.
            RemoteGW2ViewModel dev = (RemoteGW2ViewModel)DeviceViewModelFactory.Create(deviceType, "Remote");

            // The cast throws InvalidCastException if the factory returns another type. The
            // address is picked before the add, so the scan sees only the devices already present.
            dev.Address = GetMinimumFreeAddress();

            // All three registrations happen together. RemoveRemoteIODeviceCmd undoes each of
            // them.
            this.slaveDeviceCollection.Add(dev);
            this.DataPointSourceList.Add(dev);

            this.ChildItems.Add(dev);
        }

        public void RemoveRemoteIODeviceCmd()
        {
            if (this.SelectedSlaveDevice == null)
            {
                return;
            }

            // With no selection nothing happens. The device is disposed after it leaves the tree
            // but before it leaves the two lists, and those removals match by reference, so the
            // disposed object is still found.
            this.ChildItems.Remove(SelectedSlaveDevice);

            this.SelectedSlaveDevice.Dispose();

            this.slaveDeviceCollection.Remove(this.SelectedSlaveDevice);
            this.DataPointSourceList.Remove(this.SelectedSlaveDevice);
        }

        public override XmlNode SerializeXml(XmlDocument document)
        {
            // Child elements follow a fixed order: ComPortIds, DataPoints, Devices.
            XmlNode comTaskNode = document.CreateElement("ComTask");
            XmlAttribute comTaskNodeAttrName = document.CreateAttribute("Name");
            comTaskNode.Attributes.Append(comTaskNodeAttrName);
            comTaskNodeAttrName.Value = this.Name;

            XmlAttribute comTaskNodeAttrType = document.CreateAttribute("Type");
            comTaskNode.Attributes.Append(comTaskNodeAttrType);
            comTaskNodeAttrType.Value = (Type).ToString();
            
            // сериализуем в xml com порты
            string comPortIds = "";

            // Without a port, ComPortIds is written with empty text.
            if (this.ComPortA != null)
            {
                comPortIds = this.ComPortA.Id.ToString();
            }

            comTaskNode.AppendChild(CreateXmlNode(document, "ComPortIds", comPortIds));

            // сериализуем в xml точки данных
            XmlNode datapointNodes = document.CreateElement("DataPoints");           

            // The container is attached before it is filled. XmlNode children are live, so the
            // points added below still end up in the tree.
            comTaskNode.AppendChild(datapointNodes);

            foreach (DataPointMy dp in this.DataPointList)
            {
                XmlNode datapointNode = document.CreateElement("DataPoint");

                datapointNodes.AppendChild(datapointNode);

                // Area and data types are written as their byte values. A point with no selected
                // tag gets an empty PlcTagAddress.
                datapointNode.AppendChild(CreateXmlNode(document, "AreaType", (byte)dp.AreaType));
                datapointNode.AppendChild(CreateXmlNode(document, "DataType", (byte)dp.DataType));
                datapointNode.AppendChild(CreateXmlNode(document, "AdditionalProperties", dp.AdditionalProperties));
                datapointNode.AppendChild(CreateXmlNode(document, "RelativeOffset", dp.RelativeOffset));

                string tagId = "";

                if (dp.SelectedTag != null)
                {
                    tagId = dp.SelectedTag.Address.ToString();
                }

                datapointNode.AppendChild(CreateXmlNode(document, "PlcTagAddress", tagId));
                
            }

            XmlNode slaveIONodes = document.CreateElement("Devices");
            comTaskNode.AppendChild(slaveIONodes);

            foreach (RemoteGW2ViewModel dev in this.SlaveDeviceCollection)
            {
                // Each device builds its own node, and the nodes are appended in collection order.
                XmlNode slaveIONode = dev.SerializeXml(document);
                slaveIONodes.AppendChild(slaveIONode);
            }

            return comTaskNode;
        }

        #endregion
    }
}
