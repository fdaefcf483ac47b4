/*
 * Two measurement modes for a channel: voltage or current, and resistance.
 */
using Dalmemex.Configurator.Common;

namespace Dalmemex.Configurator.Devices.TADIO3.Channels
{
    internal enum ChannelAIMeasType
    {
        VoltageCurrent,
        Resistance
    }
}
