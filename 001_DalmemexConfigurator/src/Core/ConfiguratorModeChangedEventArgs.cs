/*
 * Event data that carries the configurator mode switched to, fixed when the object is constructed.
 */
using System;

namespace Dalmemex.Configurator.Core
{
    public class ConfiguratorModeChangedEventArgs : EventArgs
    {
        public ConfiguratorMode Mode { get; private set; }

        public ConfiguratorModeChangedEventArgs(ConfiguratorMode mode)
        {
            Mode = mode;
        }
    }
}
