/*
 * Runs command and response exchanges with a device over one serial port. The port's DataReceived
 * handler decodes incoming bytes as ASCII and queues them. A background loop started by Start
 * dequeues each chunk, raises OnRevData and, while a command is executing, collects chunks until a
 * frame starting with "@" plus the command type and ending with "#" arrives. The ExecutCMD
 * overloads and ExecutLongCMD share IsExecuting, CmdType, CmdResponseData and CmdNumber with that
 * loop: each one resets them, writes the command, then waits until the loop clears IsExecuting or
 * a timeout passes. Start must succeed before any command is sent, and Dispose stops the loop and
 * closes the port.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

using PritaLia.Common;

using PELRIFEN.SerialPort;

namespace PritaLia.SerialPortUtility
{
    public class SerialPortHelper
    {
        private SerialPort _serialPort;

        private LogUtil _logUtil = new LogUtil(typeof(SerialPortHelper));

        /// <summary>
        /// Passes data from the DataReceived handler to the loop started by Start. Each chunk is
        /// whatever the port had buffered at that moment, so a chunk need not be a whole line.
        /// </summary>
        private BufferMQ<string> _bufferMQ = new BufferMQ<string>();

        public bool IsRunning { get; private set; }

        /// <summary>
        /// The consumer loop; it runs until IsRunning becomes false.
        /// </summary>
        public Task _Task = null;

        public event Action OnRunning;
        public event Action OnClosed;

        /// <summary>
        /// 接收消息
        /// </summary>
        public event Action<string> OnRevData;

        /// <summary>
        /// 命令
        /// </summary>
        private string CmdType = null;

        /// <summary>
        /// 命令响应数据
        /// </summary>
        private string CmdResponseData = null;

        /// <summary>
        /// Counts the commands sent. The consumer starts a new response when it changes, so text
        /// collected for a command that timed out is not carried into the next one.
        /// </summary>
        private int CmdNumber = 0;

        /// <summary>
        /// 串口响应超时时间
        /// </summary>
        public long TimeOut = 3000;

        /// <summary>
        /// 最大错误次数
        /// </summary>
        public readonly int Error_MAX = 10;

        /// <summary>
        /// Only configures the port; nothing is opened until Start. Reads and writes time out after
        /// one second. The handler is attached here but ignores data until IsRunning is true.
        /// </summary>
        public SerialPortHelper(string portName, int baudRate)
        {
            IsRunning = false;
            this._serialPort = new SerialPort();
            this._serialPort.PortName = portName;
            this._serialPort.BaudRate = baudRate;
            this._serialPort.ReadTimeout = 1 * 1000;
            this._serialPort.WriteTimeout = 1 * 1000;
            this._serialPort.DataReceived += _serialPort_DataReceived;
        }

        /// <summary>
        /// 获取串口列表
        /// </summary>
        /// <returns></returns>
        public static string[] GetCOM()
        {
            // Returns null, not an empty array, when there are no ports or listing them fails.
            // Otherwise it returns the names in the reverse of the order GetPortNames gave.
            string[] portNames = null;

            try
            {
                string[] coms = SerialPort.GetPortNames();
                if (coms != null && coms.Length > 0)
                {
                    Array.Reverse(coms);
                    portNames = coms;
                }
            }
            catch (Exception ex)
            {

            }

            return portNames;

        }

        /// <summary>
        /// 打开串口
        /// </summary>
        /// <returns></returns>
        public bool Start()
        {
            try
            {
                // A second call while running returns true without opening the port again or
                // starting another loop.
                if (this.IsRunning)
                {
                    return true;
                }
                _logUtil.Info(nameof(Start), "打开串口：" + this._serialPort.PortName + "(" + this._serialPort.BaudRate + ")");

                var time = DateTime.Now;
                bool isOpen = false;
                // Open throws while the port is busy or not ready, so it is retried every 100 ms
                // for up to five seconds.
                while ((DateTime.Now - time).TotalSeconds < 5 && !isOpen) //等待打开串口           
                {
                    try
                    {
                        this._serialPort.Open();
                        isOpen = true;
                    }
                    catch
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                }

                if (!isOpen)
                {
                    _logUtil.Info(nameof(Start), "无法打开串口！（设备未就绪/被占用）");
                }

                // The port state decides the result. A failed open returns false without starting
                // the loop.
                if (!this._serialPort.IsOpen)
                {
                    return false;
                }

                _logUtil.Info(nameof(Start), "打开串口成功！");
                this.IsRunning = true;

                OnRunning?.Invoke();

                _Task = new Task(() =>
                {
                    // sb gathers one command's response across chunks, and cmdNumber is the loop's
                    // copy of CmdNumber for detecting a new command.
                    StringBuilder sb = new StringBuilder();
                    int cmdNumber = 0;
                    while (this.IsRunning)
                    {
                        try
                        {
                            string data = null;
                            // Polls the queue, sleeping 10 ms after handling a chunk and 100 ms
                            // when the queue is empty.
                            if (this._bufferMQ.Count > 0)
                            {
                                data = this._bufferMQ.DeQueue();
                            }

                            if (!string.IsNullOrEmpty(data))
                            {
                                // Chunks that arrive while no command is executing are only passed
                                // on to OnRevData.
                                if (this.IsExecuting)
                                {
                                    if (cmdNumber != this.CmdNumber)
                                    {
                                        sb.Clear();
                                        cmdNumber = this.CmdNumber;
                                    }
                                    sb.Append(data);
                                    if (!string.IsNullOrEmpty(this.CmdType))
                                    {
                                        // Only the latest chunk is searched, while sb holds every
                                        // chunk since the command started. The command ends only
                                        // if "@" + CmdType and a later "#" arrive in the same
                                        // chunk; chunk "@VER,OK#" gives start 0, end 7. The
                                        // command filter hands over whole lines, and a status
                                        // frame is one line.
                                        int start = data.IndexOf("@" + this.CmdType);
                                        int end = data.IndexOf("#");

                                        if (start != -1 && end != -1 && end > start)
                                        {
                                            // The response is stored before the flag is cleared,
                                            // so a waiter that sees the flag finds the response.
                                            this.CmdResponseData = sb.ToString();
                                            this.IsExecuting = false;
                                            sb.Clear();
                                        }
                                    }
                                }

                                // Every chunk reaches OnRevData, including the one that completes
                                // a command.
                                OnRevData?.Invoke(data);
                                System.Threading.Thread.Sleep(10);
                            }
                            else
                            {
                                System.Threading.Thread.Sleep(100);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors are logged, and the loop goes on with the next chunk.
                            _logUtil.Error(MethodBase.GetCurrentMethod().Name, ex.StackTrace + ex.Message);
                        }
                    }
                });
                _Task.Start();

                return true;
            }
            catch (Exception ex)
            {
                _logUtil.Error(MethodBase.GetCurrentMethod().Name, ex.StackTrace + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Runs on the port's event thread. It reads exactly the bytes buffered at that moment and
        /// decodes them as ASCII, so any byte above 127 becomes '?'.
        /// </summary>
        private void _serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // Locking on the helper keeps two handler runs from interleaving their reads and
                // enqueues.
                lock (this)
                {
                    if (!this.IsRunning)
                    {
                        return;
                    }

                    if (this._serialPort.IsOpen)
                    {
                        var buffer = new byte[this._serialPort.BytesToRead];
                        int read = this._serialPort.Read(buffer, 0, buffer.Length);
                        var response = Encoding.ASCII.GetString(buffer, 0, read);
                        if (!string.IsNullOrEmpty(response))
                        {
                            this._bufferMQ.Enqueue(response);
                        }

                        this._logUtil.Debug(null, response);
                    }
                }
            }
            catch (Exception ex)
            {
                _logUtil.Error(MethodBase.GetCurrentMethod().Name, ex.StackTrace + ex.Message);
            }
        }


        /// <summary>
        /// True from the moment a command is sent until the loop sees its end frame or the sender's
        /// wait ends.
        /// </summary>
        public bool IsExecuting { get; private set; }

        /// <summary>
        /// Non-blocking form. It returns true once the command is written, and a separate task
        /// waits up to TimeOut milliseconds before passing the response, or null if none arrived,
        /// to action. It returns false without sending when the port is not running or cmd is null.
        /// </summary>
        public bool ExecutCMD(string cmdType, string cmd, Action<string> action)
        {
            if (!this.IsRunning)
            {
                return false;
            }

            if (cmd == null) return false;

            // Set before the queue is cleared and the command written, so the loop collects from
            // the first reply chunk on.
            this.IsExecuting = true;

            // Old chunks in the queue and in the port's input buffer are discarded, so they cannot
            // be taken as the reply.
            this._bufferMQ.Clear();
            this.CmdResponseData = null;
            // Raising the counter makes the loop drop any text it gathered for an earlier command.
            this.CmdNumber++;

            var time = DateTime.Now;
            this._logUtil.Info(nameof(ExecutCMD), cmd);
            this.CmdType = cmdType;
            this._serialPort.DiscardInBuffer();
            this._serialPort.DiscardOutBuffer();
            // WriteLine sends cmd followed by the port's NewLine string.
            this._serialPort.WriteLine(cmd);

            new Task(() =>
            {
                while (true)
                {
                    try
                    {
                        if ((DateTime.Now - time).TotalMilliseconds > this.TimeOut)
                        {
                            break;
                        }

                        if (!this.IsExecuting)
                        {
                            break;
                        }

                        System.Threading.Thread.Sleep(10);
                    }
                    catch (Exception ex)
                    {

                    }
                }

                // Cleared after a timeout as well, so chunks that arrive later are no longer
                // collected.
                this.IsExecuting = false;
                this._logUtil.Info(nameof(this.CmdResponseData), this.CmdResponseData == null ? "" : this.CmdResponseData);

                action?.Invoke(this.CmdResponseData);
            }).Start();

            return true;
        }

        /// <summary>
        /// Blocking form. With isWaitResponse true, it checks every 10 ms until the loop stores a
        /// response or TimeOut milliseconds pass, and returns null on timeout. With false it
        /// returns at once, usually null, and clears IsExecuting straight away, so no reply is
        /// collected.
        /// </summary>
        public string ExecutCMD(string cmdType, string cmd, bool isWaitResponse)
        {
            if (!this.IsRunning)
            {
                return null;
            }

            if (cmd == null) return null;

            this.IsExecuting = true;

            this._bufferMQ.Clear();
            this.CmdResponseData = null;
            this.CmdNumber++;

            var time = DateTime.Now;
            this._logUtil.Info(nameof(ExecutCMD), cmd);
            this.CmdType = cmdType;
            this._serialPort.DiscardInBuffer();
            this._serialPort.DiscardOutBuffer();
            this._serialPort.WriteLine(cmd);

            while (isWaitResponse)
            {
                try
                {
                    if ((DateTime.Now - time).TotalMilliseconds > this.TimeOut)
                    {
                        break;
                    }

                    if (!this.IsExecuting)
                    {
                        break;
                    }

                    System.Threading.Thread.Sleep(10);
                }
                catch (Exception ex)
                {

                }
            }

            this.IsExecuting = false;

            if (isWaitResponse)
            {
                this._logUtil.Info(nameof(this.CmdResponseData), this.CmdResponseData == null ? "" : this.CmdResponseData);
            }
            return this.CmdResponseData;
        }

        /// <summary>
        /// 尝试执行到底，执行成功返回结果
        /// </summary>
        /// <param name="cmdType"></param>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public string TryExecutCMD(string cmdType, string cmd)
        {
            // Sends the command up to Error_MAX times, each attempt waiting up to TimeOut, and
            // stops once GetCMDStatus reports success. It returns the last reply even if no
            // attempt succeeded, or null if the last attempt timed out.
            int num = 0;
            string data = null;
            while (num < this.Error_MAX)
            {
                data = this.ExecutCMD(cmdType, cmd, true);
                if (!string.IsNullOrEmpty(data))
                {
                    string[] cmdArr = null;
                    Dictionary<string, string> cmdParameter = null;
                    if (this.GetCMDStatus(cmdType, data, out cmdArr, out cmdParameter))
                    {
                        break;
                    }
                }
                num++;
            }
            return data;
        }

        /// <summary>
        /// Works like the blocking ExecutCMD with waiting always on, except that the caller gives
        /// the timeout in milliseconds instead of using TimeOut.
        /// </summary>
        public string ExecutLongCMD(string cmdType, string cmd, long timeout)
        {
            if (!this.IsRunning)
            {
                return null;
            }

            if (cmd == null) return null;

            this.IsExecuting = true;

            this._bufferMQ.Clear();
            this.CmdResponseData = null;
            this.CmdNumber++;

            var time = DateTime.Now;
            this._logUtil.Info(nameof(ExecutLongCMD), cmd);
            this.CmdType = cmdType;
            this._serialPort.DiscardInBuffer();
            this._serialPort.DiscardOutBuffer();
            this._serialPort.WriteLine(cmd);

            while (true)
            {
                try
                {
                    if ((DateTime.Now - time).TotalMilliseconds > timeout)
                    {
                        break;
                    }

                    if (!this.IsExecuting)
                    {
                        break;
                    }

                    System.Threading.Thread.Sleep(10);
                }
                catch (Exception ex)
                {

                }
            }

            this.IsExecuting = false;

            this._logUtil.Info(nameof(this.CmdResponseData), this.CmdResponseData == null ? "" : this.CmdResponseData);

            return CmdResponseData;
        }

        public bool GetCMDStatus(string cmdType, string data, out string[] cmdStatus, out Dictionary<string, string> cmdParameter)
        {
            cmdStatus = null;
            cmdParameter = null;
            try
            {
                int start = data.LastIndexOf("@");
                int end = data.LastIndexOf("#");

                var cmdContent = data.Substring(start + 1, end - start - 1);
                cmdStatus = cmdContent.Split(new char[] { ',' });

                if (cmdStatus[0].ToUpper() == cmdType.ToUpper())
                {
                    if (cmdStatus[1].ToUpper() == "OK" || (cmdStatus[0].ToUpper() == "CMD" && cmdStatus[2].ToUpper() == "OK"))
                    {
                        // Parameters are parsed from the whole reply, not just from the frame.
                        cmdParameter = SerialPortHelper.GetCMDDictionary(data);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {

            }
            return false;
        }

        /// <summary>
        /// Turns each "key: value" line into an entry, splitting at the first colon and trimming
        /// both sides; a full-width colon counts as a colon. The text is split on each NewLine
        /// character separately, so CRLF leaves empty pieces, which are skipped. "Ver: 2.0.2" gives
        /// key "Ver" and value "2.0.2". A repeated key makes Add throw, which ends parsing and
        /// returns the entries added so far.
        /// </summary>
        private static Dictionary<string, string> GetCMDDictionary(string data)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();

            try
            {
                foreach (var item in data.Replace("：", ":").Split(System.Environment.NewLine.ToCharArray()))
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        if (item.Contains(":"))
                        {
                            var index = item.IndexOf(':');
                            if (index > 0)
                            {
                                dic.Add(item.Substring(0, index).Trim(), item.Length > index + 1 ? item.Substring(index + 1).Trim() : "");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }

            return dic;
        }

        /// <summary>
        /// Clearing IsRunning first stops the loop and makes the handler ignore further data.
        /// OnClosed is raised even if the port was never open.
        /// </summary>
        public void Dispose()
        {
            this.IsRunning = false;
            if (this._serialPort != null && this._serialPort.IsOpen)
            {
                try
                {
                    this._logUtil.Info(nameof(Dispose), "关闭串口：" + this._serialPort.PortName + "(" + this._serialPort.BaudRate + ")");

                    this._serialPort.Close();
                    this._serialPort.Dispose();

                    this._logUtil.Info(nameof(Dispose), "关闭串口成功！");

                }
                catch (Exception ex)
                {
                    _logUtil.Error(MethodBase.GetCurrentMethod().Name, ex.Message);
                }
            }

            OnClosed?.Invoke();
        }

        public string PortName
        {
            get
            {
                try
                {
                    if (this._serialPort != null)
                    {
                        return this._serialPort.PortName;
                    }
                }
                catch (Exception ex)
                {

                }
                // Returned when no port object exists or reading the name fails.
                return string.Empty;
            }
        }

        public int BaudRate
        {
            get
            {
                try
                {
                    if (this._serialPort != null)
                    {
                        return this._serialPort.BaudRate;
                    }
                }
                catch (Exception ex)
                {

                }
                // Returned when no port object exists or reading the rate fails.
                return -1;
            }
        }

    }
}
