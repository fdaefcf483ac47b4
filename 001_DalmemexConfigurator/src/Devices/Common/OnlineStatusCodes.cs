namespace Dalmemex.Configurator.Devices.Common
{
    // Online status codes of the device view models (OnlineStatus is an int): 0 shows green,
    // 1 orange, 2 red, as OnlineToColorConverter maps them.

    internal static class OnlineState
    {
        public const int Online = 0;
        public const int Offline = 2;
    }

    internal static class OnlineStatusCode
    {
        public const int Ok = 0;
        public const int Alert = 1;
    }

    internal static class DeviceOnlineStatus
    {
        public const int Normal = 0;
        public const int Warning = 1;
    }

    internal enum DeviceStatus
    {
        StatusOnline = 0,
        NoAnswer = 2
    }

    /// <summary>
    /// Link state of a gateway's Modbus slave.
    /// </summary>
    internal static class RegisterSourceType
    {
        public const int Ok = 0;
        public const int Timeout = 2;
    }

    /// <summary>
    /// State of a pending gateway slave command.
    /// </summary>
    internal enum DevCmdStatus
    {
        NoExecuted = 0
    }

    /// <summary>
    /// Data type codes of a register. A register made by a group carries the group's function code
    /// (1 coils, 2 discrete inputs, 3 holding, 4 input registers).
    /// </summary>
    public enum PropertyType : byte
    {
        Binary = 0,
        Coil = 1,
        Discrete = 2,
        Integer16 = 3,
        Integer32 = 4,
        Float = 5
    }

    /// <summary>
    /// Flags byte of a module configuration header.
    /// </summary>
    internal enum CPChannelConfig : byte
    {
        Common4Channels = 0x04,
        UseSpecCfg = 0x08
    }
}
