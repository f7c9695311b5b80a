namespace PrireRa.Protocols
{
    /// <summary>
    /// The MAVLink checksum: CRC-16/MCRF4XX (the "X.25" accumulator of the MAVLink spec), seeded
    /// with 0xFFFF.
    /// </summary>
    public static class MavlinkCRC
    {
        private const ushort X25_INIT_CRC = 0xffff;

        /// <summary>
        /// Folds one byte into a running checksum.
        /// </summary>
        public static ushort crc_accumulate(byte b, ushort crc)
        {
            unchecked
            {
                byte ch = (byte)(b ^ (byte)(crc & 0x00ff));
                ch = (byte)(ch ^ (ch << 4));
                return (ushort)((crc >> 8) ^ (ch << 8) ^ (ch << 3) ^ (ch >> 4));
            }
        }

        /// <summary>
        /// The checksum of buffer[1] to buffer[length - 1]: the start byte at index 0 is not
        /// covered, as in a MAVLink frame.
        /// </summary>
        public static ushort crc_calculate(byte[] buffer, int length)
        {
            ushort crc = X25_INIT_CRC;
            for (int i = 1; i < length; i++)
            {
                crc = crc_accumulate(buffer[i], crc);
            }
            return crc;
        }

        /// <summary>
        /// The checksum of a string's ASCII bytes, all of them, folded into crc.
        /// </summary>
        internal static ushort crc_accumulate_str(string text, ushort crc)
        {
            foreach (char c in text)
            {
                crc = crc_accumulate((byte)c, crc);
            }
            return crc;
        }
    }
}
