/*
 * Gives typed access to the connection settings over the string-keyed store of
 * ApplicationSettingsBase. Each getter casts the stored object back to the property's type, and
 * each setter stores the value under the same key. Changes stay in memory until Save is called on
 * the settings object.
 */
using System.Collections.Generic;
using System.Configuration;
using Dalmemex.Common;
using Dalmemex.Configurator.Devices.Common;

namespace Dalmemex.Configurator.Properties
{
    /// <summary>
    /// Connection dialog settings, kept in the user's settings file between runs.
    /// </summary>
    internal sealed class Connection : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that calls from several threads are serialized; the
        /// whole program shares this one object.
        /// </summary>
        public static Connection Default { get; } = (Connection)Synchronized(new Connection());

        /// <summary>
        /// The indexer key must equal the property name, because the setting is registered under
        /// that name; any other key throws SettingsPropertyNotFoundException.
        /// </summary>
        [UserScopedSetting]
        public ConnectionType Type
        {
            get { return (ConnectionType)this["Type"]; }
            set { this["Type"] = value; }
        }

        [UserScopedSetting]
        public string SelectedSerialPortName
        {
            get { return (string)this["SelectedSerialPortName"]; }
            set { this["SelectedSerialPortName"] = value; }
        }

        [UserScopedSetting]
        public BaudrateCodes BaudrateCode
        {
            get { return (BaudrateCodes)this["BaudrateCode"]; }
            set { this["BaudrateCode"] = value; }
        }

        [UserScopedSetting]
        public bool IsOneSlave
        {
            get { return (bool)this["IsOneSlave"]; }
            set { this["IsOneSlave"] = value; }
        }

        /// <summary>
        /// With no saved value the string "1000" is converted to the ushort 1000.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("1000")]
        public ushort Timeout
        {
            get { return (ushort)this["Timeout"]; }
            set { this["Timeout"] = value; }
        }

        [UserScopedSetting]
        public string Argument
        {
            get { return (string)this["Argument"]; }
            set { this["Argument"] = value; }
        }

        /// <summary>
        /// The default 502 is the well-known Modbus/TCP port number.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("502")]
        public ushort UdpPort
        {
            get { return (ushort)this["UdpPort"]; }
            set { this["UdpPort"] = value; }
        }

        /// <summary>
        /// Defaults to the loopback address, so a first connection goes to the local machine.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("127.0.0.1")]
        public string IPAddress
        {
            get { return (string)this["IPAddress"]; }
            set { this["IPAddress"] = value; }
        }

        /// <summary>
        /// This setting has no default, so on a first run the getter can return null, and callers
        /// must allow for that.
        /// </summary>
        [UserScopedSetting]
        public List<OnlineAccessableDevice> RecentDeviceCollection
        {
            get { return (List<OnlineAccessableDevice>)this["RecentDeviceCollection"]; }
            set { this["RecentDeviceCollection"] = value; }
        }
    }
}
