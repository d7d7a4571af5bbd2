using System.Collections.Generic;

namespace PritaLia.SerialPortUtility.Protocol
{
    /// <summary>
    /// 数据接收过滤器接口
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class IReceiveFilter<T>
    {
        /// <summary>
        /// 数据分析处理
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public abstract List<T> Analysis(T data);
    }
}
