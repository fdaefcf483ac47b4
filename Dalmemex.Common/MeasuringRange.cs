/*
 * Defines the byte codes of analog signal ranges and maps each code to its physical span through
 * GetRange. The span comes back as a one-row, two-column array of floats, lowest-percent value
 * first. Codes that share a span share a case. Any code not listed in the switch, which includes
 * the thermocouple and resistance thermometer codes, ends in ArgumentOutOfRangeException rather
 * than a result.
 */
using System;

namespace Dalmemex.Common
{
    /// <summary>
    /// Signal range codes of analog channels, stored as one byte in the module configs.
    /// </summary>
    public enum MeasuringRange : byte
    {
        // AI4 / AI8 cells
        AI_4_20mA = 0,
        AI_0_5V = 1,
        AI_0_10V = 2,
        AI_0_20mA = 3,
        AI_1_10V = 4,
        AI_0_1V = 5,
        Ro_Pt_3p9851_m50_p100 = 6,
        AI_0_10mA = 7,
        Al_C = 8,
        Al_J = 9,
        Al_K = 10,
        Al_N = 11,
        Ro_Cu = 12,
        Ro_Cu_P45p = 13,
        Al_C_P45p = 14,
        Al_J_P45p = 15,
        Al_K_P45p = 16,
        Al_N_P45p = 17,
        Ro_Cu_M20p = 18,
        Al_C_M20p = 19,
        Al_J_M20p = 20,
        Al_K_M20p = 21,
        Al_N_M20p = 22,
        Ro_Cu_M50p = 23,
        Al_C_M50p = 24,
        Al_J_M50p = 25,
        Al_K_M50p = 26,
        Al_N_M50p = 27,
        Ro_Cu_M200p = 28,
        Al_C_M200p = 29,
        Al_J_M200p = 30,
        Al_K_M200p = 31,
        Al_N_M200p = 32,
        Ro_Cu_P50p = 33,
        AI_0_70mV = 34,
        // AI2 / AI3 cells
        I4_20 = 0x40,
        I0_20 = 0x41,
        I0_5 = 0x42,
        U1_5 = 0x43,
        U0_5 = 0x44,
        I0_10 = 0x45,
        U0_10 = 0x46,
        // AO cells
        m0_5 = 0x50,
        m4_20 = 0x51,
        m20_4 = 0x52,
        // thermocouples
        TypeT = 0x60,
        TypeJ = 0x61,
        // resistance thermometers
        m50 = 0x70,
        m100 = 0x71
    }

    public static class MeasuringRangeHelper
    {
        /// <summary>
        /// Physical range of a signal: [0, 0] is the value at 0 %, [0, 1] the value at 100 %.
        /// Ranges with numbers in the name take them (m20_4 runs from 20 down to 4). Sensor inputs
        /// (Al_*, Ro_Cu and their variants) take the span of their input as the calibration tables
        /// give it. The thermocouple and resistance thermometer channels show no value, so their
        /// ranges have none.
        /// </summary>
        public static float[,] GetRange(this MeasuringRange r)
        {
            // Cases are grouped by span, not by cell family, so one return can serve codes from
            // several cells; for example AI_4_20mA, I4_20 and m4_20 all give {{4, 20}}.
            switch (r)
            {
                case MeasuringRange.AI_4_20mA:
                case MeasuringRange.I4_20:
                case MeasuringRange.m4_20:
                    return Range(4, 20);
                // The only inverted span: [0, 0] is 20 and [0, 1] is 4, so a consumer scaling
                // linearly from 0 % to 100 % goes downward.
                case MeasuringRange.m20_4:
                    return Range(20, 4);
                case MeasuringRange.AI_0_5V:
                case MeasuringRange.I0_5:
                case MeasuringRange.U0_5:
                case MeasuringRange.m0_5:
                    return Range(0, 5);
                case MeasuringRange.U1_5:
                    return Range(1, 5);
                case MeasuringRange.AI_0_10V:
                case MeasuringRange.AI_0_10mA:
                case MeasuringRange.I0_10:
                case MeasuringRange.U0_10:
                    return Range(0, 10);
                case MeasuringRange.AI_1_10V:
                    return Range(1, 10);
                case MeasuringRange.AI_0_20mA:
                case MeasuringRange.I0_20:
                    return Range(0, 20);
                case MeasuringRange.AI_0_1V:
                    return Range(0, 1);
                case MeasuringRange.AI_0_70mV:
                    return Range(0, 70);
                // The only span with a negative start: {{-50, 100}}.
                case MeasuringRange.Ro_Pt_3p9851_m50_p100:
                    return Range(-50, 100);
                // All five Al_C variants share one span regardless of the suffix; the same holds
                // for the J, K and N groups below.
                case MeasuringRange.Al_C:
                case MeasuringRange.Al_C_P45p:
                case MeasuringRange.Al_C_M20p:
                case MeasuringRange.Al_C_M50p:
                case MeasuringRange.Al_C_M200p:
                    return Range(0, 50);
                case MeasuringRange.Al_J:
                case MeasuringRange.Al_J_P45p:
                case MeasuringRange.Al_J_M20p:
                case MeasuringRange.Al_J_M50p:
                case MeasuringRange.Al_J_M200p:
                    return Range(0, 100);
                case MeasuringRange.Al_K:
                case MeasuringRange.Al_K_P45p:
                case MeasuringRange.Al_K_M20p:
                case MeasuringRange.Al_K_M50p:
                case MeasuringRange.Al_K_M200p:
                    return Range(0, 200);
                case MeasuringRange.Al_N:
                case MeasuringRange.Al_N_P45p:
                case MeasuringRange.Al_N_M20p:
                case MeasuringRange.Al_N_M50p:
                case MeasuringRange.Al_N_M200p:
                    return Range(0, 400);
                // Six Ro_Cu codes, one more than the Al groups since Ro_Cu_P50p has no Al
                // counterpart, all map to {{0, 4000}}.
                case MeasuringRange.Ro_Cu:
                case MeasuringRange.Ro_Cu_P45p:
                case MeasuringRange.Ro_Cu_M20p:
                case MeasuringRange.Ro_Cu_M50p:
                case MeasuringRange.Ro_Cu_M200p:
                case MeasuringRange.Ro_Cu_P50p:
                    return Range(0, 4000);
                // Reached by TypeT, TypeJ, m50, m100 and any byte cast to MeasuringRange that has
                // no case, so callers must handle the exception for those.
                default:
                    throw new ArgumentOutOfRangeException("r");
            }
        }

        /// <summary>
        /// Packs the two ends into a [1, 2] array: Range(20, 4) gives [0, 0] = 20 and [0, 1] = 4.
        /// </summary>
        private static float[,] Range(float min, float max)
        {
            return new float[,] { { min, max } };
        }
    }
}
