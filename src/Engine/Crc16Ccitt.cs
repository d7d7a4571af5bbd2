/*
 * Computes a 16-bit CRC over a byte array using a 256-entry table that the constructor builds from
 * poly, starting from the register value the caller chooses.
 */
using System;
using System.Text;

namespace PritaLia.Engine
{
    /// <summary>
    /// CRC16(CCITT)校验类
    /// </summary>
    public class Crc16Ccitt
    {
        const ushort poly = 4129;
        /// <summary>
        /// Entry i is the register after feeding i through eight shift-and-XOR steps, letting
        /// ComputeChecksum handle a byte per lookup.
        /// </summary>
        ushort[] table = new ushort[256];
        ushort initialValue = 0;

        public ushort ComputeChecksum(byte[] bytes)
        {
            ushort crc = this.initialValue;
            for (int i = 0; i < bytes.Length; ++i)
            {
                // Shifts in one byte: the table index is the old high byte XOR the input; an empty
                // array returns the initial value.
                crc = (ushort)((crc << 8) ^ table[((crc >> 8) ^ (0xff & bytes[i])) & 0xff]);
            }
            return crc;
        }
        /// <summary>
        /// 计算流的crc值
        /// </summary>
        /// <param name="bytes">流</param>
        /// <returns>校验码字节码数组 低位在前，高位在后</returns>
        public byte[] ComputeChecksumBytes(byte[] bytes)
        {
            ushort crc = ComputeChecksum(bytes);
            // Machine byte order: low byte first on little-endian hosts.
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
