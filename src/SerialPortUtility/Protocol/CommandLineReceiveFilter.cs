/*
 * Splits a text stream into lines that end in CRLF. Each call to Analysis puts the text left over
 * from the previous call in front of the new data. SplitPackets then cuts off every complete line,
 * keeping its terminator, and stores any text after the last CRLF in the buffer for the next call.
 * Calls are serialized by locking on the filter instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PritaLia.SerialPortUtility.Protocol
{
    /// <summary>
    /// 命令行接收过滤器
    /// </summary>
    public class CommandLineReceiveFilter : IReceiveFilter<string>
    {
        /// <summary>
        /// 缓冲
        /// </summary>
        private StringBuilder _Buffer = new StringBuilder();

        /// <summary>
        /// 结尾标识
        /// </summary>
        private static readonly string EndMark = "\r\n";

        /// <summary>
        /// 数据分析处理
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override List<string> Analysis(string data)
        {
            lock (this)
            {
                try
                {
                    // Empty or null input returns null rather than an empty list, and the buffered
                    // text stays for the next call.
                    if (string.IsNullOrEmpty(data))
                    {
                        return null;
                    }
                    string newData = this._Buffer.ToString() + data;
                    // Cleared before splitting, because SplitPackets appends the unfinished tail
                    // back into it.
                    this._Buffer.Clear();

                    List<string> refData = new List<string>();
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
        private void SplitPackets(string data, ref List<string> refData)
        {
            try
            {
                // Recurses once for each complete line. "A\r\nB" yields "A\r\n" and buffers "B",
                // while "A\r\n" yields that line and buffers nothing.
                int index = data.IndexOf(EndMark);
                if (index == -1)
                {
                    this._Buffer.Append(data);
                    return;
                }
                if (refData == null)
                {
                    refData = new List<string>();
                }

                string curData = data.Substring(0, index + EndMark.Length);
                refData.Add(curData);

                // When the data ends exactly at a CRLF, there is no tail left to buffer.
                if (index + EndMark.Length < data.Length)
                {
                    this.SplitPackets(data.Substring(index + EndMark.Length), ref refData);
                }
            }
            catch (Exception ex)
            {
                // On an exception the unfinished tail is dropped, but lines already added to
                // refData are still returned.
                this._Buffer.Clear();
            }
        }

        /// <summary>
        /// 清除当前数据缓存
        /// </summary>
        public void Clear()
        {
            this._Buffer.Clear();
        }
    }
}
