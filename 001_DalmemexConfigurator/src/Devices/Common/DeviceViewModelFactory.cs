using System;
using Caliburn.Micro;
using Dalmemex.Common;
using Dalmemex.Configurator.Core;

namespace Dalmemex.Configurator.Devices.Common
{
    /// <summary>
    /// Создание ВМ устройств
    /// </summary>
    public static class DeviceViewModelFactory
    {
        private const string kDevTag = "DeviceType_";

        /// <summary>
        /// Resolves a device view model from the container by its type key, plus the sub key it was
        /// registered with. Throws ArgumentException if nothing is registered for that key.
        /// </summary>
        public static IDevice Create(DeviceType type, string addKey = "")
        {
            string key = GetKey(type) + addKey;

            if (!ShellBootstrapper.Container.HasHandler(typeof(IDevice), key))
            {
                throw new ArgumentException("Неподдерживаемый тип устройства", nameof(type));
            }

            return ShellBootstrapper.Container.GetInstance<IDevice>(key);
        }

        public static IDevice Create(DeviceType type, byte[] config)
        {
            // Deserialize is called on the new instance, so every supported type must override it.
            IDevice device = Create(type);
            device.Deserialize(config);
            return device;
        }

        /// <summary>
        /// A non-empty addKey makes a separate key that Create(type) never looks up. The first
        /// registration for a key wins and later ones are ignored.
        /// </summary>
        public static void AddSupportedDevice<T>(DeviceType type, string addKey = "")
        {
            string key = GetKey(type) + addKey;

            if (ShellBootstrapper.Container.HasHandler(typeof(IDevice), key))
            {
                return;
            }
            // Registered per request, so each Create call returns a new instance.
            ShellBootstrapper.Container.RegisterPerRequest(typeof(IDevice), key, typeof(T));
        }

        private static string GetKey(DeviceType type)
        {
            // The key is the prefix plus the enum name. For example, a member named CPU2 gives the
            // key DeviceType_CPU2.
            return String.Concat(kDevTag, type.ToString());
        }
    }
}
