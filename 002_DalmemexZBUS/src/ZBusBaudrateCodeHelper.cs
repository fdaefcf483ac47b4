using System.Collections.Generic;

namespace Dalmemex.ZBUS
{
    /// <summary>
    /// Преобразование кода скорости обмена в скорость и её строковое представление.
    /// </summary>
    public class ZBusBaudrateCodeHelper
    {
        static readonly Dictionary<ZBusBaudrateCode, string> brCodeStringDict = new Dictionary<ZBusBaudrateCode, string>()
        {
            { ZBusBaudrateCode.BR9600,   "9600"},
            { ZBusBaudrateCode.BR19200,  "19200"},
            { ZBusBaudrateCode.BR57600,  "57600"},
            { ZBusBaudrateCode.BR115200, "115200"},
            { ZBusBaudrateCode.BR230400, "230400"},
            { ZBusBaudrateCode.BR500000, "500000"},
            { ZBusBaudrateCode.BR1000000,"1000000"},
            { ZBusBaudrateCode.BR2000000,"2000000"},
        };

        static readonly Dictionary<ZBusBaudrateCode, int> brCodeBrDict = new Dictionary<ZBusBaudrateCode, int>()
        {
            { ZBusBaudrateCode.BR9600,    9600},
            { ZBusBaudrateCode.BR19200,   19200},
            { ZBusBaudrateCode.BR57600,   57600},
            { ZBusBaudrateCode.BR115200,  115200},
            { ZBusBaudrateCode.BR230400,  230400},
            { ZBusBaudrateCode.BR500000,  500000},
            { ZBusBaudrateCode.BR1000000, 1000000},
            { ZBusBaudrateCode.BR2000000, 2000000},
        };

        /// <summary>
        /// To the string
        /// </summary>
        public static string ToString(ZBusBaudrateCode d)
        {
            // An undefined code, such as a cast integer, falls back to 9600 instead of throwing
            // KeyNotFoundException.
            if (System.Enum.IsDefined(typeof(ZBusBaudrateCode), d))
            {
                return brCodeStringDict[d];
            }
            else
            {
                return brCodeStringDict[ZBusBaudrateCode.BR9600];
            }
        }

        /// <summary>
        /// To the baudrate
        /// </summary>
        public static int ToBaudrate(ZBusBaudrateCode d)
        {
            // An undefined code returns 9600 baud. The two dictionaries must list the same keys,
            // or a defined code with no entry will throw.
            if (System.Enum.IsDefined(typeof(ZBusBaudrateCode), d))
            {
                return brCodeBrDict[d];
            }
            else
            {
                return brCodeBrDict[ZBusBaudrateCode.BR9600];
            }
        }
    }
}
