/*
 * Byte codes: index access rights, where ReadWrite combines Read and Write, slot-service
 * sub-commands passed in master command parameters, and GAP states.
 */
namespace Dalmemex.ZBUS
{
    public enum IndexAccess : byte
    {
        Read = 1,
        Write = 2,
        ReadWrite = Read | Write,
    }
    public enum SlotServiceCmd : byte
    {
        None = 0x00,
        Init = 0x01,
        Abort = 0x02,
        Read = 0x03,
        Write = 0x04,
    }

    public enum GAPState : byte
    {
        Slave = 0x00,
        MasterNotReady = 0x01,
        Unused = 0x02,
    }
}
