/*
 * Base type for filters that turn each received chunk into zero or more packets.
 */
using System.Collections.Generic;

namespace PritaLia.SerialPortUtility.Protocol
{
    public abstract class IReceiveFilter<T>
    {
        public abstract List<T> Analysis(T data);
    }
}
