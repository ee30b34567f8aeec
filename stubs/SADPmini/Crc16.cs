// Stand-in for the SADPmini dewpoint meter: the frame checksum (CRC-16/XMODEM) the meter's firmware computes.
using System;

namespace SADPmini
{
    /// <summary>CRC-16/XMODEM: poly 0x1021, init 0, no reflection, no final xor; check("123456789") = 0x31C3.</summary>
    public static class Crc16
    {
        public static ushort Compute(byte[] data, int offset, int count)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            ushort crc = 0;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= (ushort)(data[i] << 8);
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
            }
            return crc;
        }
    }
}
