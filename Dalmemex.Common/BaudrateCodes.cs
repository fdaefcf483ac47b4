/*
 * Maps one-byte baud rate codes to bit rates. Codes 0 to 14 are serial rates. Codes 16 to 19
 * repeat four of those speeds as ZBus line codes. Code 15 has no name.
 */
using System;

namespace Dalmemex.Common
{
    /// <summary>
    /// Baud rate codes as stored in one byte of the port configs.
    /// </summary>
    public enum BaudrateCodes : byte
    {
        Bps2400 = 0,
        Bps2880 = 1,
        Bps4800 = 2,
        Bps7200 = 3,
        Bps9600 = 4,
        Bps14400 = 5,
        Bps19200 = 6,
        Bps28800 = 7,
        Bps38400 = 8,
        Bps57600 = 9,
        /// <summary>
        /// This alias shares value 9, so the Bps57600 case covers it; giving the alias its own case
        /// would not compile.
        /// </summary>
        BR57600 = Bps57600,
        Bps76800 = 10,
        Bps115200 = 11,
        Bps230400 = 12,
        BR230400 = Bps230400,
        Bps460800 = 13,
        Bps1Mbps = 14,
        /// <summary>
        /// Because 15 is skipped, a byte 15 cast to this enum is a value that ToBaudrate rejects.
        /// </summary>
        Zbus9600 = 16,
        Zbus57600 = 17,
        Zbus115200 = 18,
        Zbus1Mbps = 19
    }

    public static class BaudrateCodesHelper
    {
        /// <summary>
        /// Baud rate in bit/s.
        /// </summary>
        public static int ToBaudrate(this BaudrateCodes code)
        {
            // Example: Zbus57600 (17) returns 57600, the same as Bps57600 (9). The code tells the
            // kind of line apart, not the speed.
            switch (code)
            {
                case BaudrateCodes.Bps2400: return 2400;
                case BaudrateCodes.Bps2880: return 2880;
                case BaudrateCodes.Bps4800: return 4800;
                case BaudrateCodes.Bps7200: return 7200;
                case BaudrateCodes.Bps9600: return 9600;
                case BaudrateCodes.Bps14400: return 14400;
                case BaudrateCodes.Bps19200: return 19200;
                case BaudrateCodes.Bps28800: return 28800;
                case BaudrateCodes.Bps38400: return 38400;
                case BaudrateCodes.Bps57600: return 57600;
                case BaudrateCodes.Bps76800: return 76800;
                case BaudrateCodes.Bps115200: return 115200;
                case BaudrateCodes.Bps230400: return 230400;
                case BaudrateCodes.Bps460800: return 460800;
                case BaudrateCodes.Bps1Mbps: return 1000000;
                case BaudrateCodes.Zbus9600: return 9600;
                case BaudrateCodes.Zbus57600: return 57600;
                case BaudrateCodes.Zbus115200: return 115200;
                case BaudrateCodes.Zbus1Mbps: return 1000000;
                // Any unnamed byte, such as 15 or anything from 20 to 255 read from a config, ends
                // here.
                default: throw new ArgumentOutOfRangeException("code");
            }
        }
    }
}
