namespace Dalmemex.Common
{
    public static class Crc32
    {
        private static readonly uint[] table = MakeTable();

        /// <summary>
        /// Runs the CRC-32 register (polynomial 0xEDB88320, reflected) over count bytes from
        /// offset, starting from crc. The result is not inverted, so it can be fed back in for the
        /// next chunk; a run seeded with uint.MaxValue ends with the complement of the usual
        /// CRC-32 (for "123456789": 0x340BC6D9 = ~0xCBF43926).
        /// </summary>
        public static uint crc32(uint crc, ref byte[] data, int offset, int count)
        {
            for (int i = offset; i < offset + count; i++)
            {
                crc = table[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            }
            return crc;
        }

        private static uint[] MakeTable()
        {
            var t = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                t[n] = c;
            }
            return t;
        }
    }
}
