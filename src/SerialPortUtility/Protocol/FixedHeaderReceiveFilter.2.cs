/*
 * Cuts byte packets out of a stream, each framed by a 3-byte header: one marker byte 64 and then a
 * two-byte body length. Analysis puts any incomplete packet kept from the previous call in front
 * of the new data. SplitPackets then extracts complete packets recursively and stores a partial
 * tail in _Buffer for the next call.
 */
using System;
using System.Collections.Generic;
using PritaLia.Common;

namespace PritaLia.SerialPortUtility.Protocol
{
    public class FixedHeaderReceiveFilter : IReceiveFilter<byte[]>
    {
        /// <summary>
        /// Packet limit in bytes, header included.
        /// </summary>
        public int MaxPackageLength = 1024;
        static readonly int FixedHeaderLength = 3;
        static readonly byte[] BeginMark = { 64 };
        byte[] _Buffer = null;

        public override List<byte[]> Analysis(byte[] data)
        {
            lock (this)
            {
                try
                {
                    if (data == null)
                    {
                        return null;
                    }

                    byte[] raw = null;
                    if (_Buffer == null)
                    {
                        raw = data;
                    }
                    else
                    {
                        raw = new byte[_Buffer.Length + data.Length];//取出上一次缓冲的数据
                        Array.Copy(_Buffer, raw, _Buffer.Length);
                        Array.Copy(data, 0, raw, _Buffer.Length, data.Length);
                    }
                    _Buffer = null;

                    var list = new List<byte[]>();
                    SplitPackets(raw, ref list);
                    return list;
                }
                catch (Exception) { }
                return null;
            }
        }

        void SplitPackets(byte[] data, ref List<byte[]> refData)
        {
            try
            {
                // Bytes before the first marker are discarded, and if there is no marker at all
                // nothing is kept.
                var beginIndex = BytesUtil.IndexOf(data, BeginMark, 0, data.Length);
                if (beginIndex == -1)
                {
                    return;
                }

                if ((beginIndex + FixedHeaderLength) > data.Length)
                {
                    _Buffer = BytesUtil.CloneRange(data, beginIndex, data.Length - beginIndex);//数据不够长，缓存起来
                    return;
                }

                // The two length bytes are formatted as hex text and parsed in base 16, which
                // reads them big-endian: bytes 0x01 0x02 give 258.
                var dataLen = Convert.ToInt32(BitConverter.ToString(data, beginIndex + BeginMark.Length, FixedHeaderLength - BeginMark.Length).Replace("-", ""), 16);
                // With the default limit of 1024, any length above 1021 is treated as a false
                // marker, and the scan restarts one byte past it.
                if ((FixedHeaderLength + dataLen) > MaxPackageLength)
                {
                    _Buffer = null;//结果包长度大于允许长度，缓存清空
                    SplitPackets(BytesUtil.CloneRange(data, beginIndex + 1, data.Length - beginIndex - 1), ref refData);
                    return;
                }

                if ((beginIndex + FixedHeaderLength + dataLen) > data.Length)
                {
                    _Buffer = BytesUtil.CloneRange(data, beginIndex, data.Length - beginIndex);//数据不够长，缓存起来
                    return;
                }

                // A packet is the header plus the body; for example, a length of 5 at index 0
                // takes bytes 0 to 7.
                var newData = BytesUtil.CloneRange(data, beginIndex, FixedHeaderLength + dataLen);
                refData.Add(newData);

                beginIndex = beginIndex + FixedHeaderLength + dataLen;
                if (beginIndex < data.Length)
                {
                    SplitPackets(BytesUtil.CloneRange(data, beginIndex, data.Length - beginIndex), ref refData);
                }
            }
            catch (Exception)
            {
                // A failure drops only the partial packet; packets already added to the list are
                // still returned by Analysis.
                _Buffer = null;
            }

        }

        public void Clear()
        {
            _Buffer = null;
        }
    }
}
