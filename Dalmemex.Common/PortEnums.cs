namespace Dalmemex.Common
{
    // Serial line settings of a user-defined port task, packed into the CPU2 config word:
    // data bits in bits 0-1, parity in bits 2-4, stop bits in bits 5-6, handshake in bits 7-8.

    public enum DataBits : byte
    {
        Five = 0,
        Six = 1,
        Seven = 2,
        Eight = 3
    }

    public enum Parity : byte
    {
        None = 0,
        Odd = 1,
        Even = 2,
        Mark = 3,
        Space = 4
    }

    public enum StopBits : byte
    {
        One = 0,
        OnePointFive = 1,
        Two = 2
    }

    public enum Handshake : byte
    {
        None = 0,
        XOnXOff = 1,
        RequestToSend = 2
    }

    public enum ComPortType
    {
        Serial,
        Ethernet
    }
}
