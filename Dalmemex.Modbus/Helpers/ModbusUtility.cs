using System;

namespace Dalmemex.Modbus.Helpers
{
    public static class ModbusUtility
    {
        /// <summary>
        /// Modbus CRC16 (poly 0xA001, init 0xFFFF) of the whole array as {lo, hi}. A buffer that ends with its own CRC gives {0, 0}.
        /// </summary>
        public static byte[] CalculateCrc(ref byte[] data)
        {
            return CalculateCrc(data, 0, data.Length);
        }

        public static byte[] CalculateCrc(byte[] data, int length)
        {
            return CalculateCrc(data, 0, length);
        }

        public static byte[] CalculateCrc(byte[] data, int offset, int count)
        {
            var crc = Crc16(0xFFFF, data, offset, count);
            return new[] { (byte)(crc & 0xFF), (byte)(crc >> 8) };
        }

        /// <summary>
        /// CRC16 of the whole array from seed; the lo byte of the result is the first byte of the CRC on the wire.
        /// </summary>
        public static ushort CalculateCrc(ushort seed, ref byte[] data)
        {
            return Crc16(seed, data, 0, data.Length);
        }

        public static uint ReverseBytes(uint value)
        {
            return (value & 0x000000FFu) << 24 | (value & 0x0000FF00u) << 8 |
                   (value & 0x00FF0000u) >> 8 | (value & 0xFF000000u) >> 24;
        }

        public static ushort ReverseBytes(ushort value)
        {
            return (ushort)((value & 0xFF) << 8 | value >> 8);
        }

        public static DateTime UnixTimeStampToDateTime(uint seconds)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds);
        }

        private static ushort Crc16(ushort seed, byte[] data, int offset, int count)
        {
            int crc = seed;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
                }
            }

            return (ushort)crc;
        }
    }
}
