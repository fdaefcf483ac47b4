/*
 * The 36-byte ComTaskCfgHeader comes first, then the master settings; the trailing count is one
 * byte, so at most 255 slave configurations.
 */
using System.Runtime.InteropServices;
using Dalmemex.ZBUS.Device;

namespace Dalmemex.Configurator.Devices.Common.ComTask
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ComTaskZBusMasterCfg
    {
        public ComTaskCfgHeader Header;
        public ZBusMasterCfg MasterCfg;
        public byte NumOfSlaveCfgs;
    }
}
