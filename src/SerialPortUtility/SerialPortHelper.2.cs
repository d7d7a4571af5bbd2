/*
 * Wraps a serial port for request/reply command exchanges in ASCII text. The DataReceived handler
 * reads the available bytes and queues them as strings. A background task started by Start drains
 * that queue and raises OnRevData for each chunk. While a command is executing, the task also
 * collects chunks until one holds "@" plus CmdType followed by "#". The ExecutCMD variants write a
 * command line, set IsExecuting and poll until the task clears it or a timeout passes, then read
 * CmdResponseData. The command fields hold one command's state at a time.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PritaLia.Common;
using PELRIFEN.SerialPort;

namespace PritaLia.SerialPortUtility
{
    public class SerialPortHelper
    {
        LogUtil _logUtil = new LogUtil(typeof(SerialPortHelper));

        SerialPort _serialPort;
        /// <summary>
        /// Hands chunks from the port's receive thread to the processing task.
        /// </summary>
        BufferMQ<string> _bufferMQ = new BufferMQ<string>();
        /// <summary>
        /// The processing loop; it ends once IsRunning becomes false.
        /// </summary>
        public Task _Task;

        /// <summary>
        /// 运行中
        /// </summary>
        public bool IsRunning { get; private set; } 

        /// <summary>
        /// 执行中
        /// </summary>
        public bool IsExecuting { get; private set; }

        /// <summary>
        /// The reply tag the loop looks for; a chunk matches when "@" plus this value appears
        /// before a "#".
        /// </summary>
        string CmdType;
        /// <summary>
        /// The collected reply of the current command. It stays null until a match and remains null
        /// after a timeout.
        /// </summary>
        string CmdResponseData;
        /// <summary>
        /// Counts the commands sent. The loop starts a new reply when it changes, so chunks kept
        /// for a command that timed out are not carried into the next one.
        /// </summary>
        int CmdNumber = 0;

        /// <summary>
        /// 超时时间
        /// </summary>
        public long TimeOut = 5000;
        /// <summary>
        /// The total number of attempts TryExecutCMD makes, counting the first one, not the number
        /// of retries after it.
        /// </summary>
        public readonly int Error_MAX = 2;

        public event Action OnRunning;
        public event Action OnClosed;
        public event Action<string> OnRevData;

        public SerialPortHelper(string portName, int baudRate)
        {
            IsRunning = false;
            _serialPort = new SerialPort();
            _serialPort.PortName = portName;
            _serialPort.BaudRate = baudRate;
            // Reads and writes block for at most one second before throwing TimeoutException.
            _serialPort.ReadTimeout = 1000;
            _serialPort.WriteTimeout = 1000;
            // The handler is attached here but ignores incoming data until Start sets IsRunning.
            _serialPort.DataReceived += _serialPort_DataReceived;
        }

        /// <summary>
        /// Returns port names in the reverse of the order the system reports them. It returns null
        /// when there are no ports or listing them fails.
        /// </summary>
        public static string[] GetCOM()
        {
            string[] array = null;
            try
            {
                string[] ports = SerialPort.GetPortNames();
                if (ports != null && ports.Length > 0)
                {
                    Array.Reverse(ports);
                    array = ports;
                }
            }
            catch (Exception) { }

            return array;
        }

        public bool Start()
        {
            try
            {
                // Calling Start a second time returns true without creating a second loop.
                if (IsRunning)
                {
                    return true;
                }

                _logUtil.Info("Start", "打开串口：" + _serialPort.PortName + "(" + _serialPort.BaudRate.ToString() + ")");
                _serialPort.Open();
                if (!_serialPort.IsOpen)
                {
                    return false;
                }

                _logUtil.Info("Start", "打开串口成功！");
                IsRunning = true;

                OnRunning?.Invoke();

                // The task is created only after IsRunning is true, because otherwise its while
                // condition would end it at once.
                _Task = new Task(() =>
                {
                    var sb = new StringBuilder();
                    // A local copy of CmdNumber. A difference from the field signals a new
                    // command, so the previous command's partial reply is discarded.
                    var cmdNumber = 0;
                    while (IsRunning)
                    {
                        try
                        {
                            string data = null;
                            if (_bufferMQ.Count > 0)
                            {
                                data = _bufferMQ.DeQueue();
                            }

                            // Chunks arrive in arbitrary pieces rather than lines, so one reply
                            // may span several passes of the loop.
                            if (!string.IsNullOrEmpty(data))
                            {
                                #region 命令回复

                                if (IsExecuting)
                                {
                                    if (cmdNumber != CmdNumber)
                                    {
                                        sb.Clear();
                                        cmdNumber = CmdNumber;
                                    }
                                    sb.Append(data);

                                    if (!string.IsNullOrEmpty(CmdType))
                                    {
                                        // Only the latest chunk is tested: "@" plus CmdType and a
                                        // later "#" must both be in it, although the stored reply
                                        // also includes earlier chunks. Because IndexOf finds the
                                        // first "#", a "#" placed before the tag fails the test
                                        // even if another "#" follows.
                                        int index1 = data.IndexOf("@" + CmdType);
                                        int index2 = data.IndexOf("#");
                                        if (index1 != -1 && index2 != -1 && index2 > index1)
                                        {
                                            // Clearing IsExecuting is what releases the wait loops
                                            // in ExecutCMD and ExecutLongCMD, so the reply is
                                            // stored first.
                                            CmdResponseData = sb.ToString();
                                            IsExecuting = false;
                                            sb.Clear();
                                        }
                                    }

                                }
                                #endregion

                                // Every chunk goes to OnRevData, whether or not it was part of a
                                // command reply, and the handlers run on the loop task.
                                OnRevData?.Invoke(data);

                                //休眠10毫秒
                                Thread.Sleep(10);
                            }
                            else
                            {
                                //休眠100毫秒
                                Thread.Sleep(100);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors, including those thrown by OnRevData handlers, are logged and
                            // the loop carries on.
                            _logUtil.Error(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace + ex.Message);
                        }
                    }

                });
                // The task starts after OnRunning has fired, so OnRunning handlers finish before
                // any queued data is processed.
                _Task.Start();


                return true;
            }
            catch (Exception ex)
            {
                // Open failures are logged and Start returns false. IsRunning stays false because
                // it is only set after Open succeeds.
                _logUtil.Error(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace + ex.Message);
            }

            return false;
        }

        private void _serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // Locks on the instance so reads from successive DataReceived events do not
                // interleave.
                lock (this)
                {
                    if (!IsRunning)
                    {
                        return;
                    }

                    if (_serialPort.IsOpen)
                    {
                        // BytesToRead sets the buffer size. Read may return fewer bytes, so only
                        // the bytes actually read are decoded.
                        byte[] data = new byte[_serialPort.BytesToRead];
                        int read = _serialPort.Read(data, 0, data.Length);
                        // ASCII decoding turns any byte above 127 into '?'.
                        var str = Encoding.ASCII.GetString(data, 0, read);
                        if (!string.IsNullOrEmpty(str))
                        {
                            _bufferMQ.Enqueue(str);
                        }

                        _logUtil.Debug(null, str);
                    }
                }
            }
            catch (Exception ex)
            {
                _logUtil.Error(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace + ex.Message);
            }
        }

        /// <summary>
        /// The asynchronous form writes the command and returns at once. A separate task waits up
        /// to TimeOut and then passes the reply, or null after a timeout, to action. When false is
        /// returned, action is never called.
        /// </summary>
        public bool ExecutCMD(string cmdType, string cmd, Action<string> action)
        {
            if (!IsRunning)
            {
                return false;
            }

            if (cmd == null)
            {
                return false;
            }

            // State is reset and the counter raised before the write, so a reply arriving just
            // after it is matched against this command's tag and counter.
            IsExecuting = true;
            CmdResponseData = null;
            CmdNumber++;
            var startTime = DateTime.Now;
            _logUtil.Info("ExecutCMD", cmd);

            CmdType = cmdType;
            // WriteLine appends the port's NewLine, which is "\n" by default.
            _serialPort.WriteLine(cmd);
            new Task(() =>
            {
                while (true)
                {
                    try
                    {
                        if ((DateTime.Now - startTime).TotalMilliseconds > TimeOut)
                        {
                            break;
                        }

                        if (!IsExecuting)
                            break;

                        //休眠10毫秒
                        Thread.Sleep(10);
                    }
                    catch (Exception) { }
                }
                // Cleared here as well, so a timeout also ends the executing state.
                IsExecuting = false;
                _logUtil.Info("CmdResponseData", CmdResponseData == null ? "" : CmdResponseData);
                action?.Invoke(CmdResponseData);
            }).Start();

            return true;
        }

        /// <summary>
        /// With isWaitResponse false, this returns without waiting and IsExecuting is cleared at
        /// once, so no reply is captured and the result is normally null.
        /// </summary>
        public string ExecutCMD(string cmdType, string cmd, bool isWaitResponse)
        {
            if (!IsRunning)
            {
                return null;
            }

            if (cmd == null)
            {
                return null;
            }

            IsExecuting = true;
            CmdResponseData = null;
            CmdNumber++;
            var startTime = DateTime.Now;
            _logUtil.Info("ExecutCMD", cmd);

            CmdType = cmdType;
            _serialPort.WriteLine(cmd);
            // Polls every 10 ms on the caller's thread, blocking it for up to TimeOut, which is
            // 5000 ms by default.
            while (isWaitResponse)
            {
                try
                {
                    if ((DateTime.Now - startTime).TotalMilliseconds > TimeOut)
                    {
                        break;
                    }

                    if (!IsExecuting)
                        break;

                    //休眠10毫秒
                    Thread.Sleep(10);
                }
                catch (Exception) { }
            }
            IsExecuting = false;
            if (isWaitResponse)
            {
                _logUtil.Info("CmdResponseData", CmdResponseData == null ? "" : CmdResponseData);
            }

            return CmdResponseData;
        }

        /// <summary>
        /// 发送，重试
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public string TryExecutCMD(string cmdType, string cmd)
        {
            // Makes up to Error_MAX attempts, and an attempt succeeds only if GetCMDStatus accepts
            // its reply. If every attempt fails, the last reply is returned, which may be null.
            int try_num = 0;
            string data = null;
            while (try_num < Error_MAX)
            {
                data = ExecutCMD(cmdType, cmd, true);

                string[] status = null;
                Dictionary<string, string> dic = null;
                if (!string.IsNullOrEmpty(data) && GetCMDStatus(cmdType, data, out status, out dic))
                {
                    break;
                }

                try_num++;
            }

            return data;
        }

        /// <summary>
        /// Works like the waiting form of ExecutCMD but uses a timeout in milliseconds chosen by
        /// the caller instead of TimeOut.
        /// </summary>
        public string ExecutLongCMD(string cmdType, string cmd, long timeout)
        {
            if (!IsRunning)
            {
                return null;
            }

            if (cmd == null)
            {
                return null;
            }

            IsExecuting = true;
            CmdResponseData = null;
            CmdNumber++;
            var startTime = DateTime.Now;
            _logUtil.Info("ExecutLongCMD", cmd);

            CmdType = cmdType;
            _serialPort.WriteLine(cmd);
            while (true)
            {
                try
                {
                    if ((DateTime.Now - startTime).TotalMilliseconds > timeout)
                    {
                        break;
                    }

                    if (!IsExecuting)
                        break;

                    //休眠10毫秒
                    Thread.Sleep(10);
                }
                catch (Exception) { }
            }
            IsExecuting = false;
            _logUtil.Info("CmdResponseData", CmdResponseData == null ? "" : CmdResponseData);

            return CmdResponseData;
        }

        #region 通用命令返回处理

        public bool GetCMDStatus(string cmdType, string data, out string[] cmdStatus, out Dictionary<string, string> cmdParameter)
        {
            cmdStatus = null;
            cmdParameter = null;

            try
            {
                int startIndex = data.LastIndexOf("@");
                int endIndex = data.LastIndexOf("#");

                // If "#" is missing or comes before "@", Substring throws and the catch returns
                // false with both outputs null. A reply with too few fields also ends in the
                // catch.
                var cmdContent = data.Substring(startIndex + 1, endIndex - startIndex - 1);
                cmdStatus = cmdContent.Split(',');
                if (cmdStatus[0].ToUpper() == cmdType.ToUpper())
                {
                    if (cmdStatus[1].ToUpper() == "OK" || (cmdStatus[0].ToUpper() == "CMD" && cmdStatus[2].ToUpper() == "OK"))
                    {
                        cmdParameter = GetCMDDictionary(data);
                        return true;
                    }
                }
            }
            catch (Exception) { }

            return false;
        }

        /// <summary>
        /// Builds key/value pairs from every line of the form "key: value" in the whole reply,
        /// splitting each line at its first colon.
        /// </summary>
        private static Dictionary<string, string> GetCMDDictionary(string data)
        {
            var dic = new Dictionary<string, string>();
            try
            {
                // Splits on each character of Environment.NewLine, which can leave empty pieces;
                // the check below skips them.
                var arrayData = data.Replace("：", ":").Split(Environment.NewLine.ToCharArray()); //全角:冒号，预防格式问题
                foreach (var d in arrayData)
                {
                    if (!string.IsNullOrEmpty(d) && d.Contains(":"))
                    {
                        int index = d.IndexOf(":");
                        if (index > 0)
                        {
                            // Add throws on a repeated key, and the catch then returns the pairs
                            // gathered up to that point.
                            dic.Add(d.Substring(0, index).Trim(), d.Length > (index + 1) ? d.Substring(index + 1).Trim() : "");
                        }
                    }
                }
            }
            catch (Exception) { }

            return dic;
        }
        #endregion

        /// <summary>
        /// Clearing IsRunning ends the loop task and makes the receive handler ignore data.
        /// OnClosed fires even if the port was never open.
        /// </summary>
        public void Dispose()
        {
            IsRunning = false;
            if (_serialPort != null)
            {
                if (_serialPort.IsOpen)
                {
                    try
                    {
                        _logUtil.Info("Dispose", "关闭串口：" + _serialPort.PortName + "(" + _serialPort.BaudRate.ToString() + ")");
                        _serialPort.Close();
                        _serialPort.Dispose();
                        _logUtil.Info("Dispose", "关闭串口成功！");
                    }
                    catch (Exception ex)
                    {
                        _logUtil.Error(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message.ToString());
                    }
                }
            }

            OnClosed?.Invoke();
        }

        /// <summary>
        /// Returns an empty string when there is no port object; BaudRate returns -1 in the same
        /// case.
        /// </summary>
        public string PortName
        {
            get
            {
                try
                {
                    if (_serialPort != null)
                        return _serialPort.PortName;
                }
                catch (Exception) { }
                return string.Empty;
            }
        }

        public int BaudRate
        {
            get
            {
                try
                {
                    if (_serialPort != null)
                        return _serialPort.BaudRate;
                }
                catch (Exception) { }
                return -1;
            }
        }
    }
}
