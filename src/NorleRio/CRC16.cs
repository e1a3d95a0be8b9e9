/*
 * Computes a 16-bit CRC over a byte range by shifting each byte into the register's high end and
 * reducing bit by bit.
 */
using System;

namespace NorleRio
    {
    public static class CRC16
        {
        /// <summary>
        /// CRC-16/CCITT: polynomial 0x1021, initial value 0xFFFF, no reflection.
        /// </summary>
        public static UInt16 CRC16_ccitt(byte[] buffer, int offset, int length)
            {
            UInt16 crc = 0xFFFF;
            for (int i = offset; i < offset + length; i++)
                {
                crc ^= (UInt16)(buffer[i] << 8);
                for (int bit = 0; bit < 8; bit++)
                    {
                    // When the top bit shifts out, the polynomial is XORed in; the UInt16 cast
                    // drops the bit pushed past bit 15.
                    crc = (crc & 0x8000) != 0 ? (UInt16)((crc << 1) ^ 0x1021) : (UInt16)(crc << 1);
                    }
                }

            return crc;
            }
        }
    }
