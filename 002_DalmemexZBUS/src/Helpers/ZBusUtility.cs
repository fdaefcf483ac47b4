using System;

namespace Dalmemex.ZBUS.Helpers
{
    /// <summary>
    /// Вспомогательные методы работы с байтами и флагами.
    /// </summary>
    internal static class ZBusUtility
    {
        /// <summary>
        /// Returns the high byte of a word
        /// </summary>
        public static byte HiByte(ushort uint16)
        {
            return (byte)(uint16 >> 8);
        }

        /// <summary>
        /// Returns the low byte of a word
        /// </summary>
        public static byte LoByte(ushort uint16)
        {
            return (byte)(uint16 & 0xFF);
        }

        /// <summary>
        /// Converts two bytes to a <see cref="System.UInt16" /> data type
        /// </summary>
        public static ushort MakeWord(byte low, byte hi)
        {
            return (ushort)(low | (hi << 8));
        }

        /// <summary>
        /// Comperes the for flags set
        /// </summary>
        public static bool HasFlags(byte b, byte flags)
        {
            // This is true only when all the bits of flags are set. With a flags value of 0 it is
            // always true.
            return (b & flags) == flags;
        }

        public static bool HasFlags(UInt16 b, UInt16 flags)
        {
            return (b & flags) == flags;
        }

        public static bool HasFlags(UInt32 b, UInt32 flags)
        {
            return (b & flags) == flags;
        }
    }
}
