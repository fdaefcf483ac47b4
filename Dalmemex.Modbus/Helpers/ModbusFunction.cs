namespace Dalmemex.Modbus.Helpers
{
    /// <summary>
    /// Pending command of a gateway slave (ModbusDeviceViewModel.ExecCmdType).
    /// </summary>
    public enum ModbusFunction
    {
        WriteResetStat = 1,
        WriteResetCount = 2,
        WriteResetCountPart = 3,
        WriteResetPos = 26,
        WriteDevDeactivated = 0xF0
    }

    /// <summary>
    /// Command words a gateway takes by FC06: the reset commands at (slave &lt;&lt; 8) | 0x41 (DIR_RESET_POS
    /// carries the position in its low byte), the activation word at (slave &lt;&lt; 8).
    /// </summary>
    public static class ModBusAddress
    {
        public const ushort DIR_RESET_STAT = 0x0100;
        public const ushort DIR_RESET_COUNT = 0x0200;
        public const ushort DIR_RESET_COUNT_PART = 0x0300;
        public const ushort DIR_RESET_POS = 0x1A00;
        public const ushort ACTIVATED_DEVICE = 0x0000;
        public const ushort DEACTIVATED_DEVICE = 0x0001;
    }

    /// <summary>
    /// High byte of a gateway slave status word.
    /// </summary>
    public enum DevDeactivated : byte
    {
        ACTIVATED_DEVICE = 0
    }
}
