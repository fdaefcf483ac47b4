/*
 * Base view model for a configurable device. It keeps the device type, online status, bus address
 * and configuration id, notifying on changes to the last three. It declares the device operations
 * (reading and writing configuration, connecting, serialising) as virtual members that throw
 * NotImplementedException until a device type overrides them. SerializeDeviceXml builds the shared
 * XML device node from Name, Type, the Serialize output and Address, so any subclass that calls it
 * must override Serialize.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using System.Xml;
using Dalmemex.Common;
using Dalmemex.Common.IEC60870;
using Dalmemex.Configurator.Common;

namespace Dalmemex.Configurator.Devices.Common
{
    public abstract class DeviceBaseViewModel : CfgViewModelBase, IDevice
    {
        /// <summary>
        /// This field is protected so derived devices set it directly. Type has no setter and
        /// raises no change notification.
        /// </summary>
        protected DeviceType type;

        /// <summary>
        /// Holds the int value of OnlineStatusValue and starts at Offline.
        /// </summary>
        private int onlineStatus = (int)Enums.OnlineStatusValue.Offline;
        /// <summary>
        /// Defaults to 1, the lowest value allowed by the Range attribute on Address.
        /// </summary>
        private byte address = 1;

        private uint configId;

        public DeviceType Type
        {
            get
            {
                return this.type;
            }
        }

        /// <summary>
        /// Положение устройства в сети
        /// </summary>
        public int OnlineStatus
        {
            get
            {
                return this.onlineStatus;
            }
            set
            {
                Set(ref onlineStatus, value);
            }
        }

        /// <summary>
        /// Адрес устройства в сети
        /// </summary>
        [Range(1, 239, ErrorMessage = "Доступные значения от 1 до 239")]
        public byte Address
        {
            get { return this.address; }
            // Range is only metadata for validation, so this setter stores any byte, including 0
            // or values from 240 to 255.
            set { Set(ref address, value); }
        }

        public uint ConfigId
        {
            get
            {
                return this.configId;
            }

            protected set
            {
                this.Set(ref this.configId, value);
            }
        }

        protected DeviceBaseViewModel()
        {
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each default body throws, so calling an operation that a device type has not overridden
        /// fails at run time instead of returning false.
        /// </summary>
        public virtual bool ReadData()
        {
            throw new NotImplementedException();
        }

        public virtual bool Build()
        {
            throw new NotImplementedException();
        }

        public virtual bool SaveConfig(string path)
        {
            throw new NotImplementedException();
        }

        public virtual void LoadConfig(string path)
        {
            throw new NotImplementedException();
        }

        public virtual bool Connect(IConnection connection)
        {
            throw new NotImplementedException();
        }

        public virtual void Disconnect()
        {
            throw new NotImplementedException();
        }

        public virtual bool ReadConfigFromDevice(IConnection connection)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Because the method is async, the exception is captured in the returned task and surfaces
        /// when the task is awaited, not at the call itself.
        /// </summary>
        public async virtual Task<bool> ReadConfigFromDeviceAsync(IConnection connection)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// One overload writes from a path to configuration files, and the overload below writes
        /// over a live connection.
        /// </summary>
        public virtual bool WriteConfigToDevice(string pathCfgFiles)
        {
            throw new NotImplementedException();
        }

        public virtual byte[] GetData()
        {
            throw new NotImplementedException();
        }

        public virtual void SetData(byte[] data)
        {
            throw new NotImplementedException();
        }

        public virtual bool WriteConfigToDevice(IConnection connection)
        {
            throw new NotImplementedException();
        }

        public virtual byte[] Serialize()
        {
            throw new NotImplementedException();
        }

        public virtual void Deserialize(byte[] data)
        {
            throw new NotImplementedException();
        }

        public virtual XmlNode SerializeXml(XmlDocument document)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The project's device node for a device held by a com task: name, type, the binary
        /// configuration as Serialize writes it, and the bus address.
        /// </summary>
        protected XmlNode SerializeDeviceXml(XmlDocument document)
        {
            XmlNode deviceNode = document.CreateElement("Device");

            XmlAttribute nameAtr = document.CreateAttribute("Name");
            deviceNode.Attributes.Append(nameAtr);
            nameAtr.Value = this.Name;

            XmlAttribute typeAtr = document.CreateAttribute("Type");
            deviceNode.Attributes.Append(typeAtr);
            typeAtr.Value = this.Type.ToString();

            XmlNode configNode = document.CreateElement("Config");
            deviceNode.AppendChild(configNode);
            // This line calls Serialize, so on the base implementation this method throws. The
            // binary configuration is stored as Base64 text.
            configNode.AppendChild(CreateXmlNode(document, "Binary", Convert.ToBase64String(Serialize())));
            configNode.AppendChild(CreateXmlNode(document, "Address", Address));

            return deviceNode;
        }

        /// <summary>
        /// Throws unless a device that holds slave devices overrides it.
        /// </summary>
        public virtual void RemoveSlaveDevice(IDevice slaveDevice)
        {
            throw new NotImplementedException();
        }
    }
}
