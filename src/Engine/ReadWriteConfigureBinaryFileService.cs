/*
 * Reads and writes a configuration binary on a device over a serial port, using ASCII frames of
 * the form @TYPE,fields,CRC#\r\n that are built and parsed as hex strings. A read opens the port
 * and sends UPR, waiting for UPS to learn the package count. It then sends RER for packages 1..N,
 * each answered by DAE whose content field is appended to the result, and finishes with an
 * unacknowledged END. A write sends UPW, whose UPD reply gives the package length, splits the file
 * into _configPackageItems, sends VEW with the package count, then sends DAW for whatever package
 * the device asks for in each REW reply until it answers END. Both close the port in finally and
 * report only through the events, raised on the calling thread, which is a new thread for the
 * Async variants.
 */
using System;
using System.Linq;
using System.IO.Ports;
using PritaLia.Common;
using System.Reflection;
using System.Collections.Generic;
using System.Threading;
using System.Text;

namespace PritaLia.Engine
{
    /// <summary>
    /// 读写配置二进制文件服务类
    /// </summary>
    public class ReadWriteConfigureBinaryFileService
    {
        #region Field
        private LogUtil _logUtil = new LogUtil(typeof(ReadWriteConfigureBinaryFileService));
        /// <summary>
        /// Replaced by a freshly configured port at the start of each read or write and disposed at
        /// its end; SendBytes and SendBytesByDAE use whichever instance is current.
        /// </summary>
        private SerialPort _serialPort = new SerialPort();
        /// <summary>
        /// Filled by the write path before VEW and DAW frames are built; SendVEWCommand sends its
        /// count and SendDAWCommand indexes it, so neither is meaningful before SplitBinaryData has
        /// run.
        /// </summary>
        private List<byte[]> _configPackageItems = new List<byte[]>();
        /// <summary>
        /// Hex text of the frame delimiters, used to locate a frame inside hex-encoded response
        /// text; each is two hex characters, which GetResponseCommand relies on when it uses the
        /// begin mark length to include the end mark.
        /// </summary>
        private readonly String _beginMark = BytesUtil.ToHexString(UTF8Encoding.ASCII.GetBytes("@"));
        private readonly String _endMark = BytesUtil.ToHexString(UTF8Encoding.ASCII.GetBytes("#"));
        #endregion

        #region Constructure
        public ReadWriteConfigureBinaryFileService() { }
        #endregion

        #region Properity
        /// <summary>
        /// Copied into a new SerialPort at the start of each read or write, so changes take effect
        /// on the next call.
        /// </summary>
        public String PortName { get; set; }
        public int BaudRate { get; set; }

        /// <summary>
        /// 读取事件处理程序（Item1：是否完成，Item2：文件内容信息【不为空表示已成功读取】）
        /// </summary>
        public event Action<Boolean, Byte[]> OnRead;
        /// <summary>
        /// 读取进度通知事件处理内容（范围：1-100）
        /// </summary>
        public event Action<int> OnReadProgress;

        /// <summary>
        /// 写入事件处理程序（Item1：是否完成）
        /// </summary>
        public event Action<Boolean> OnWrite;
        /// <summary>
        /// 写入进度通知事件处理内容（范围：1-100）
        /// </summary>
        public event Action<int> OnWriteProgress; 
        #endregion

