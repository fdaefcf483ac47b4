/*
 * Exception types for an unreachable device, a config that cannot be read as stored, and a config
 * version the code does not handle; each carries only a message.
 */
using System;

namespace Dalmemex.Common
{
    public class DeviceNotAvailableException : Exception
    {
        /// <summary>
        /// The parameterless form uses a fixed default message.
        /// </summary>
        public DeviceNotAvailableException()
            : base("Устройство недоступно")
        {
        }

        public DeviceNotAvailableException(string message)
            : base(message)
        {
        }
    }

    public class BrokenConfigException : Exception
    {
        public BrokenConfigException(string message)
            : base(message)
        {
        }
    }

    public class NotSupportedConfigVersionException : Exception
    {
        public NotSupportedConfigVersionException(string message)
            : base(message)
        {
        }
    }
}
