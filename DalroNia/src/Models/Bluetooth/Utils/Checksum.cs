/*
 * Computes a 16-bit table-driven CRC over a byte range, starting from 0.
 */
using System;
using static DalroNia.Models.Bluetooth.Enums;
using DalroNia.Models.Bluetooth.Utils;

namespace DalroNia.Models.Bluetooth.Utils
{
    public class Checksum
    {
        static readonly UInt16[] _crcTable = new UInt16[16]
        {
              0,  4129,   8258, 12387,
          16516, 20645,  24774, 28903,
          33032, 37161,  41290, 45419,
          49548, 53677,  57806, 61935
        };

        /// <summary>
        /// Covers data[startIndex] through data[startIndex + length - 1], taking each byte as two
        /// nibbles, high first. For each nibble, crc shifts left four and is XORed with the table
        /// entry picked by its top nibble XOR the data nibble. Length 0 returns 0.
        /// </summary>
        public static UInt16 CalcChecksum(ref byte[] data, uint startIndex, uint length)
        {
            UInt16 crc = 0;
            for (uint i = startIndex; i < (length + startIndex); ++i)
            {
                crc = (ushort)(_crcTable[((crc >> 12) ^ (data[i] >>  4)) & 0x0F] ^ (crc << 4));
                crc = (ushort)(_crcTable[((crc >> 12) ^ (data[i] >>  0)) & 0x0F] ^ (crc << 4));
            }
            return crc;
        }
    }
}
