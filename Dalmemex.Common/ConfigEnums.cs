namespace Dalmemex.Common
{
    public enum RedundancyTypes
    {
        iPSwitchP2P,
        iPSwitchNotP2P
    }

    /// <summary>
    /// Task codes of the CPU2 IP tasks, stored as uint in the CPU2 config.
    /// </summary>
    public enum IPTasksType : uint
    {
        MODBUS_TCP = 1,
        RedundantMODBUSTCP = 2,
        RedundantMODBUSTCP_SCADA = 3
    }

    /// <summary>
    /// File type byte of a Cross500 file header.
    /// </summary>
    public enum Cross500FileType : byte
    {
        ComTask = 1
    }

    public static class Enums
    {
        public enum OnlineStatusValue
        {
            Online = 0,
            Offline = 2
        }
    }

    /// <summary>
    /// How the configurator reaches a device. The upper-case names are the same connections as
    /// the view's templates name them: ZBUS the ZBus line, S7 the PLC search that Serial runs,
    /// MODULE the Modbus RTU sweep of modules, HOST_COM a host on a serial line (ModbusASCII runs
    /// the host rescan), HOST_UDP a host over Ethernet.
    /// </summary>
    public enum ConnectionType
    {
        ZBus = 0,
        ZBUS = ZBus,
        Serial = 1,
        S7 = Serial,
        ModbusRTU = 2,
        MODULE = ModbusRTU,
        ModbusASCII = 3,
        HOST_COM = ModbusASCII,
        Ethernet = 4,
        HOST_UDP = Ethernet
    }

    /// <summary>
    /// Data type code of a data point, stored as one byte.
    /// </summary>
    public enum SystemDataType : byte
    {
        BOOL = 1,
        INT = 2,
        UINT16 = 3,
        FLOAT = 4,
        SignedLEInt16 = 5,
        UnsignedLEInt32 = 6,
        Single = 7,
        TypeBinary = 8
    }
}
