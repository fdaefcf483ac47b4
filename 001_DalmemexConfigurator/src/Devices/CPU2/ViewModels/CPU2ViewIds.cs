using Dalmemex.Configurator.Core;

namespace Dalmemex.Configurator.Devices.CPU2.ViewModels
{
    /// <summary>
    /// Option view ids of the CPU2 online-access mode. The three id sets share one view table, so
    /// their values do not overlap; General (0) is the fallback view.
    /// </summary>
    internal enum ConfigViewsId
    {
        General = 0,
        DateTime = 1,
        Ethernet = 2,
        Redundancy = 3,
        PlcProgMgmt = 4,
        Diagnostics = 5,
        FactoryReset = 6,
        FirmwareUpdate = 7
    }

    internal enum DesignViewsId
    {
        General = 8,
        DateTime = 9,
        Ethernet = 10,
        Redundancy = 11
    }

    internal enum DebugViewsId
    {
        Ethernet = 12,
        Redundancy = 13,
        PlcProgMgmt = 14,
        Diagnostics = 15
    }

    /// <summary>
    /// Keys of the mode view table, which is keyed by ConfiguratorMode.
    /// </summary>
    internal enum ShellViewMode
    {
        Config = ConfiguratorMode.OnlineAccess,
        Design = ConfiguratorMode.Design,
        Debug = ConfiguratorMode.Debug
    }
}
