/*
 * Turns raw serial input into a queue of complete messages held as strings. String input goes
 * through a CommandLineReceiveFilter and byte[] input through a FixedHeaderReceiveFilter. Each
 * filter is created on first use and reused, and every message it returns is queued, with byte
 * messages stored as hex text. Any other T adds nothing. Enqueue, DeQueue and Clear lock on the
 * instance, so their calls do not interleave.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using PritaLia.SerialPortUtility.Protocol;

namespace PELRIFEN.SerialPort
{
    public class BufferMQ<T>
    {
        /// <summary>
        /// 字符串数据过滤器
        /// </summary>
        private IReceiveFilter<string> _StringReceiveFilter = null;

        /// <summary>
        /// bytes类型过滤器
        /// </summary>
        private IReceiveFilter<byte[]> _BytesReceiveFilter = null;

        /// <summary>
        /// 请求队列
        /// </summary>
        private Queue<string> _MQ = new Queue<string>();

        /// <summary>
        /// 入列
        /// </summary>
        /// <param name="data"></param>
        public void Enqueue(T data)
        {
            lock (this)
            {
                // Null input adds nothing.
                if (data == null)
                {
                    return;
                }
                // T is compared by full type name, so a BufferMQ<string> uses only the string
                // filter and a BufferMQ<byte[]> only the byte filter.
                string typeName = typeof(T).FullName;
                if (typeof(string).FullName == typeName)
                {
                    if (_StringReceiveFilter == null)
                    {
                        _StringReceiveFilter = new CommandLineReceiveFilter();
                    }
                    List<string> res = _StringReceiveFilter.Analysis(data as string);
                    if (res != null && res.Count > 0)
                    {
                        foreach (string r in res)
                        {
                            _MQ.Enqueue(r);
                        }
                    }
                }
                else if (typeof(byte[]).FullName == typeName)
                {
                    if (_BytesReceiveFilter == null)
                    {
                        _BytesReceiveFilter = new FixedHeaderReceiveFilter();
                    }

                    List<byte[]> res = _BytesReceiveFilter.Analysis(data as byte[]);
                    if (res != null && res.Count > 0)
                    {
                        foreach (byte[] r in res)
                        {
                            // Each byte frame is stored as hex text, so DeQueue returns strings
                            // for either element type.
                            _MQ.Enqueue(PritaLia.Common.BytesUtil.ToHexString(r));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 出列
        /// </summary>
        /// <returns></returns>
        public string DeQueue()
        {
            lock (this)
            {
                if (_MQ.Count > 0)
                {
                    return _MQ.Dequeue();
                }
                // An empty queue yields an empty string rather than null, so an empty result can
                // also mean there was nothing to dequeue.
                return "";
            }
        }

        /// <summary>
        /// 队列中的总数
        /// </summary>
        public int Count
        {
            get
            {
                return _MQ.Count;
            }
        }

        /// <summary>
        /// 清空队列
        /// </summary>
        public void Clear()
        {
            lock (this)
            {
                _MQ.Clear();
            }
        }
    }
}
