namespace Dalmemex.Common
{
    /// <summary>
    /// 16-bit device-type codes as the devices report them. The high byte is the device family
    /// (the version byte of GetID/GetVer); the low byte tells members of a family apart and is
    /// the low byte of the Type word at the start of a module's own config block.
    /// CPU2 reports its type in one byte (51, the host that has modules behind it).
    /// </summary>
    public enum DeviceType : ushort
    {
        None = 0x0000,
        CPU2 = 0x0033,
        SER_WL1 = 0x3401,
        // Family 60: relay modules.
        kDeviceTypeO4DO08R1 = 0x3C00,
        kDeviceTypeO6DO12R1 = 0x3C01,
        kDeviceTypeR24A8 = 0x3C02,
        kDeviceTypeR28A8 = 0x3C03,
        GW2 = 0x5000,
        Gw2 = GW2,
        PND_X396 = 0x6400,
        // Family 120: TADIO3 modules; the low byte comes from the module config.
        TADIO3 = 0x7801,
        TADIO3AI16 = 0x7802,
        TADIO3DI32 = 0x7803,
        TADIO3DO32 = 0x7804,
        // ZBus idents (diag bytes 5 and 6).
        TADIO3V2_AI16 = 0x8101,
        TADIO3V2_DI32 = 0x8102,
        TADIO3V2_DO32 = 0x8103,
        ZBusSlaveDiscr = 0x8201,
        ZBusSlaveAnalog = 0x8202,
        ZBusSlaveAnalogDiscr = 0x8203,
        ZBusSlaveCounter = 0x8204,
        Unknown = 0xFFFF
    }

    public static class DeviceTypeHelper
    {
        /// <summary>
        /// Display name of a device type, as the device's own view model names it.
        /// </summary>
        public static string ToString(DeviceType type)
        {
            switch (type)
            {
                case DeviceType.CPU2: return "БЦП2";
                case DeviceType.GW2: return "БШ-2";
                case DeviceType.TADIO3AI16: return "TADIO3-AI16";
                case DeviceType.TADIO3DI32: return "TADIO3-DI32";
                case DeviceType.TADIO3DO32: return "TADIO3-DO32";
                case DeviceType.TADIO3V2_AI16: return "T-AI16";
                case DeviceType.TADIO3V2_DI32: return "T-DI32";
                case DeviceType.TADIO3V2_DO32: return "T-DO32";
                case DeviceType.SER_WL1: return "SER-WL1";
                default: return type.ToString();
            }
        }
    }
}
