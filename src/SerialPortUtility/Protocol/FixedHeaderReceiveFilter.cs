/*
 * Reassembles framed packets from a byte stream. Each frame is an '@' byte, a two-byte length, and
 * that many content bytes. Analysis joins any bytes kept from the previous call with the new ones.
 * SplitPackets then recursively cuts out each complete frame, skips bytes before an '@', and keeps
 * an incomplete frame in _Buffer for the next call. A declared length that would exceed
 * MaxPackageLength makes the filter treat that '@' as noise and search on after it. Calls are
 * serialized by locking on the filter instance.
 */
using System;
using System.Collections.Generic;

using PritaLia.Common;

namespace PritaLia.SerialPortUtility.Protocol
{
    /// <summary>
    /// 固定头部接收过滤器
    /// </summary>
    /// <remarks>
    /// 数据包格式：固定头部+变长数据
    /// 固定头部：3字节 ['@'+2字节数据长度]
    /// </remarks>
    public class FixedHeaderReceiveFilter : IReceiveFilter<byte[]>
    {
        /// <summary>
        /// 包缓冲
        /// </summary>
        private byte[] _Buffer;

        /// <summary>
        /// 固定的BUFFER最大长度
        /// </summary>
        public int MaxPackageLength = 1024;

        /// <summary>
        /// 固定头部数据长度
        /// </summary>
        private static readonly int FixedHeaderLength = 3;

        /// <summary>
        /// 固定头部数据标识
        /// </summary>
        private static readonly byte[] BeginMark = new byte[] { (byte)'@' };

        #region 方法

        /// <summary>
        /// 数据分析处理
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override List<byte[]> Analysis(byte[] data)
        {
            lock (this)
            {
                try
                {
                    if (data == null) { return null; }


                    byte[] newData = null;

                    // With nothing kept from before, the caller's array is used directly.
                    // Otherwise the kept bytes go first, so a frame split across two reads is
                    // joined again.
                    if (this._Buffer == null) { newData = data; }
                    else
                    {
                        newData = new byte[this._Buffer.Length + data.Length];
                        Array.Copy(this._Buffer, newData, this._Buffer.Length);
                        Array.Copy(data, 0, newData, this._Buffer.Length, data.Length);
                    }
                    // Cleared before splitting; SplitPackets sets it again only if an incomplete
                    // frame remains.
                    this._Buffer = null;

                    List<byte[]> refData = new List<byte[]>();
                    this.SplitPackets(newData, ref refData);
                    return refData;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
        }

        /// <summary>
        /// 分包
        /// </summary>
        /// <param name="data"></param>
        /// <param name="refData"></param>
        private void SplitPackets(byte[] data, ref List<byte[]> refData)
        {
            try
            {
                int index = BytesUtil.IndexOf<byte>(data, FixedHeaderReceiveFilter.BeginMark, 0, data.Length);
                // With no '@' anywhere, all the bytes are dropped and nothing is kept.
                if (index == -1) { return; }
                // Fewer than three bytes from the '@' onward means the length cannot be read yet,
                // so the partial header is kept.
                if (index + FixedHeaderLength > data.Length)
                {
                    this._Buffer = BytesUtil.CloneRange(data, index, data.Length - index);
                    return;
                }

                // The two length bytes are read big-endian through their hex text: bytes 0x01 0x2C
                // become "012C", which is 300.
                int contentLength = Convert.ToInt32(BitConverter.ToString(data, index + FixedHeaderReceiveFilter.BeginMark.Length, FixedHeaderLength - FixedHeaderReceiveFilter.BeginMark.Length).Replace("-", ""), 16);
                // The limit counts the packet alone, not the skipped bytes before '@'. When it is
                // exceeded, this '@' is no packet start, and parsing goes on after it.
                if (FixedHeaderLength + contentLength > this.MaxPackageLength)
                {
                    this._Buffer = null;
                    this.SplitPackets(BytesUtil.CloneRange(data, index + 1, data.Length - index - 1), ref refData);
                    return;
                }
                // A frame whose content has not fully arrived is kept from its '@' onward. With a
                // length of 300, at least 303 bytes from the '@' are needed.
                if (index + FixedHeaderLength + contentLength > data.Length)
                {
                    this._Buffer = BytesUtil.CloneRange(data, index, data.Length - index);
                    return;
                }

                // The emitted packet includes its three header bytes, so its length is 3 +
                // contentLength.
                byte[] curData = BytesUtil.CloneRange(data, index, FixedHeaderLength + contentLength);
                refData.Add(curData);

                //剩余未解析到的数据
                index = index + FixedHeaderLength + contentLength;
                if (index < data.Length) { this.SplitPackets(BytesUtil.CloneRange(data, index, data.Length - index), ref refData); }
            }
            catch (Exception ex)
            {
                // Any failure drops the kept bytes, but packets already in refData are still
                // returned.
                this._Buffer = null;
            }
        }

        /// <summary>
        /// 清除当前数据缓存
        /// </summary>
        public void Clear()
        {
            this._Buffer = null;
        }
        #endregion
    }
}
