/*
 * Uploads a file to a device over a serial port. Each upload opens a new SerialPort, retrying for
 * up to 5 seconds. It then waits for the receiver's 'C' and sends block 0. After a second 'C' it
 * sends the 1024-byte data blocks, ends with EOT, and closes the batch with an empty block 0. Any
 * step that fails throws; the exception is caught and logged, the finally block closes and
 * disposes the port, and OnUpgrade reports the result. The Async variant runs the same method on a
 * new thread, so both events are raised on that thread.
 */
using System;
using System.IO.Ports;
using System.Reflection;
using System.Text;
using System.Threading;
using PritaLia.Common;

namespace PritaLia.Engine
{
    /// <summary>
    /// 固件升级服务类（YMODEM发送端）
    /// Sends one file to the device's bootloader by YMODEM: block 0 with the file name and size,
    /// the data in 1024-byte blocks, EOT, then the empty block 0 that ends the batch. Every block
    /// carries the CRC-16 (CCITT, initial value 0) high byte first.
    /// </summary>
    public class DfuService
    {
        #region Field
        /// <summary>
        /// SOH starts a block with 128 data bytes and STX one with 1024. The receiver answers with
        /// ACK, NAK or CAN.
        /// </summary>
        private const byte SOH = 0x01;
        private const byte STX = 0x02;
        private const byte EOT = 0x04;
        private const byte ACK = 0x06;
        private const byte NAK = 0x15;
        private const byte CAN = 0x18;
        /// <summary>
        /// The receiver sends 'C' to ask for blocks checked by CRC-16. It sends one at the start
        /// and one after each block 0 or EOT.
        /// </summary>
        private const byte CRC_REQUEST = (byte)'C';
        /// <summary>
        /// Fills the unused tail of the last data block.
        /// </summary>
        private const byte PAD = 0x1A;
        /// <summary>
        /// 单个数据包重发的最大次数
        /// </summary>
        private const int MaxRetry = 10;
        /// <summary>
        /// 等待设备应答的超时时间（毫秒）
        /// </summary>
        private const int AnswerTimeout = 10 * 1000;
        /// <summary>
        /// 等待设备进入升级模式（首个'C'）的超时时间（毫秒）
        /// </summary>
        private const int StartTimeout = 60 * 1000;

        private LogUtil _logUtil = new LogUtil(typeof(DfuService));
        private SerialPort _serialPort = new SerialPort();
        /// <summary>
        /// Uses the same CRC settings as the CRC class, high byte sent first.
        /// </summary>
        private Crc16Ccitt _crc16 = new Crc16Ccitt(InitialCrcValue.Zeros);
        #endregion

        #region Properity
        /// <summary>
        /// PortName and BaudRate must be set before an upload, since they are copied into the new
        /// port.
        /// </summary>
        public String PortName { get; set; }
        public int BaudRate { get; set; }

        /// <summary>
        /// 升级结束事件（是否成功），只触发一次
        /// </summary>
        public event Action<bool> OnUpgrade;
        /// <summary>
        /// 升级进度通知事件（范围：0-100）
        /// </summary>
        public event Action<int> OnUpgradeProgress;
        #endregion

        #region Interface
        /// <summary>
        /// Ymodem上传文件
        /// </summary>
        public void YmodemUploadFile(string fileName, byte[] fileContext)
        {
            #region Init SerialPort
            // A new port is created on each call because the previous one is disposed in the
            // finally block.
            this._serialPort = new SerialPort();
            this._serialPort.PortName = this.PortName;
            this._serialPort.BaudRate = this.BaudRate;
            // ReadByte throws TimeoutException after 1 s of silence. WaitAnswer catches it and
            // keeps reading until its own, longer, timeout runs out.
            this._serialPort.ReadTimeout = 1000;
            this._serialPort.WriteTimeout = 1000;
            _logUtil.Info(MethodBase.GetCurrentMethod().Name, "打开串口：" + this._serialPort.PortName + "(" + this._serialPort.BaudRate.ToString() + ")");

            DateTime dtStartOpenPort = DateTime.Now;
            bool isOpenSuccess = false;
            // Open is retried every 100 ms, for example while the port is still held by something
            // else.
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
                // The only failure reported before the try block; in that case the port was never
                // opened.
                if (this.OnUpgrade != null) OnUpgrade(false);
                return;
            }
            _logUtil.Info(MethodBase.GetCurrentMethod().Name, "打开串口成功！");
            #endregion

