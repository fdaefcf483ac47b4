namespace Dalmemex.Configurator.Devices.TADIO3
{
    /// <summary>
    /// Option view ids of the DI32/DO32 modules. The three id sets share one view table, so their
    /// values do not overlap; Config General (0) is the fallback view.
    /// </summary>
    internal enum TADIO3ConfigOptionType
    {
        General = 0,
        Channels = 1,
        Diagnostic = 2,
        Functions = 3
    }

    internal enum TADIO3DesignOptionType
    {
        General = 4,
        Channels = 5
    }

    internal enum TADIO3DebugOptionType
    {
        Channels = 6,
        Diagnostic = 7
    }

    /// <summary>
    /// Option view ids of the AI16 module.
    /// </summary>
    internal enum OptionView
    {
        CONFIG_GENERAL = 0,
        CONFIG_CHANNELS = 1,
        CONFIG_DIAGNOSTICS = 2,
        CONFIG_CALIBRATION = 3,
        CONFIG_FACTORYRESET = 4,
        DESIGN_GENERAL = 5,
        DESIGN_CHANNELS = 6,
        DEBUGGING_CHANNELS = 7,
        DEBUGGING_DIAGNOSTICS = 8
    }
}
