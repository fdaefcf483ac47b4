/*
 * A device the configurator connects to through an IConnection, reading and writing its
 * configuration and serializing it to bytes or XML. Configuration can go either to the device over
 * a connection or to files under a path, and the device is disposable.
 */
using System;
using System.Xml;
using Dalmemex.Configurator.Common;

using Dalmemex.Common;

using Dalmemex.Configurator.Devices.Common.ComTask;

namespace Dalmemex.Configurator.Devices.Common
{
    public interface IDevice : IDisposable
    {
        string Name { get; set; }
        Dalmemex.Common.DeviceType Type { get; }
        int OnlineStatus { get; set; }

        bool Connect(IConnection connection);
        void Disconnect();

        byte Address { get; set; }
        
        // first reads the whole device and then reads config
        bool ReadData(); 
        bool ReadConfigFromDevice(IConnection connection);
        bool WriteConfigToDevice(IConnection connection);
        bool WriteConfigToDevice(string pathCfgFiles);

        byte[] Serialize();
        XmlNode SerializeXml(XmlDocument document);
        void Deserialize(byte[] data);

        void RemoveSlaveDevice(IDevice device);

    }
}
