/*
 * Describes a device reachable online by its type, its bus address and whether access goes through
 * a host. It also keeps one static, process-wide list of device types that both IsSupported
 * overloads check against. Add skips enum values that are not defined, as well as types already in
 * the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalmemex.Common;

namespace Dalmemex.Configurator.Devices.Common
{
    public class OnlineAccessableDevice
    {
        /// <summary>
        /// Shared by every instance. The shown code only ever adds to this list.
        /// </summary>
        private static List<DeviceType> deviceTypeCollection = new List<DeviceType>();

        public DeviceType Type { get; set; }

        public byte Address { get; set; }

        public bool OverHost { get; set; }

        // For the XML serialiser of the recent-device setting.
        public OnlineAccessableDevice() { }

        public OnlineAccessableDevice(DeviceType type, byte address, bool overHost)
        {
            this.Type = type;
            this.Address = address;
            this.OverHost = overHost;
        }

        public static bool IsSupported(OnlineAccessableDevice device)
        {
            // The device argument must not be null, because its Type is read directly.
            return deviceTypeCollection.Contains(device.Type);
        }

        public static void Add(DeviceType type)
        {
            if (!Enum.IsDefined(typeof(DeviceType), type))
            {
                return;
            }

            if (deviceTypeCollection.Contains(type))
            {
                return;
            }
            deviceTypeCollection.Add(type);
        }

        public static bool IsSupported(DeviceType type)
        {
            return deviceTypeCollection.Contains(type);
        }
    }
}
