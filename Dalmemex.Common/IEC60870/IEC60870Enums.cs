namespace Dalmemex.Common.IEC60870
{
    /// <summary>
    /// IEC 60870-5-101/104 type identifications. The B-names are the TADIO3 channel codes of the
    /// same types.
    /// </summary>
    public enum IEC60870DataType : byte
    {
        BUNDEF = 0,
        SinglePointInformation = 1,
        BSPI = SinglePointInformation,
        BDPI = 3,
        BME = 11,
        MeasuredValueShortFloatingPointNumber = 13,
        BFE = MeasuredValueShortFloatingPointNumber,
        AccumulatedPulseValues = 15,
        BITI = AccumulatedPulseValues,
        SingleCommand = 45,
        BSCO = SingleCommand,
        BDCO = 46
    }

    /// <summary>
    /// Where a data point comes from; packed into the high half of a data point Id.
    /// </summary>
    public enum DataSourceType
    {
        Register = 1
    }
}