            bool isSuccess = false;
            try
            {
                // Drops bytes already received, so a stale 'C' is not taken as the start request.
                this._serialPort.DiscardInBuffer();
                //等待设备请求（'C'）
                if (WaitAnswer(StartTimeout) != CRC_REQUEST)
                {
                    throw new Exception("设备未进入升级模式！");
                }

                //第0包：文件名 + 文件大小
                byte[] header = new byte[128];
                // Example: "app.bin" with 3000 bytes gives "app.bin\03000", and the rest of the
                // 128 bytes stay zero. Text longer than 128 bytes is cut off.
                byte[] info = Encoding.ASCII.GetBytes(fileName + "\0" + fileContext.Length.ToString());
                Array.Copy(info, header, Math.Min(info.Length, header.Length));
                if (!SendBlock(SOH, 0, header))
                {
                    throw new Exception("文件信息发送失败！");
                }
                if (WaitAnswer(AnswerTimeout) != CRC_REQUEST)
                {
                    throw new Exception("设备未请求数据！");
                }

                //数据包：每包1024字节，最后一包以0x1A补齐
                int blockTotal = (fileContext.Length + 1023) / 1024;
                if (this.OnUpgradeProgress != null) OnUpgradeProgress(0);
                for (int i = 0; i < blockTotal; i++)
                {
                    byte[] data = new byte[1024];
                    for (int j = 0; j < data.Length; j++) data[j] = PAD;
                    // Example: 3000 bytes give 3 blocks. Block 3 copies 3000 - 2048 = 952 bytes
                    // and keeps 72 PAD bytes. An empty file gives no data blocks, and the upload
                    // goes straight to EOT.
                    Array.Copy(fileContext, i * 1024, data, 0, Math.Min(1024, fileContext.Length - i * 1024));
                    // Block numbers start at 1 and wrap modulo 256, so block 256 is numbered 0.
                    if (!SendBlock(STX, (byte)((i + 1) & 0xff), data))
                    {
                        throw new Exception("数据包发送失败：" + (i + 1));
                    }
                    // With 3 blocks, the progress values are 33, 66 and 100.
                    if (this.OnUpgradeProgress != null) OnUpgradeProgress((i + 1) * 100 / blockTotal);
                }

                //结束传输（EOT）
                bool isEnd = false;
                // EOT is resent only on NAK. A timeout (-1), CAN or 'C' stops the loop, and the
                // check below then fails.
                for (int i = 0; i < MaxRetry && !isEnd; i++)
                {
                    this._serialPort.Write(new byte[] { EOT }, 0, 1);
                    int answer = WaitAnswer(AnswerTimeout);
                    if (answer == ACK) isEnd = true;
                    else if (answer != NAK) break;
                }
                // After the EOT is acknowledged, the receiver asks with 'C' for the next file's
                // block 0. The empty block 0 sent next tells it there are no more files.
                if (!isEnd || WaitAnswer(AnswerTimeout) != CRC_REQUEST)
                {
                    throw new Exception("结束传输失败！");
                }

                //空的第0包：结束批量传输
                if (!SendBlock(SOH, 0, new byte[128]))
                {
                    throw new Exception("结束包发送失败！");
                }
                isSuccess = true;
            }
            catch (Exception ex)
            {
                // Write timeouts and null input (at fileContext.Length) also land here, with only
                // the message logged.
                _logUtil.Error(MethodBase.GetCurrentMethod().Name, ex.Message);
            }
            finally
            {
                if (this._serialPort.IsOpen)
                {
                    _logUtil.Info(MethodBase.GetCurrentMethod().Name, "关闭串口：" + this._serialPort.PortName + "(" + this._serialPort.BaudRate.ToString() + ")");
                    this._serialPort.Close();
                }
                this._serialPort.Dispose();
            }

            _logUtil.Info(MethodBase.GetCurrentMethod().Name, isSuccess ? "固件升级成功！" : "固件升级失败！");
            // Raised once per call that got the port open, after the port has been released.
            if (this.OnUpgrade != null) OnUpgrade(isSuccess);
        }
        /// <summary>
        /// Ymodem上传文件（后台线程）
        /// </summary>
        public void YmodemUploadFileAsync(string fileName, byte[] fileContext)
        {
            // A thread created this way is a foreground thread, so it keeps the process alive
            // until the upload ends. Event handlers that touch WPF UI must marshal to its
            // dispatcher.
            Thread thread = new Thread(new ThreadStart(() => { this.YmodemUploadFile(fileName, fileContext); }));
            thread.Start();
        }
        #endregion

        #region Other Method
        /// <summary>
        /// 发送一个数据包，NAK时重发；返回是否收到ACK
        /// </summary>
        private bool SendBlock(byte mark, byte number, byte[] data)
        {
            // Layout: mark, number, 0xFF - number, data, then the CRC high and low bytes. This
            // gives 133 bytes for 128 data bytes and 1029 bytes for 1024.
            byte[] block = new byte[3 + data.Length + 2];
            block[0] = mark;
            block[1] = number;
            block[2] = (byte)(0xff - number);
            Array.Copy(data, 0, block, 3, data.Length);
            // The CRC covers only the data bytes, not the three leading bytes.
            ushort crc = _crc16.ComputeChecksum(data);
            block[block.Length - 2] = (byte)(crc >> 8);
            block[block.Length - 1] = (byte)(crc & 0xff);

            // The block is resent only on NAK, up to MaxRetry times. CAN, 'C' or a timeout returns
            // false at once.
            for (int i = 0; i < MaxRetry; i++)
            {
                this._serialPort.Write(block, 0, block.Length);
                int answer = WaitAnswer(AnswerTimeout);
                if (answer == ACK) return true;
                if (answer != NAK) return false;
            }
            return false;
        }
        /// <summary>
        /// 等待设备应答（ACK、NAK、CAN或'C'），其他字节忽略；超时返回-1
        /// </summary>
        private int WaitAnswer(int timeout)
        {
            DateTime dtBegin = DateTime.Now;
            // Each ReadByte may block for up to ReadTimeout, so the total wait can go past timeout
            // by up to 1 s.
            while ((DateTime.Now - dtBegin).TotalMilliseconds < timeout)
            {
                int b;
                try
                {
                    b = this._serialPort.ReadByte();
                }
                catch (TimeoutException)
                {
                    continue;
                }
                // Any other byte, such as noise or an echo, is skipped and the wait goes on.
                if (b == ACK || b == NAK || b == CAN || b == CRC_REQUEST) return b;
            }
            return -1;
        }
        #endregion
    }
}
