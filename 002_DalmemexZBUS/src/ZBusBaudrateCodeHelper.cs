/*
 * Maps a baud-rate code to its numeric rate and to the same rate as text, using two tables keyed
 * by the same codes. A value that matches no enum member falls back to the 9600 entry.
 */
using System.Collections.Generic;

namespace Dalmemex.ZBUS
{
    /// <summary>
    /// Преобразование кода скорости обмена в скорость и её строковое представление.
    /// </summary>
    public class ZBusBaudrateCodeHelper
    {
        /// <summary>
        /// Both tables must list the same codes, because a defined code missing from either one
        /// makes its indexer throw KeyNotFoundException.
        /// </summary>
        static readonly Dictionary<ZBusBaudrateCode, string> brCodeStringDict = new Dictionary<ZBusBaudrateCode, string>()
        {
            { ZBusBaudrateCode.k9_6,   "9600"},
            { ZBusBaudrateCode.k19_2,  "19200"},
            { ZBusBaudrateCode.k57_6,  "57600"},
            { ZBusBaudrateCode.k115_2, "115200"},
            { ZBusBaudrateCode.k230_4, "230400"},
            { ZBusBaudrateCode.k500, "500000"},
            { ZBusBaudrateCode.m1,"1000000"},
            { ZBusBaudrateCode.m2,"2000000"},
        };

        static readonly Dictionary<ZBusBaudrateCode, int> brCodeBrDict = new Dictionary<ZBusBaudrateCode, int>()
        {
            { ZBusBaudrateCode.k9_6,    9600},
            { ZBusBaudrateCode.k19_2,   19200},
            { ZBusBaudrateCode.k57_6,   57600},
            { ZBusBaudrateCode.k115_2,  115200},
            { ZBusBaudrateCode.k230_4,  230400},
            { ZBusBaudrateCode.k500,  500000},
            { ZBusBaudrateCode.m1, 1000000},
            { ZBusBaudrateCode.m2, 2000000},
        };

        /// <summary>
        /// To the string
        /// </summary>
        public static string ToString(ZBusBaudrateCode code)
        {
            // An integer cast to the enum that matches no member fails this check, so it gets
            // "9600" instead of a failed lookup.
            if (System.Enum.IsDefined(typeof(ZBusBaudrateCode), code))
            {
                return brCodeStringDict[code];
            }
            else
            {
                return brCodeStringDict[ZBusBaudrateCode.k9_6];
            }
        }

        /// <summary>
        /// To the baudrate
        /// </summary>
        public static int ToBaudrate(ZBusBaudrateCode code)
        {
            // Uses the same fallback as ToString, so an undefined code yields 9600.
            if (System.Enum.IsDefined(typeof(ZBusBaudrateCode), code))
            {
                return brCodeBrDict[code];
            }
            else
            {
                return brCodeBrDict[ZBusBaudrateCode.k9_6];
            }
        }
    }
}