        #region Interface
        /// <summary>
        /// 读取配置二进制文件
        /// </summary>
        public void ReadConfigureBinaryFile()
        {
            #region Init SerialPort
            this._serialPort = new SerialPort();
            this._serialPort.PortName = this.PortName;
            this._serialPort.BaudRate = this.BaudRate;
            // A one-second limit keeps a single Write or Read from blocking; waiting for replies
            // is done by polling in SendBytes.
            this._serialPort.ReadTimeout = 1000;
            this._serialPort.WriteTimeout = 1000;
            _logUtil.Info(MethodBase.GetCurrentMethod().Name, "打开串口：" + this._serialPort.PortName + "(" + this._serialPort.BaudRate.ToString() + ")");

            DateTime dtStartOpenPort = DateTime.Now;
            bool isOpenSuccess = false;
            // Open is retried every 100 ms for up to five seconds, with its exceptions swallowed,
            // so a port that is busy for a moment can still be opened.
            while ((DateTime.Now - dtStartOpenPort).TotalSeconds < 5 && !isOpenSuccess)
            {
                try
                {
                    this._serialPort.Open();
                    isOpenSuccess = true;
                }
                catch
                {
                    Thread.Sleep(100);
                }
            }

            if (!isOpenSuccess) _logUtil.Info(MethodBase.GetCurrentMethod().Name, "无法打开串口！（设备未就绪/被占用）");
            // On failure OnRead(false, null) is raised and the method returns at once.
            if (!this._serialPort.IsOpen)
            {
                if (this.OnRead != null) OnRead(false, null);
                return;
            }
            _logUtil.Info(MethodBase.GetCurrentMethod().Name, "打开串口成功！");
            #endregion

            // Set only after END has been written, so any exception before that leaves it false
            // and the failure branch at the end runs.
            Boolean isTransferComplete = false;
            Byte[] configFileContent = null;

            try
            {
                #region UPR
                String outType = null;
                String outCommand = null;
                String[] outParameters = null;
                // UPS reply parameters are hex of ASCII text; the third and fourth hold decimal
                // counts, and the third drives how many RER requests follow. A missing or
                // non-numeric field throws and ends the read as a failure.
                if (!this.SendBytes(SendUPRCommand(), new String[] { BytesUtil.ToHexString(UTF8Encoding.ASCII.GetBytes("UPS")) }, out outType, out outCommand, out outParameters))
                {
                    throw new Exception("发送的请求读取配置指令失败！");
                }
                String strPackageTotal = UTF8Encoding.ASCII.GetString(BytesUtil.FromHexString(outParameters[0]));
                String strLineTotal = UTF8Encoding.ASCII.GetString(BytesUtil.FromHexString(outParameters[1]));
                int packageTotal = Convert.ToInt32(UTF8Encoding.ASCII.GetString(BytesUtil.FromHexString(outParameters[2])));
                int lineTotal = Convert.ToInt32(UTF8Encoding.ASCII.GetString(BytesUtil.FromHexString(outParameters[3])));
                #endregion

                #region RER
                List<byte[]> contentItems = new List<byte[]>();
                // Package numbers on the wire are 1-based, hence i + 1.
                for (int i = 0; i < packageTotal; i++)
                {
                    outType = null;
                    outCommand = null;
                    outParameters = null;
                    // DAE replies are parsed by GetResponseDAECommand, whose fourth parameter is
                    // the content field as hex.
                    if (!this.SendBytesByDAE(SendRERCommand(i + 1), new String[] { BytesUtil.ToHexString(UTF8Encoding.ASCII.GetBytes("DAE")) }, out outType, out outCommand, out outParameters))
                    {
                        throw new Exception("发送的请求读取配置指令失败！");
                    }
                    // Example: 3 packages give 33, 66 and 100. The float cast keeps the division
                    // from truncating to 0.
                    int progress = (int)(((float)(i + 1) / packageTotal) * 100);
                    _logUtil.Info(MethodBase.GetCurrentMethod().Name, "progress:  " + progress);
                    if (progress > 100) progress = 100;
                    if (this.OnReadProgress != null) OnReadProgress(progress);

                    // Content is decoded from hex to raw bytes and kept in package order for
                    // concatenation below.
                    contentItems.Add(BytesUtil.FromHexString(outParameters[3]));
                }
                #endregion

                #region END
                outType = null;
                outCommand = null;
                outParameters = null;
                byte[] command = SendENDCommand();
                // END is written directly, with no reply awaited; the pause gives it time to leave
                // before finally discards the output buffer and closes the port.
                this._serialPort.Write(command, 0, command.Length);
                _logUtil.Info(MethodBase.GetCurrentMethod().Name, "Write:" + BytesUtil.ToHexString(command));
                Thread.Sleep(100);
                #endregion

                isTransferComplete = true;

                #region Report Read Result
                int fileTotalLength = 0;
                // Total length is summed first so the result can be allocated once and filled with
                // Buffer.BlockCopy; zero packages yield an empty array, not null.
                foreach (byte[] item in contentItems) if (item != null) fileTotalLength += item.Length;
                configFileContent = new byte[fileTotalLength];
                int fileIndex = 0;
                foreach (byte[] item in contentItems)
                {
                    if (item != null)
                    {
                        Buffer.BlockCopy(item, 0, configFileContent, fileIndex, item.Length);
                        fileIndex += item.Length;
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                _logUtil.Error(MethodBase.GetCurrentMethod().Name, ex.Message);
            }
            finally
            {
                // DiscardInBuffer and DiscardOutBuffer throw on a closed port, so they run only
                // while it is open; Dispose runs either way.
                if (this._serialPort.IsOpen)
                {
                    _logUtil.Info(MethodBase.GetCurrentMethod().Name, "关闭串口：" + this._serialPort.PortName + "(" + this._serialPort.BaudRate.ToString() + ")");
                    this._serialPort.DiscardInBuffer();
                    this._serialPort.DiscardOutBuffer();
                    this._serialPort.Close();
                }
                this._serialPort.Dispose();
                _logUtil.Info(MethodBase.GetCurrentMethod().Name, "关闭串口成功！");
            }

            if (isTransferComplete)
            {
                _logUtil.Info(MethodBase.GetCurrentMethod().Name, "文件传输成功！");
                // Subscribers get a last progress of 100 before OnRead delivers the assembled
                // bytes.
                if (this.OnReadProgress != null) OnReadProgress(100);
                Thread.Sleep(100);
                if (this.OnRead != null) OnRead(true, configFileContent);
            }
            else
            {
                _logUtil.Info(MethodBase.GetCurrentMethod().Name, "文件传输失败！");
                if (this.OnRead != null) OnRead(false, null);
            }
        }
        /// <summary>
        /// 读取配置二进制文件
        /// </summary>
        public void ReadConfigureBinaryFileAsync()
        {
            // Runs the whole read on a new thread; results arrive only through OnRead and the
            // progress event, on that thread.
            Thread thread = new Thread(new ThreadStart(() => { this.ReadConfigureBinaryFile(); }));
            thread.Start();
        }
        /// <summary>
        /// 写入配置二进制文件
        /// </summary>
        public void WriteConfigureBinaryFile(Byte[] fileContext)
        {
            #region Init SerialPort
            // Same port setup and five-second open retry as the read path, reporting
            // OnWrite(false) if the port cannot be opened.
            this._serialPort = new SerialPort();
            this._serialPort.PortName = this.PortName;
            this._serialPort.BaudRate = this.BaudRate;
            this._serialPort.ReadTimeout = 1000;
            this._serialPort.WriteTimeout = 1000;
            _logUtil.Info(MethodBase.GetCurrentMethod().Name, "打开串口：" + this._serialPort.PortName + "(" + this._serialPort.BaudRate.ToString() + ")");

            DateTime dtStartOpenPort = DateTime.Now;
            bool isOpenSuccess = false;
            while ((DateTime.Now - dtStartOpenPort).TotalSeconds < 5 && !isOpenSuccess)
            {
                try
                {
                    this._serialPort.Open();
                    isOpenSuccess = true;
                }
                catch
                {
                    Thread.Sleep(100);
                }
            }

            if (!isOpenSuccess) _logUtil.Info(MethodBase.GetCurrentMethod().Name, "无法打开串口！（设备未就绪/被占用）");
            if (!this._serialPort.IsOpen)
            {
                if (this.OnWrite != null) OnWrite(false);
                return;
            }
            _logUtil.Info(MethodBase.GetCurrentMethod().Name, "打开串口成功！");
            #endregion

            Boolean isTransferComplete = false;

            try
            {
                #region UPW
                String outType = null;
                String outCommand = null;
                String[] outParameters = null;
                // The UPD reply's third parameter is the package length as ASCII decimal, which
                // sets the size SplitBinaryData cuts the file into.
                if (!SendBytes(SendUPWCommand(), new String[] { BytesUtil.ToHexString(UTF8Encoding.ASCII.GetBytes("UPD")) }, out outType, out outCommand, out outParameters))
                {
                    throw new Exception("发送的请求写入配置指令失败！");
                }
                String strPackageTotal = UTF8Encoding.ASCII.GetString(BytesUtil.FromHexString(outParameters[0]));
                String strLineTotal = UTF8Encoding.ASCII.GetString(BytesUtil.FromHexString(outParameters[1]));
                int packageLength = Convert.ToInt32(UTF8Encoding.ASCII.GetString(BytesUtil.FromHexString(outParameters[2])));

                this._configPackageItems = this.SplitBinaryData(fileContext, packageLength);
                #endregion

                #region VEW
                outType = null;
                outCommand = null;
                outParameters = null;
                // VEW announces the package count; the REW reply's second parameter is the first
                // package number the device wants.
                if (!SendBytes(SendVEWCommand(), new String[] { BytesUtil.ToHexString(UTF8Encoding.ASCII.GetBytes("REW")) }, out outType, out outCommand, out outParameters))
                {
                    throw new Exception("发送的请求写入配置指令失败！");
                }
                int packageIndex = Convert.ToInt32(UTF8Encoding.ASCII.GetString(BytesUtil.FromHexString(outParameters[1])));
                #endregion

                #region DAW
                DateTime dtBegin = DateTime.Now;
                // The exchange is bounded at five minutes overall, checked between DAW exchanges;
                // if that runs out without END, isTransferComplete stays false and the write
                // reports failure.
                while ((DateTime.Now - dtBegin).TotalMinutes < 5)
                {
                    outType = null;
                    outCommand = null;
                    outParameters = null;
                    // Either REW or END is accepted as the reply to a DAW frame; anything else,
                    // after three attempts, throws.
                    if (!SendBytes(SendDAWCommand(packageIndex), new String[] { BytesUtil.ToHexString(UTF8Encoding.ASCII.GetBytes("REW")), BytesUtil.ToHexString(UTF8Encoding.ASCII.GetBytes("END")) }, out outType, out outCommand, out outParameters))
                    {
                        throw new Exception("发送的请求写入配置指令失败！");
                    }
                    if (String.IsNullOrWhiteSpace(outType))
                    {
                        throw new Exception("发送的请求写入配置指令失败！");
                    }
                    // END from the device is the only way the write is marked complete.
                    if (outType == BytesUtil.ToHexString(UTF8Encoding.ASCII.GetBytes("END")))
                    {//全部写入完毕
                        isTransferComplete = true;
                        break;
                    }
                    // REW carries the next package number in its second parameter, which the next
                    // DAW sends; the device thus drives the order and can ask for the same package
                    // again.
                    if (outType == BytesUtil.ToHexString(UTF8Encoding.ASCII.GetBytes("REW")))
                    {//单个包写入完成
                        packageIndex = Convert.ToInt32(UTF8Encoding.ASCII.GetString(BytesUtil.FromHexString(outParameters[1])));
                        int progress = (int)(((float)(packageIndex + 1) / this._configPackageItems.Count) * 100);
                        _logUtil.Info(MethodBase.GetCurrentMethod().Name, "进度:  " + progress);
                        // Example: with 4 packages, a REW asking for package 4 gives (4 + 1) / 4 *
                        // 100 = 125, clamped to 100.
                        if (progress > 100) progress = 100;
                        if (this.OnWriteProgress != null) OnWriteProgress(progress);
                        continue;
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                _logUtil.Error(MethodBase.GetCurrentMethod().Name, ex.Message);
            }
            finally
            {
                if (this._serialPort.IsOpen)
                {
                    _logUtil.Info(MethodBase.GetCurrentMethod().Name, "关闭串口：" + this._serialPort.PortName + "(" + this._serialPort.BaudRate.ToString() + ")");
                    this._serialPort.DiscardInBuffer();
                    this._serialPort.DiscardOutBuffer();
                    this._serialPort.Close();
                }
                this._serialPort.Dispose();
                _logUtil.Info(MethodBase.GetCurrentMethod().Name, "关闭串口成功！");
            }

            // Same reporting order as the read: progress 100, a short pause, then OnWrite(true).
            if (isTransferComplete)
            {
                _logUtil.Info(MethodBase.GetCurrentMethod().Name, "文件传输成功！");
                if (this.OnWriteProgress != null) OnWriteProgress(100);
                Thread.Sleep(100);
                if (this.OnWrite != null) OnWrite(true);
            }
            else
            {
                _logUtil.Info(MethodBase.GetCurrentMethod().Name, "文件传输失败！");
                if (this.OnWrite != null) OnWrite(false);
            }
        }
        /// <summary>
        /// 写入配置二进制文件
        /// </summary>
        public void WriteConfigureBinaryFileAsync(Byte[] fileContext)
        {
            // fileContext is captured by the lambda; the write and its events run on the new
            // thread.
            Thread thread = new Thread(new ThreadStart(() => { this.WriteConfigureBinaryFile(fileContext); }));
            thread.Start();
        }
        #endregion

        #region Other Method
        /// <summary>
        /// 请求读取配置指令（UPR）
        /// </summary>
        /// <returns></returns>
        private byte[] SendUPRCommand()
        {
            String hex = String.Empty;

            // Every builder follows this shape: hex of '@TYPE,', then each data field with a
            // trailing comma, then CRC.GetCRC over all of that hex, then '#\r\n'. The CRC thus
            // covers from '@' through the last comma, the same span GetResponseCommand checks on
            // replies.
            hex += BytesUtil.ToHexString(UTF8Encoding.ASCII.GetBytes("@UPR,"));
            //数据域
            hex += BytesUtil.ToHexString(UTF8Encoding.ASCII.GetBytes("000000,"));

            //CRC校验
            String crc = CRC.GetCRC(hex);
            return BytesUtil.FromHexString(hex + crc + BytesUtil.ToHexString(UTF8Encoding.ASCII.GetBytes("#\r\n")));
        }
        /// <summary>
        /// 请求读取数据包指令（RER）
        /// </summary>
        /// <returns></returns>
        private byte[] SendRERCommand(int packageIndex)
        {
            String hex = String.Empty;

            hex += BytesUtil.ToHexString(UTF8Encoding.ASCII.GetBytes("@RER,"));
            //数据域
            hex += BytesUtil.ToHexString(UTF8Encoding.ASCII.GetBytes(String.Format("{0},", packageIndex)));

            //CRC校验
            String crc = CRC.GetCRC(hex);
            return BytesUtil.FromHexString(hex + crc + BytesUtil.ToHexString(UTF8Encoding.ASCII.GetBytes("#\r\n")));
        }
        /// <summary>
        /// 请求数据重传指令（ERR）
        /// </summary>
        /// <param name="packageIndex"></param>
        /// <returns></returns>
        private byte[] SendERRCommand(int packageIndex)
        {
            String hex = String.Empty;

            hex += BytesUtil.ToHexString(UTF8Encoding.ASCII.GetBytes("@ERR,"));
            //数据域
            hex += BytesUtil.ToHexString(UTF8Encoding.ASCII.GetBytes(String.Format("{0},", packageIndex)));

            //CRC校验
            String crc = CRC.GetCRC(hex);
            return BytesUtil.FromHexString(hex + crc + BytesUtil.ToHexString(UTF8Encoding.ASCII.GetBytes("#\r\n")));
        }
        /// <summary>
        /// 请求通讯结束指令（END）
        /// </summary>
        /// <returns></returns>
        private byte[] SendENDCommand()
        {
            String hex = String.Empty;

            // END carries no data fields, so the CRC covers only '@END,'.
            hex += BytesUtil.ToHexString(UTF8Encoding.ASCII.GetBytes("@END,"));

            //CRC校验
            String crc = CRC.GetCRC(hex);
            return BytesUtil.FromHexString(hex + crc + BytesUtil.ToHexString(UTF8Encoding.ASCII.GetBytes("#\r\n")));
        }
        /// <summary>
        /// 请求写入配置指令（UPW）
        /// </summary>
        /// <returns></returns>
        private byte[] SendUPWCommand()
        {
            String hex = String.Empty;

            hex += BytesUtil.ToHexString(UTF8Encoding.ASCII.GetBytes("@UPW,"));
            //数据域
            hex += BytesUtil.ToHexString(UTF8Encoding.ASCII.GetBytes("000000,"));
            // An extra comma adds an empty field after '000000'.
            hex += BytesUtil.ToHexString(UTF8Encoding.ASCII.GetBytes(","));
            
            //CRC校验
            String crc = CRC.GetCRC(hex);
            return BytesUtil.FromHexString(hex + crc + BytesUtil.ToHexString(UTF8Encoding.ASCII.GetBytes("#\r\n")));
        }
        /// <summary>
        /// 请求写入数据包指令(VEW)
        /// </summary>
        /// <returns></returns>
        private byte[] SendVEWCommand()
        {
            String hex = String.Empty;

            hex += BytesUtil.ToHexString(UTF8Encoding.ASCII.GetBytes("@VEW,"));
            // The package count comes from _configPackageItems, so SplitBinaryData must have
            // filled it first; e.g. 2500 bytes at 1024 per package announce 3.
            hex += BytesUtil.ToHexString(UTF8Encoding.ASCII.GetBytes(String.Format("{0},", this._configPackageItems.Count)));

            //CRC校验
            String crc = CRC.GetCRC(hex);
            return BytesUtil.FromHexString(hex + crc + BytesUtil.ToHexString(UTF8Encoding.ASCII.GetBytes("#\r\n")));
        }
        /// <summary>
        /// 请求写入单个数据包指令(DAW)
        /// </summary>
        /// <returns></returns>
        public byte[] SendDAWCommand(int packageIndex)
        {
            // packageIndex is 1-based, as received from REW; a value outside 1..Count throws,
            // which the write loop turns into a failure.
            byte[] bufferItem = this._configPackageItems[packageIndex - 1];

            String hex = String.Empty;
            hex += BytesUtil.ToHexString(UTF8Encoding.ASCII.GetBytes("@DAW,"));
            //数据域
            hex += BytesUtil.ToHexString(UTF8Encoding.ASCII.GetBytes(String.Format("{0},", packageIndex)));
            // Fields are the package number and byte count as decimal text, then the raw package
            // bytes, so the content field itself may contain comma bytes.
            hex += BytesUtil.ToHexString(UTF8Encoding.ASCII.GetBytes(String.Format("{0},", bufferItem.Length)));
            hex += BytesUtil.ToHexString(bufferItem);
            hex += BytesUtil.ToHexString(UTF8Encoding.ASCII.GetBytes(","));
            //CRC校验
            String crc = CRC.GetCRC(hex);

            return BytesUtil.FromHexString(hex + crc + BytesUtil.ToHexString(UTF8Encoding.ASCII.GetBytes("#\r\n")));
        }
        /// <summary>
        /// 分包
        /// </summary>
        /// <param name="binaryData"></param>
        /// <param name="packageLength"></param>
        /// <returns></returns>
        private List<Byte[]> SplitBinaryData(Byte[] binaryData, int packageLength)
        {
            List<Byte[]> packageItems = new List<byte[]>();
            int fileLength = binaryData.Length;
            // Example: 2500 bytes with packageLength 1024 give pieces of 1024, 1024 and 452;
            // Math.Min shortens only the last. Empty input gives an empty list.
            for (int i = 0; i < fileLength; i += packageLength)
            {
                int length = Math.Min(packageLength, fileLength - i);
                byte[] bufferItem = new byte[length];
                Array.Copy(binaryData, i, bufferItem, 0, length);
                packageItems.Add(bufferItem);
            }
            return packageItems;
        }
        public bool SendBytes(byte[] commandBytes, String[] responseTypes, out String outType, out String outCommand, out String[] outParameters)
        {
            outType = null;
            outCommand = null;
            outParameters = null;

            // Up to three attempts, each clearing both buffers, writing the frame and polling for
            // up to ten seconds, so a silent device costs about thirty seconds before false.
            for (int i = 0; i < 3; i++)
            {
                StringBuilder sbResponse = new StringBuilder();

                this._serialPort.DiscardInBuffer();
                this._serialPort.DiscardOutBuffer();
                this._serialPort.Write(commandBytes, 0, commandBytes.Length);
                _logUtil.Info(MethodBase.GetCurrentMethod().Name, "Write:" + BytesUtil.ToHexString(commandBytes));
                DateTime dtWriteFinished = DateTime.Now;
                int lastResponseLenth = 0;
                while ((DateTime.Now - dtWriteFinished).TotalSeconds < 10)
                {
                    Thread.Sleep(100);
                    // Reads whatever has arrived every 100 ms and appends it as hex text.
                    var readBuffer = new Byte[this._serialPort.BytesToRead];
                    if (readBuffer.Length != 0)
                    {
                        this._serialPort.Read(readBuffer, 0, readBuffer.Length);
                        sbResponse.Append(BytesUtil.ToHexString(readBuffer));
                    }

                    var strResponse = sbResponse.ToString();
                    // A reply is parsed only when the text is non-empty and did not grow since the
                    // previous poll, treating a quiet 100 ms as the end of the frame; it must also
                    // parse, including its CRC check, and have one of the expected types. Example:
                    // bytes arriving over two polls are parsed on the third, once the length stays
                    // the same.
                    if (lastResponseLenth > 0 && lastResponseLenth == strResponse.Length && this.GetResponseCommand(strResponse, out outType, out outCommand, out outParameters) && responseTypes.Contains(outType))
                    {
                        _logUtil.Info(MethodBase.GetCurrentMethod().Name, "Read:" + outCommand);
                        return true;
                    }
                    lastResponseLenth = strResponse.Length;
                }
            }
            return false;
        }
        public bool SendBytesByDAE(byte[] commandBytes, String[] responseTypes, out String outType, out String outCommand, out String[] outParameters)
        {
            outType = null;
            outCommand = null;
            outParameters = null;

            for (int i = 0; i < 3; i++)
            {
                StringBuilder sbResponse = new StringBuilder();

                this._serialPort.DiscardInBuffer();
                this._serialPort.DiscardOutBuffer();
                this._serialPort.Write(commandBytes, 0, commandBytes.Length);
                _logUtil.Info(MethodBase.GetCurrentMethod().Name, "Write:" + BytesUtil.ToHexString(commandBytes));
                DateTime dtWriteFinished = DateTime.Now;
                int lastResponseLenth = 0;
                while ((DateTime.Now - dtWriteFinished).TotalSeconds < 10)
                {
                    Thread.Sleep(100);
                    var readBuffer = new Byte[this._serialPort.BytesToRead];
                    if (readBuffer.Length != 0)
                    {
                        this._serialPort.Read(readBuffer, 0, readBuffer.Length);
                        sbResponse.Append(BytesUtil.ToHexString(readBuffer));
                    }

                    var strResponse = sbResponse.ToString();
                    // Same polling and stability rule as SendBytes, but frames are parsed with the
                    // DAE-specific parser, which keeps commas inside the content field.
                    if (lastResponseLenth > 0 && lastResponseLenth == strResponse.Length && this.GetResponseDAECommand(sbResponse.ToString(), out outType, out outCommand, out outParameters) && responseTypes.Contains(outType))
                    {
                        _logUtil.Info(MethodBase.GetCurrentMethod().Name, "Read:" + outCommand);
                        return true;
                    }
                    lastResponseLenth = strResponse.Length;
                }
            }
            return false;
        }
        private bool GetResponseCommand(String hexString, out String outType, out String outCommand, out String[] outParameters)
        {
            outType = null;
            outCommand = null;
            outParameters = null;

            try
            {
                // Takes the first begin mark and the last end mark, so text before or after a
                // frame is ignored; a missing mark or an end mark before the begin fails.
                var beginIndex = hexString.IndexOf(_beginMark);
                var endIndex = hexString.LastIndexOf(_endMark);
                if (beginIndex == -1 || endIndex == -1 || endIndex <= beginIndex) return false;

                // The length adds the begin mark's two characters so the slice ends just after the
                // last end mark.
                var curText = hexString.Substring(beginIndex, endIndex - beginIndex + _beginMark.Length);
                // uText is the frame from '@' through the last comma, the span the CRC covers; the
                // characters after that comma, up to the end mark, are the CRC written as ASCII
                // hex text, which is decoded twice to get its bytes.
                var uText = curText.Substring(0, curText.LastIndexOf("2C") + 2);
                var crcData = BytesUtil.FromHexString(curText.Substring(curText.LastIndexOf("2C") + 2, curText.LastIndexOf(_endMark) - curText.LastIndexOf("2C") - 2));

                if (!CRC.Check(BytesUtil.FromHexString(uText), BytesUtil.FromHexString(System.Text.UTF8Encoding.ASCII.GetString(crcData))))
                    return false;

                // With the marks removed, the body is split on commas, dropping empty fields; the
                // first piece is the reply type and the rest, ending with the CRC text, become
                // outParameters.
                var texts = curText.Substring(_beginMark.Length, curText.Length - _beginMark.Length - _endMark.Length).Split(new String[] { "2C" }, StringSplitOptions.RemoveEmptyEntries);
                // A reply needs at least one field after its type; anything that throws while
                // slicing or decoding is swallowed and reported as false.
                if (texts != null && texts.Length > 1)
                {
                    List<String> cache = new List<string>();
                    for (int i = 1; i < texts.Length; i++) cache.Add(texts[i]);
                    outType = texts[0];
                    outCommand = curText;
                    outParameters = cache.ToArray();
                    return true;
                }
            }
            catch (Exception) { }
            return false;
        }

        private bool GetResponseDAECommand(String hexString, out String outType, out String outCommand, out String[] outParameters)
        {
            outType = null;
            outCommand = null;
            outParameters = null;

            try
            {
                var beginIndex = hexString.IndexOf(_beginMark);
                var endIndex = hexString.LastIndexOf(_endMark);
                if (beginIndex == -1 || endIndex == -1 || endIndex <= beginIndex) return false;

                var mark = "2C";
                var curText = hexString.Substring(beginIndex, endIndex - beginIndex + _beginMark.Length);//一条完整的命令字符串

                #region 命令拆分
                // Fields are cut in fixed order (type, package number, line number, line length,
                // content, CRC), each ending at the next comma; IndexOf returning -1 makes
                // Substring throw, which the catch turns into false.
                int curIndex = _beginMark.Length;
                var nextIndex = curText.IndexOf(mark, curIndex);
                outType = curText.Substring(curIndex, nextIndex - curIndex);
                // Only DAE replies are accepted here, checked before any other field is read.
                if(outType != BytesUtil.ToHexString(UTF8Encoding.ASCII.GetBytes("DAE"))) return false;

                curIndex = nextIndex + mark.Length;
                nextIndex = curText.IndexOf(mark, curIndex);
                String packageNumber = curText.Substring(curIndex, nextIndex - curIndex);

                curIndex = nextIndex + mark.Length;
                nextIndex = curText.IndexOf(mark, curIndex);
                String lineNumber = curText.Substring(curIndex, nextIndex - curIndex);

                curIndex = nextIndex + mark.Length;
                nextIndex = curText.IndexOf(mark, curIndex);
                String lineLength = curText.Substring(curIndex, nextIndex - curIndex);

                curIndex = nextIndex + mark.Length;
                // Content ends at the last comma rather than the next one, so comma bytes inside
                // the binary content stay in it.
                nextIndex = curText.LastIndexOf(mark);
                String lineContent = curText.Substring(curIndex, nextIndex - curIndex);

                curIndex = nextIndex + mark.Length;
                // The CRC text runs from after the last comma to just before the end mark.
                nextIndex = curText.Length - _endMark.Length;
                String crcText = curText.Substring(curIndex, nextIndex - curIndex);
                #endregion

                //CRC校验
                var crcBytes = BytesUtil.FromHexString(curText.Substring(0, curText.LastIndexOf(mark) + 2));
                // The CRC field is ASCII hex text, so it is decoded from hex to ASCII and from
                // that text to bytes before CRC.Check compares it with the frame up to the last
                // comma.
                var _crcBytes = BytesUtil.FromHexString(System.Text.UTF8Encoding.ASCII.GetString(BytesUtil.FromHexString(crcText)));
                if (!CRC.Check(crcBytes, _crcBytes))
                    return false;

                outCommand = curText;
                // The read path takes index 3, the content, as hex; fields stay hex strings here.
                outParameters = new String[] { packageNumber, lineNumber, lineLength, lineContent, crcText };
                return true;
            }
            catch (Exception) { }

            return false;
        }
        #endregion
    }
}
