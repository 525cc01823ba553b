/*
 * Computes a CRC-32 of a string's UTF-8 bytes with a 256-entry lookup table built once by the
 * static initializer; GenerateCRC runs each byte through the table, and a null string yields 0.
 */
using System.Text;

namespace LansaLix
{
    /// <summary>
    /// CRC-32 (the IEEE 802.3 / zip polynomial) of strings, taken over their UTF-8 bytes.
    /// </summary>
    public static class CoreCRC
    {
        private static readonly uint[] _table = BuildTable();

        public static uint GenerateCRC(string value)
        {
            if (value == null)
            {
                return 0;
            }

            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(value))
            {
                // Indexes the table by the low byte of crc XORed with the input byte, then shifts
                // that consumed byte out of crc.
                crc = _table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return ~crc;
        }

        private static uint[] BuildTable()
        {
            var table = new uint[256];
            for (uint i = 0; i < 256; ++i)
            {
                uint entry = i;
                for (int bit = 0; bit < 8; ++bit)
                {
                    entry = (entry & 1) != 0 ? 0xEDB88320u ^ (entry >> 1) : entry >> 1;
                }
                table[i] = entry;
            }
            return table;
        }
    }
}
