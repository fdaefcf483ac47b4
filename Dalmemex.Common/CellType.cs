namespace Dalmemex.Common
{
    /// <summary>
    /// Cell type byte of a cellular IO device. The high bits tell the kind of cell
    /// (0x10 analog input, 0x20 discrete input, 0x40 discrete output, 0x80 analog output,
    /// 0x30 frequency input), the low bits the variant. The short names used by TADIO3 are the
    /// same cells: DI5 is the DI2 cell and DO6 the DO2 cell under their TADIO3 names.
    /// </summary>
    public enum CellType : byte
    {
        CELL_TYPE_EMPTY = 0x00,
        Undefined = CELL_TYPE_EMPTY,
        CELL_TYPE_AI4 = 0x11,
        AI4 = CELL_TYPE_AI4,
        CELL_TYPE_AI4_v2 = 0x12,
        CELL_TYPE_AI2 = 0x13,
        AI2 = CELL_TYPE_AI2,
        CELL_TYPE_AI3 = 0x14,
        AI3 = CELL_TYPE_AI3,
        CELL_TYPE_AI8 = 0x15,
        CELL_TYPE_AI8_v2 = 0x16,
        CELL_TYPE_T8 = 0x17,
        CELL_TYPE_R8 = 0x18,
        TR8 = CELL_TYPE_R8,
        CELL_TYPE_DI2 = 0x21,
        DI5 = CELL_TYPE_DI2,
        CELL_TYPE_DI8 = 0x22,
        CELL_TYPE_FI3 = 0x31,
        FI3 = CELL_TYPE_FI3,
        CELL_TYPE_DO2 = 0x41,
        DO6 = CELL_TYPE_DO2,
        CELL_TYPE_DO8 = 0x42,
        CELL_TYPE_DO0 = 0x43,
        CELL_TYPE_AO4 = 0x81,
        AO4 = CELL_TYPE_AO4
    }
}
