/*
 * Three-byte unpadded record holding an address, a port and a deactivation byte, in that order.
 */
using System;
using System.Runtime.InteropServices;

namespace Dalmemex.Configurator.Devices.GW2
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct GWMbSlaveConfig
    {
        public Byte Address;
        public Byte Port;
        public Byte Deactivated;
    }
}
