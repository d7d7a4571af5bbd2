using System;
using System.Text;
using PritaLia.Common;

namespace PritaLia.Engine
{
    /// <summary>
    /// 配置文件通讯帧的CRC校验（CRC16-CCITT，初始值0）。
    /// The checksum field of a frame is the ASCII text of the four hex digits of the checksum,
    /// high byte first: a checksum of 0x1A2B travels as "1A2B".
    /// </summary>
    public static class CRC
    {
        private static readonly Crc16Ccitt _crc16 = new Crc16Ccitt(InitialCrcValue.Zeros);

        /// <summary>
        /// Returns, as hex text, the checksum field to append to the frame given as hex text.
        /// </summary>
        public static string GetCRC(string hex)
        {
            ushort crc = _crc16.ComputeChecksum(BytesUtil.FromHexString(hex));
            return BytesUtil.ToHexString(Encoding.ASCII.GetBytes(crc.ToString("X4")));
        }

        /// <summary>
        /// Whether crc (high byte first) is the checksum of data.
        /// </summary>
        public static bool Check(byte[] data, byte[] crc)
        {
            if (data == null || crc == null || crc.Length != 2)
            {
                return false;
            }
            ushort value = _crc16.ComputeChecksum(data);
            return crc[0] == (byte)(value >> 8) && crc[1] == (byte)(value & 0xff);
        }
    }
}
