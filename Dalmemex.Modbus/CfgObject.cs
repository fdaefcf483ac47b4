namespace Dalmemex.Modbus
{
    /// <summary>
    /// Module configuration objects of the CLP2 services.
    /// </summary>
    public static class CfgObject
    {
        /// <summary>
        /// Command byte that starts a SetCalibr payload of an AI16 module: [command][channel][0 = zero point | 1 = full scale].
        /// </summary>
        public enum CalibrCmd : byte
        {
            ZEROIZE = 0x01
        }
    }
}
