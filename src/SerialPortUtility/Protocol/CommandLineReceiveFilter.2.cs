/*
 * Splits a text stream into lines that end in CRLF. Any unterminated tail is kept in _Buffer and
 * put in front of the next chunk given to Analysis. Analysis joins the buffer with the new data,
 * then SplitPackets recursively takes off each complete line, terminator included.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PritaLia.SerialPortUtility.Protocol
{
    public class CommandLineReceiveFilter:IReceiveFilter<string>
    {
        StringBuilder _Buffer = new StringBuilder();

        static readonly string EndMark = "\r\n";

        public override List<string> Analysis(string data)
        {
            lock (this)
            {
                try
                {
                    if (string.IsNullOrEmpty(data))
                    {
                        // Null or empty input returns null rather than an empty list, and the
                        // buffered tail is left as it is.
                        return null;
                    }

                    var raw = _Buffer.ToString() + data;
                    _Buffer.Clear();

                    var list = new List<string>();
                    SplitPackets(raw, ref list);
                    return list;
                }
                catch (Exception) { }
                return null;
            }
        }

        void SplitPackets(string data, ref List<string> refData)
        {
            try
            {
                var ent_Index = data.IndexOf(EndMark);
                if (ent_Index == -1)
                {
                    _Buffer.Append(data);
                    return;
                }
                if (refData == null)
                {
                    refData = new List<string>();
                }
                var item = data.Substring(0, ent_Index + EndMark.Length);
                refData.Add(item);

                // Recurses only if text remains after the terminator; for example, "a\r\nb" yields
                // "a\r\n" and buffers "b" for the next call.
                if ((ent_Index + EndMark.Length) < data.Length)
                {
                    SplitPackets(data.Substring(ent_Index + EndMark.Length), ref refData);
                }
            }
            catch (Exception)
            {
                _Buffer.Clear();
            }
        }

        public void Clear()
        {
            _Buffer.Clear();
        }
    }
}
