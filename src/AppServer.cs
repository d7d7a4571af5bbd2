/*
 * Keeps one serial link to a configuration device and runs each device command off the caller's
 * thread. Once Start has set IsRunning, a one-second timer scans every serial port at 9600 baud
 * until one answers. It then keeps that port's DeviceService in _DeviceService and raises
 * OnConnected. Each device command returns at once unless IsConnected is true, sets IsReadWrite,
 * does its work in a Task, usually reports through an event, and clears IsReadWrite. Firmware
 * upload and binary-file transfer dispose the DeviceService, hand the port to another service and
 * poll its progress every 100 ms; after a binary-file transfer a DeviceService is reopened.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Timers;
using PritaLia.Common;
using PritaLia.Engine;
using PritaLia.Model;
using PritaLia.SerialPortUtility;

namespace PritaLia
{
    public class AppServer
    {
        public static string AppLanguage = "en-US";

        private Timer _timer = null;

        /// <summary>
        /// The open connection to the detected port. The scan replaces it for each port it tries
        /// and keeps only the one that matched. The binary-file paths dispose it and store a new
        /// one in its place. Commands read it inside their tasks and skip the device call when it
        /// is null.
        /// </summary>
        public DeviceService _DeviceService = null;

        public DfuService _DfuService = null;

        public ReadWriteConfigureBinaryFileService _ReadWriteConfigureBinaryFileService = null;

        /// <summary>
        /// Base info of the detected device. The scan sets it, and each binary-file transfer
        /// refreshes it if the device answers with a known type. Start resets it to null.
        /// </summary>
        public Device _Device = null;

        /// <summary>
        /// True between Start and Dispose. The port scan and the reopening after a file transfer
        /// both stop or skip their work once it turns false.
        /// </summary>
        public bool IsRunning { get; private set; }

        public string PortName { get; set; }

        public int BaudRate { get; set; }

        /// <summary>
        /// Set only by a successful scan and cleared by Start and Dispose. Once a device is found,
        /// no further scans run and every command is accepted until Dispose.
        /// </summary>
        public bool IsConnected { get; private set; }

        /// <summary>
        /// True from the moment a command is accepted until its task finishes. This class sets it
        /// but does not itself refuse a command while it is true.
        /// </summary>
        public bool IsReadWrite { get; private set; }

        public event Action<Device> OnConnected;

        public event Action<bool> OnVerifyPassword;

        public event Action<bool, DeviceMode> OnWorkingMode;

        public event Action<ErrorCode, DeviceConfig> OnGetDeviceConfig;

        public event Action<ErrorCode> OnSetDeviceConfig;

        public event Action<bool> OnClearFlash;

        public event Action<bool> OnReset;

        /// <summary>
        /// Result code: 1 when the service's Dfu call succeeded in SetDfu, 2 when Dfu's upload
        /// succeeded, 0 on failure.
        /// </summary>
        public event Action<int> OnSetDfu;

        public event Action<int> OnSetDfuProgress;

        /// <summary>
        /// Code 1 with null bytes comes from SetReadConfigureBinaryFile. Code 2 carries the bytes
        /// read on success, and code 0 comes with null on failure.
        /// </summary>
        public event Action<int, byte[]> OnReadConfigureBinaryFile;

        public event Action<int> OnReadConfigureBinaryFileProgress;

        /// <summary>
        /// Uses the same codes as OnReadConfigureBinaryFile: 1 from SetWriteConfigureBinaryFile, 2
        /// on a successful write, 0 on failure.
        /// </summary>
        public event Action<int> OnWriteConfigureBinaryFile;

        public event Action<int> OnWriteConfigureBinaryFileProgress;

        /// <summary>
        /// Raised with each piece of received data, but only while the link is in debugging mode.
        /// </summary>
        public event Action<string> OnRevCOMLog;

        public event Action OnDisconnected;

        /// <summary>
        /// Prevents overlapping scans, because a scan can outlast the one-second tick; a tick that
        /// arrives while it is set returns at once. It is cleared when the scan task ends, even
        /// after an exception.
        /// </summary>
        private bool IsFinding = false;
        /// <summary>
        /// Creates the repeating one-second timer and enables it at once. Its ticks do nothing
        /// until Start sets IsRunning, because IsFindDevice checks that flag first.
        /// </summary>
        public AppServer()
        {
            IsRunning = false;
            _timer = new Timer(1000);
            _timer.AutoReset = true;
            _timer.Enabled = true;
            _timer.Elapsed += Timer_Elapsed;
        }

        /// <summary>
        /// Resets the connection state and starts scanning; a second call while running changes
        /// nothing. After Dispose it can be called again, and _timer.Start restarts the timer that
        /// Dispose stopped.
        /// </summary>
        public void Start()
        {
            if (IsRunning)
            {
                return;
            }
            IsRunning = true;
            IsConnected = false;
            IsReadWrite = false;
            _Device = null;
            _timer.Start();
        }

        public static string GetVersion()
        {
            try
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
            }
            catch (Exception)
            {
                return "0.0.0";
            }
        }

        /// <summary>
        /// Any exception from starting a scan is swallowed here, so the timer keeps ticking.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                IsFindDevice();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 连接设备
        /// </summary>
        private void IsFindDevice()
        {
            if (!IsRunning)
            {
                return;
            }
            if (IsConnected)
            {
                return;
            }
            if (IsFinding)
            {
                return;
            }
            // The flag is set before the task starts, so the next tick cannot start a second scan
            // while this one is still being scheduled.
            IsFinding = true;
            Task task = new Task(() =>
            {
                try
                {
                    bool isFind = false;
                    //所有串口
                    string[] coms = SerialPortHelper.GetCOM();
                    if (coms != null)
                    {
                        Device device = null;
                        // portName and baudRate keep the values of the last port tried. The loop
                        // breaks on a match, so after a match they name the matching port.
                        string portName = "";
                        int baudRate = 0;
                        foreach (string com in coms)
                        {
                            portName = com;
                            //9600
                            baudRate = 9600;
                            // Every port is tried at 9600 baud. A port counts as the device only
                            // if it enters configuration mode and returns base info whose type is
                            // not Unknown.
                            _DeviceService = new DeviceService(com, baudRate);
                            if (_DeviceService.InConfiguration())
                            {
                                // 进入组态模式
                                // 获取设备基本信息
                                device = _DeviceService.GetDeviceBaseInfo();
                            }

                            if (device != null && device.DeviceType != DeviceType.Unknown)
                            {
                                _Device = device;
                                isFind = true;
                                break;//退出查询；
                            }

                            // A port that did not match has its service disposed and the field
                            // cleared before the next port is tried. The matching port's service
                            // is left open as the shared connection.
                            _DeviceService.Dispose();
                            _DeviceService = null;

                            // Pauses 100 ms after each unmatched port; with three ports and no
                            // match, a scan spends 300 ms in these pauses on top of each port's
                            // answer time.
                            System.Threading.Thread.Sleep(100);

                            if (!IsRunning)
                            {
                                break;//退出查询；
                            }
                        }

                        // OnConnected is raised from inside the scan task, not from the timer tick
                        // or the caller of Start.
                        if (isFind && _Device != null)
                        {
                            this.IsConnected = true;

                            this.PortName = portName;
                            this.BaudRate = baudRate;

                            OnConnected?.Invoke(_Device);
                        }
                    }
                }
                catch (Exception)
                {
                }

                IsFinding = false;
            });
            task.Start();
        }

        /// <summary>
        /// 验证密码
        /// </summary>
        /// <param name="password"></param>
        public void VerifyPassword(string password)
        {
            if (!IsConnected)
            {
                return;
            }
            // IsReadWrite is set on the caller's thread before the task starts, so it already
            // reads true when this method returns.
            this.IsReadWrite = true;
            Task task = new Task(() =>
            {
                bool isOK = false;
                try
                {
                    if (_DeviceService != null)
                    {
                        if (_DeviceService.VerifyPassword(password))
                        {
                            isOK = true;
                        }
                    }
                }
                catch (Exception)
                {
                }

                // The result event is raised before IsReadWrite is cleared, so handlers still see
                // it true. isOK stays false if there is no service, the check fails or the call
                // throws.
                OnVerifyPassword?.Invoke(isOK);
                this.IsReadWrite = false;
            });
            task.Start();
        }
        /// <summary>
        /// 设置工作模式
        /// </summary>
        public void SetWorkingMode(DeviceMode mode)
        {
            if (!IsConnected)
            {
                return;
            }

            IsReadWrite = true;

            Task task = new Task(() =>
            {
                bool isOK = false;
                try
                {
                    if (_DeviceService != null)
                    {
                        // A mode other than Configuration or Debugging leaves isOK false but still
                        // raises OnWorkingMode.
                        if (mode == DeviceMode.Configuration)
                        {
                            //进入组态模式
                            if (_DeviceService.InConfiguration())
                            {
                                // Once back in configuration mode, received data is no longer
                                // forwarded to OnRevCOMLog.
                                _DeviceService.OnRevData -= _DeviceService_OnRevData;
                                isOK = true;
                            }
                        }
                        else if (mode == DeviceMode.Debugging)
                        {
                            //进入调试模式
                            if (_DeviceService.ExitConfiguration())
                            {
                                // Received data goes to OnRevCOMLog only while in debugging mode,
                                // once however often debugging is chosen.
                                _DeviceService.OnRevData -= _DeviceService_OnRevData;
                                _DeviceService.OnRevData += _DeviceService_OnRevData;
                                isOK = true;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                OnWorkingMode?.Invoke(isOK, mode);
                IsReadWrite = false;
            });
            task.Start();
        }

        /// <summary>
        /// Passes received data unchanged to OnRevCOMLog; it is subscribed only while in debugging
        /// mode.
        /// </summary>
        private void _DeviceService_OnRevData(string data)
        {
            OnRevCOMLog?.Invoke(data);
        }

        /// <summary>
        /// Sends the string through the service without reporting any result. Exceptions are
        /// swallowed, and only IsReadWrite going false shows that the task ended.
        /// </summary>
        public void CMD(string cmd)
        {
            if (!IsConnected)
            {
                return;
            }

            IsReadWrite = true;

            Task task = new Task(() =>
            {
                try
                {
                    if (_DeviceService != null)
                    {
                        _DeviceService.CMD(cmd);
                    }
                }
                catch (Exception)
                {
                }
                IsReadWrite = false;
            });
            task.Start();
        }

        /// <summary>
        /// 清空FLASH专用
        /// </summary>
        public void ClearFlash()
        {
            if (!IsConnected)
            {
                return;
            }

            IsReadWrite = true;

            Task task = new Task(() =>
            {
                bool isOK = false;
                try
                {
                    //清空FLASH
                    if (_DeviceService != null)
                    {
                        if (_DeviceService.ClearFlash())
                        {
                            isOK = true;
                        }
                    }
                }
                catch (Exception)
                {
                }

                // false when there is no service, ClearFlash returns false or the call throws.
                OnClearFlash?.Invoke(isOK);

                IsReadWrite = false;
            });
            task.Start();
        }

        /// <summary>
        /// 复位
        /// </summary>
        public void Reset()
        {
            if (!IsConnected)
            {
                return;
            }

            IsReadWrite = true;

            Task task = new Task(() =>
            {
                bool isOK = false;
                try
                {
                    //复位
                    if (_DeviceService != null)
                    {
                        if (_DeviceService.Reset())
                        {
                            isOK = true;
                        }
                    }
                }
                catch (Exception)
                {
                }

                OnReset?.Invoke(isOK);

                IsReadWrite = false;
            });
            task.Start();
        }

        /// <summary>
        /// 读取配置
        /// </summary>
        public void GetDeviceConfig()
        {
            if (!IsConnected)
            {
                return;
            }
            IsReadWrite = true;
            Task task = new Task(() =>
            {
                // Starts at Error with a null config, so a missing service or an exception reports
                // (Error, null).
                ErrorCode errorCode = ErrorCode.Error;
                DeviceConfig deviceConfigPage = null;
                try
                {
                    if (_DeviceService != null)
                    {
                        errorCode = _DeviceService.GetDeviceConfig(out deviceConfigPage);
                    }
                }
                catch (Exception)
                {
                }

                OnGetDeviceConfig?.Invoke(errorCode, deviceConfigPage);

                IsReadWrite = false;
            });
            task.Start();
        }

        /// <summary>
        /// 保存配置
        /// </summary>
        public void SetQuickDeviceConfig(DeviceConfig deviceConfig)
        {
            if (!IsConnected)
            {
                return;
            }
            IsReadWrite = true;
            Task task = new Task(() =>
            {
                ErrorCode errorCode = ErrorCode.Error;
                try
                {
                    if (_DeviceService != null)
                    {
                        // Differs from SetDeviceConfig only by passing true as the second
                        // argument. Both report through OnSetDeviceConfig, so a handler cannot
                        // tell which call produced a result.
                        errorCode = _DeviceService.SetDeviceConfig(deviceConfig, true);
                    }
                }
                catch (Exception)
                {
                }

                OnSetDeviceConfig?.Invoke(errorCode);

                IsReadWrite = false;
            });
            task.Start();
        }

        /// <summary>
        /// 保存配置
        /// </summary>
        public void SetDeviceConfig(DeviceConfig deviceConfig)
        {
            if (!IsConnected)
            {
                return;
            }
            IsReadWrite = true;
            Task task = new Task(() =>
            {
                ErrorCode errorCode = ErrorCode.Error;
                try
                {
                    if (_DeviceService != null)
                    {
                        errorCode = _DeviceService.SetDeviceConfig(deviceConfig, false);
                    }
                }
                catch (Exception)
                {
                }

                OnSetDeviceConfig?.Invoke(errorCode);

                IsReadWrite = false;
            });
            task.Start();
        }

        /// <summary>
        /// Calls the service's Dfu and reports 1 on success or 0 otherwise, then resets progress to
        /// 0 whatever the result. No file is sent here; Dfu does the upload.
        /// </summary>
        public void SetDfu()
        {
            if (!IsConnected)
            {
                return;
            }
            IsReadWrite = true;
            Task task = new Task(() =>
            {
                int OK = 0;
                try
                {
                    if (_DeviceService != null)
                    {
                        if (_DeviceService.Dfu())
                        {
                            OK = 1;
                        }
                    }
                }
                catch (Exception)
                {
                }

                OnSetDfu?.Invoke(OK);

                OnSetDfuProgress?.Invoke(0);

                IsReadWrite = false;
            });
            task.Start();
        }

        /// <summary>
        /// DFU升级
        /// </summary>
        public void Dfu(string fileName, byte[] fileContext)
        {
            if (!IsConnected)
            {
                return;
            }
            IsReadWrite = true;
            Task task = new Task(() =>
            {
                // The DeviceService is disposed before DfuService is given the same PortName. No
                // DeviceService is reopened here after the upload.
                if (_DeviceService != null)
                {
                    _DeviceService.Dispose();
                }
                // BaudRate is overwritten on this object, so it reads 115200 after an upload until
                // a binary-file transfer sets it back to 9600.
                BaudRate = 115200;

                bool isEnd = false;
                int progress = 0;

                _DfuService = new DfuService();
                _DfuService.PortName = PortName;
                _DfuService.BaudRate = BaudRate;
                // The upload result becomes code 2 or 0 on OnSetDfu and ends the polling loop
                // below.
                _DfuService.OnUpgrade += (bool isOK) =>
                {
                    if (isOK)
                    {
                        OnSetDfu?.Invoke(2);
                    }
                    else
                    {
                        OnSetDfu?.Invoke(0);
                    }
                    isEnd = true;
                };
                // Only stores the latest value. The loop below publishes it, so handlers get one
                // progress event per 100 ms, repeating the same value while the upload stalls.
                _DfuService.OnUpgradeProgress += (int p) =>
                {
                    progress = p;
                };
                // The call is not awaited; completion is seen only through OnUpgrade setting
                // isEnd.
                _DfuService.YmodemUploadFileAsync(fileName, fileContext);

                // Blocks this task until OnUpgrade fires. A value stored after the last pass is
                // not published, because the loop ends without a final progress event.
                while (!isEnd)
                {
                    OnSetDfuProgress?.Invoke(progress);
                    System.Threading.Thread.Sleep(100);
                }
                IsReadWrite = false;
            });
            task.Start();
        }

        /// <summary>
        /// 再次询问：要修改二进制配置文件吗？
        /// </summary>
        public void SetReadConfigureBinaryFile()
        {
            if (!IsConnected)
            {
                return;
            }
            IsReadWrite = true;
            Task task = new Task(() =>
            {
                // No device I/O happens here. It only raises code 1 with null bytes and progress
                // 0, separate from the 2 and 0 codes that ReadConfigureBinaryFile reports.
                OnReadConfigureBinaryFile?.Invoke(1, null);
                OnReadConfigureBinaryFileProgress?.Invoke(0);
                IsReadWrite = false;
            });
            task.Start();
        }

        /// <summary>
        /// Ymodem读取配置
        /// </summary>
        public void ReadConfigureBinaryFile()
        {
            if (!IsConnected)
            {
                return;
            }
            IsReadWrite = true;
            Task task = new Task(() =>
            {
                if (_DeviceService != null)
                {
                    _DeviceService.Dispose();
                }
                // Waits one second after disposing before ReadWriteConfigureBinaryFileService is
                // given the same port.
                System.Threading.Thread.Sleep(1000);

                // Setting 9600 also undoes the 115200 left by Dfu, and the DeviceService reopened
                // below uses it as well.
                BaudRate = 9600;

                bool isEnd = false;
                int progress = 0;

                _ReadWriteConfigureBinaryFileService = new ReadWriteConfigureBinaryFileService();
                _ReadWriteConfigureBinaryFileService.PortName = PortName;
                _ReadWriteConfigureBinaryFileService.BaudRate = BaudRate;
                // Success gives code 2 with the bytes read, failure code 0 with null; either one
                // ends the polling loop.
                _ReadWriteConfigureBinaryFileService.OnRead += (bool isOK, byte[] bytes) =>
                {
                    if (isOK)
                    {
                        OnReadConfigureBinaryFile?.Invoke(2, bytes);
                    }
                    else
                    {
                        OnReadConfigureBinaryFile?.Invoke(0, null);
                    }
                    isEnd = true;
                };
                _ReadWriteConfigureBinaryFileService.OnReadProgress += (int p) =>
                {
                    progress = p;
                };
                _ReadWriteConfigureBinaryFileService.ReadConfigureBinaryFileAsync();

                while (!isEnd)
                {
                    OnReadConfigureBinaryFileProgress?.Invoke(progress);
                    System.Threading.Thread.Sleep(100);
                }
                // Cleared before the reopening below, which takes at least another second.
                IsReadWrite = false;

                /////////////////////////////////////////////////////////
                //再一次重新初始化组态工具
                System.Threading.Thread.Sleep(1000);
                // Reopens configuration mode at 9600 and refreshes _Device, unless Dispose ran in
                // the meantime. IsConnected is not changed and OnConnected is not raised. If the
                // device does not answer, the old _Device is kept.
                if (!IsRunning)
                {
                    return;
                }
                // The new DeviceService is stored even if InConfiguration then fails, so later
                // commands use it either way.
                _DeviceService = new DeviceService(PortName, BaudRate);
                if (_DeviceService.InConfiguration())
                {
                    Device device = _DeviceService.GetDeviceBaseInfo();
                    if (device != null && device.DeviceType != DeviceType.Unknown)
                    {
                        _Device = device;
                    }
                }
            });
            task.Start();
        }

        /// <summary>
        /// 再次询问：要修改二进制配置文件吗？
        /// </summary>
        public void SetWriteConfigureBinaryFile()
        {
            if (!IsConnected)
            {
                return;
            }
            IsReadWrite = true;
            Task task = new Task(() =>
            {
                OnWriteConfigureBinaryFile?.Invoke(1);
                OnWriteConfigureBinaryFileProgress?.Invoke(0);
                IsReadWrite = false;
            });
            task.Start();
        }

        /// <summary>
        /// 配置文件写入FLASH/Ymodem
        /// </summary>
        public void WriteConfigureBinaryFile(byte[] fileContext)
        {
            if (!IsConnected)
            {
                return;
            }
            IsReadWrite = true;
            Task task = new Task(() =>
            {
                if (_DeviceService != null)
                {
                    _DeviceService.Dispose();
                }
                // Same one-second wait as before a read, after disposing and before the transfer
                // service takes the port.
                System.Threading.Thread.Sleep(1000);

                BaudRate = 9600;

                bool isEnd = false;
                int progress = 0;

                _ReadWriteConfigureBinaryFileService = new ReadWriteConfigureBinaryFileService();
                _ReadWriteConfigureBinaryFileService.PortName = PortName;
                _ReadWriteConfigureBinaryFileService.BaudRate = BaudRate;
                // Success gives code 2 and failure code 0; either one ends the polling loop.
                _ReadWriteConfigureBinaryFileService.OnWrite += (bool isOK) =>
                {
                    if (isOK)
                    {
                        OnWriteConfigureBinaryFile?.Invoke(2);
                    }
                    else
                    {
                        OnWriteConfigureBinaryFile?.Invoke(0);
                    }
                    isEnd = true;
                };
                _ReadWriteConfigureBinaryFileService.OnWriteProgress += (int p) =>
                {
                    progress = p;
                };
                _ReadWriteConfigureBinaryFileService.WriteConfigureBinaryFileAsync(fileContext);

                while (!isEnd)
                {
                    OnWriteConfigureBinaryFileProgress?.Invoke(progress);
                    System.Threading.Thread.Sleep(100);
                }
                IsReadWrite = false;

                /////////////////////////////////////////////////////////
                //再一次重新初始化组态工具
                System.Threading.Thread.Sleep(1000);
                // Same reopening as after a read: skipped once Dispose has run, and _Device is
                // replaced only by a device of known type.
                if (!IsRunning)
                {
                    return;
                }
                _DeviceService = new DeviceService(PortName, BaudRate);
                if (_DeviceService.InConfiguration())
                {
                    Device device = _DeviceService.GetDeviceBaseInfo();
                    if (device != null && device.DeviceType != DeviceType.Unknown)
                    {
                        _Device = device;
                    }
                }
            });
            task.Start();
        }

        /// <summary>
        /// Clears the flags and stops the timer at once, then disposes the DeviceService and raises
        /// OnDisconnected from a task. The timer is only stopped, so a later Start can resume
        /// scanning.
        /// </summary>
        public void Dispose()
        {
            // Turning IsRunning false first makes a running scan stop after its current port and
            // makes a pending reopening skip the port.
            this.IsRunning = false;

            IsConnected = false;
            IsReadWrite = false;

            if (_timer != null)
            {
                _timer.Stop();
            }

            Task task = new Task(() =>
            {
                if (_DeviceService != null)
                {
                    _DeviceService.Dispose();
                }

                OnDisconnected?.Invoke();
            });
            task.Start();
        }
    }
}
