namespace PEUtilities
{
    /// <summary>
    /// CRC-32 of the .pe header and assembly: polynomial 0x04C11DB7, bits taken most significant
    /// first, no reflection and no final XOR, starting from the seed.
    /// </summary>
    public static class Crc32
    {
        private const uint Polynomial = 0x04C11DB7;

        public static uint Compute(byte[] data, uint seed)
        {
            uint crc = seed;
            foreach (var value in data)
            {
                crc ^= (uint)value << 24;
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 0x80000000) != 0 ? (crc << 1) ^ Polynomial : crc << 1;
            }
            return crc;
        }
    }
}
