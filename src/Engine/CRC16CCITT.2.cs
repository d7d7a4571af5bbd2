/*
 * Computes a 16-bit CRC over a byte array with a 256-entry lookup table. The constructor builds
 * the table once from polynomial 4129 (0x1021), and each step then handles one whole byte, most
 * significant bit first, starting from the initial value the caller chose.
 */
using System;
using System.Text;

namespace PritaLia.Engine
{
    public class Crc16Ccitt
    {
        const ushort poly = 4129;
        ushort[] table = new ushort[256];
        ushort initialValue = 0;

        public ushort ComputeChecksum(byte[] bytes)
        {
            ushort crc = this.initialValue;
            for (int i = 0; i < bytes.Length; ++i)
            {
                // The high byte of crc XORed with the input byte selects the table entry. The
                // ushort cast drops the bits shifted out of the top.
                crc = (ushort)((crc << 8) ^ table[((crc >> 8) ^ (0xff & bytes[i]))]);
            }
            return crc;
        }

        public byte[] ComputeChecksumBytes(byte[] bytes)
        {
            ushort crc = ComputeChecksum(bytes);
            // BitConverter follows the machine's byte order, so on little-endian hosts the low
            // byte of the CRC comes first.
            return BitConverter.GetBytes(crc);
        }

        public Crc16Ccitt(InitialCrcValue initialValue)
        {
            this.initialValue = (ushort)initialValue;
            ushort temp, a;
            for (int i = 0; i < table.Length; ++i)
            {
                temp = 0;
                a = (ushort)(i << 8);
                for (int j = 0; j < 8; ++j)
                {
                    // Checks the top bit of the remainder combined with the next data bit. When it
                    // is set, the shift is followed by an XOR with the polynomial.
                    if (((temp ^ a) & 0x8000) != 0)
                    {
                        temp = (ushort)((temp << 1) ^ poly);
                    }
                    else
                    {
                        temp <<= 1;
                    }
                    a <<= 1;
                }
                table[i] = temp;
            }
        }
    }
}
