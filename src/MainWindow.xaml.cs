using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PritaLia.Common;
using PritaLia.Model;
using PritaLia.WpfControls;

namespace PritaLia
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Logger instance tagged with the MainWindow type.
        /// </summary>
        LogUtil _logUtil = new LogUtil(typeof(MainWindow));

        /// <summary>
        /// Single device session object for the window's lifetime; Start begins a connection
        /// attempt and Dispose ends the session, and every handler below stays subscribed to this
        /// same instance across reconnects.
        /// </summary>
        AppServer _AppServer;
        /// <summary>
        /// Polling timer whose Elapsed handler runs on a thread-pool thread, so it touches the UI
        /// only through SetStatus, which marshals onto the dispatcher. It is stopped in
        /// Window_Closing and started again if the close is cancelled.
        /// </summary>
        public System.Timers.Timer _Timer;
        /// <summary>
        /// Last configuration read from the device. It is set to null before each read so that
        /// GetDeviceConfig returns null until OnGetDeviceConfig delivers a fresh copy.
        /// GetDeviceConfig edits this object in place, so form values survive in it even when the
        /// device later rejects the write.
        /// </summary>
        public DeviceConfig _Config;
        /// <summary>
        /// File name sent with the firmware image. btnDfuStart_Click sets it before calling SetDfu,
        /// and OnSetDfu reads it once the device answers with status 1.
        /// </summary>
        string _dfuFileName = "";
        /// <summary>
        /// Firmware bytes paired with _dfuFileName. Both keep the last chosen file, because nothing
        /// in this class clears them after an upgrade.
        /// </summary>
        byte[] _dfuFileContext;
        /// <summary>
        /// Time of the last status message. SetStatus sets it on the UI thread and the timer thread
        /// reads it to decide when to reset an idle status.
        /// </summary>
        public DateTime LastStatusTime = System.DateTime.Now;
        /// <summary>
        /// Fixed build switch: when true, the title shows an extra tag, the device ID box becomes
        /// editable, the auto-increment checkbox appears, and GetDeviceConfig writes the typed ID
        /// into DeviceID_N.
        /// </summary>
        private readonly bool IsFactory = false;//true = 生产测试APP

        /// <summary>
        /// 菜单索引
        /// </summary>
        public int MenuIndex = 0;
        /// <summary>
        /// 是否在调试模式下
        /// </summary>
        bool IsDebuging = false;
        /// <summary>
        /// 是否暂停下载日志
        /// </summary>
        public bool IsPause = false;
        /// <summary>
        /// 修复操作是否启动完成
        /// </summary>
        bool IsRestart = false;

        /// <summary>
        /// The constructor builds the UI state before creating the AppServer. SetControlInit has to
        /// fill the combo boxes before any ShowConfig call can select values in them, and all event
        /// handlers are attached before anything can call Start, which only btnConnect_Click does.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            // Both titles join resource strings with the AppServer version; factory builds insert
            // an extra bracketed resource label.
            if (IsFactory == true)
            {
                Title = Properties.Resources.l_001 + "[" + Properties.Resources.l_145 + "] v" + AppServer.GetVersion();
            }
            else
            {
                Title = Properties.Resources.l_001 + " v" + AppServer.GetVersion();
            }

            // Disables every menu button except device info until a device connects, and loads the
            // item lists that ShowConfig selects from.
            SetControlInit();
            ShowMenu(0);

            // Created after the UI is initialised, because every handler wired below reads or
            // writes named controls.
            _AppServer = new AppServer();

            #region -设备数据解析-

            // Runs when the AppServer reports a device. It fills the header labels, shows the
            // configuration-file menu only for firmware 3.23 or later, and hands a locked device
            // over to the password check. An unlocked device gets the full menu and an automatic
            // configuration read.
            _AppServer.OnConnected += (device) =>
            {
                //设置资源文件语言
                if (!string.IsNullOrEmpty(AppServer.AppLanguage))
                {
                    // Applies the chosen language to the thread that raised the event; every
                    // handler below repeats this same pair of assignments.
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                }

                #region -UI变更放在这里-
                // BeginInvoke queues the work on the UI thread and returns at once, so the event
                // source is not blocked while the controls update.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // A null device or DeviceType.Unknown ends the session instead of showing partial
                    // data.
                    if (device == null || device.DeviceType == DeviceType.Unknown)
                    {
                        // A device that cannot be identified ends the session right away, before
                        // any label or menu is changed.
                        _AppServer.Dispose();
                        return;
                    }

                    // An empty ID leaves the label's previous content in place, which is "--"
                    // after a disconnect.
                    if (!string.IsNullOrEmpty(device.DeviceID))
                    {
                        this.labID.Content = device.DeviceID;
                    }
                    this.labDeviceType.Content = device.GetDeviceType();
                    this.labFirmwareVersion.Content = device.FirmwareVersion;
                    // Shows the port and the speed joined by a comma, for example a port name, a
                    // comma, and then 9600.
                    this.labComName.Content = _AppServer.PortName + "," + _AppServer.BaudRate.ToString();

                    //小于V3.23的版本不显示配置文件下载
                    Version testVer = Version.Parse(device.FirmwareVersion);
                    // Version comparison works field by field, so the firmware string must parse
                    // as a dotted number: "3.5" parses with minor 5, which is below 23, so the
                    // button is hidden, while "3.30" is at or above 3.23 and shows it.
                    Version minVer = Version.Parse("3.23");
                    if (testVer < minVer)
                    {
                        this.btnConfigureBinaryFile.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        this.btnConfigureBinaryFile.Visibility = Visibility.Visible;
                    }

                    // A locked device gets a password check with a fixed value, and the setup
                    // stops here; the rest of the work resumes in OnVerifyPassword once the device
                    // replies.
                    if (device.IsLocked == true)
                    {
                        _AppServer.VerifyPassword("000000");
                        return;
                    }

                    // Both status updates are queued on the dispatcher in order, so the label
                    // shows l_086 after the configuration request is sent.
                    SetStatus(Properties.Resources.l_085);

                    // Reads the device from _AppServer._Device rather than the event argument, so
                    // both must describe the same device at this point.
                    SetControlDeviceType(_AppServer._Device.DeviceType, _AppServer._Device.HardwareType, _AppServer._Device.FirmwareVersion);
                    SetControlConnectStatus(true);
                    // Clears any DFU or configuration-file progress and lock left over from a
                    // previous session; these calls re-enable menu buttons that
                    // SetControlConnectStatus(true) has just enabled as well.
                    SetControlDFU(false);
                    SetControlConfigureBinaryFile(false, 0);

                    SetStatus(Properties.Resources.l_086);
                    // The overlay stays up until OnGetDeviceConfig hides it.
                    _loading.Visibility = Visibility.Visible;
                    // Dropping the old configuration first keeps a save from acting on the
                    // previous device's data while the new read is in flight.
                    _Config = null;
                    _AppServer.GetDeviceConfig();

                }));
                #endregion
            };
            // Reply to the fixed-password check started in OnConnected. A wrong result ends the
            // session with a toast. A correct one repeats OnConnected's unlocked setup, without
            // the DFU and configuration-file control resets.
            _AppServer.OnVerifyPassword += (isOk) =>
            {
                //设置资源文件语言
                if (!string.IsNullOrEmpty(AppServer.AppLanguage))
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                }

                #region -UI变更放在这里-
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Disposing before the toast means the device is already released when the
                    // message appears.
                    if (isOk == false)
                    {
                        _AppServer.Dispose();
                        ToastWin.Show(Properties.Resources.l_087);
                        return;
                    }

                    SetStatus(Properties.Resources.l_085);

                    SetControlDeviceType(_AppServer._Device.DeviceType, _AppServer._Device.HardwareType, _AppServer._Device.FirmwareVersion);
                    SetControlConnectStatus(true);

                    SetStatus(Properties.Resources.l_086);
                    _loading.Visibility = Visibility.Visible;
                    _Config = null;
                    _AppServer.GetDeviceConfig();
                }));
                #endregion
            };
            // Reply to SetWorkingMode from btnDebugMode_Click. A success locks the other menus for
            // debugging or unlocks them for configuration. A failure ends the session. A success
            // with any other mode only hides the overlay and unlocks the read and write buttons.
            _AppServer.OnWorkingMode += (isOK, mode) =>
            {
                //设置资源文件语言
                if (!string.IsNullOrEmpty(AppServer.AppLanguage))
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                }

                #region -UI变更放在这里-
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _loading.Visibility = Visibility.Hidden;
                    // Runs before SetControlDebugging, because it re-enables btnDFU and
                    // btnConfigureBinaryFile; the debugging call that follows disables them again,
                    // so the order decides the final state.
                    SetControlReadWriteStatus(false);
                    if (isOK == true)
                    {
                        if (mode == DeviceMode.Debugging)
                        {
                            SetControlDebugging(true);
                            SetStatus(Properties.Resources.l_088);
                            return;
                        }
                        else if (mode == DeviceMode.Configuration)
                        {
                            SetControlDebugging(false);
                            SetStatus(Properties.Resources.l_089);
                            return;
                        }
                    }
                    else
                    {
                        // The mode switch failing is treated like a lost connection: the same
                        // message as a failed read, then the session is ended.
                        ToastWin.Show(Properties.Resources.l_093);
                        _AppServer.Dispose();
                    }
                }));
                #endregion
            };
            // Reply to ClearFlash from btnClearFlash_Click. It unlocks the controls, returns the
            // status to idle and reports success or failure in a toast, without touching the
            // session.
            _AppServer.OnClearFlash += (isOK) =>
            {
                //设置资源文件语言
                if (!string.IsNullOrEmpty(AppServer.AppLanguage))
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                }

                #region -UI变更放在这里-
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _loading.Visibility = Visibility.Hidden;
                    SetControlReadWriteStatus(false);
                    // l_012 is also the text the timer restores when the device is gone, so it
                    // acts as the idle status.
                    SetStatus(Properties.Resources.l_012);
                    if (isOK == false)
                    {
                        ToastWin.Show(Properties.Resources.l_090);
                        return;
                    }

                    ToastWin.Show(Properties.Resources.l_091);
                }));
                #endregion
            };
            // Reply to Reset from btnReset_Click, handled the same way as OnClearFlash, with the
            // same two toasts.
            _AppServer.OnReset += (isOK) =>
            {
                //设置资源文件语言
                if (!string.IsNullOrEmpty(AppServer.AppLanguage))
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                }

                #region -UI变更放在这里-
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _loading.Visibility = Visibility.Hidden;
                    SetControlReadWriteStatus(false);
                    SetStatus(Properties.Resources.l_012);
                    if (isOK == false)
                    {
                        ToastWin.Show(Properties.Resources.l_090);
                        return;
                    }

                    ToastWin.Show(Properties.Resources.l_091);
                }));
                #endregion
            };
            // Reply to GetDeviceConfig. On success it moves from the device-info page to quick
            // settings and displays the result. A generic error only shows a toast and leaves
            // _Config null. A lost or replaced device ends the session. OK with a null config, or
            // any other code, changes nothing beyond hiding the overlay.
            _AppServer.OnGetDeviceConfig += (code, config) =>
            {
                //设置资源文件语言
                if (!string.IsNullOrEmpty(AppServer.AppLanguage))
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                }

                #region -UI变更放在这里-
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _loading.Visibility = Visibility.Hidden;
                    SetControlReadWriteStatus(false);
                    SetStatus(Properties.Resources.l_012);

                    if (code == ErrorCode.OK && config != null)
                    {
                        // Only the first read after connecting switches pages; a re-read started
                        // from the advanced page stays on that page.
                        if (this.MenuIndex == 0)
                        {
                            ShowMenu(1);
                        }
                        // Must be assigned before ShowConfig, because ShowConfig ends with
                        // ShowTagList, which reads _Config rather than its argument.
                        _Config = config;
                        ShowConfig(config);
                        return;
                    }
                    else if (code == ErrorCode.Error)
                    {
                        ToastWin.Show(Properties.Resources.l_092);
                        return;
                    }
                    else if (code == ErrorCode.NoConnection || code == ErrorCode.UserReplacementDevice)
                    {
                        ToastWin.Show(Properties.Resources.l_093);
                        _AppServer.Dispose();
                    }
                }));
                #endregion
            };
            // Reply to SetDeviceConfig or SetQuickDeviceConfig. On success it redraws the form
            // from _Config, which is the object GetDeviceConfig just edited, not a fresh copy read
            // back from the device. It then confirms with a modal box on the quick page or a toast
            // elsewhere.
            _AppServer.OnSetDeviceConfig += (code) =>
            {
                //设置资源文件语言
                if (!string.IsNullOrEmpty(AppServer.AppLanguage))
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                }

                #region -UI变更放在这里-
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _loading.Visibility = Visibility.Hidden;
                    SetControlReadWriteStatus(false);
                    SetStatus(Properties.Resources.l_012);

                    if (code == ErrorCode.OK)
                    {
                        if (_Config != null)
                        {
                            ShowConfig(_Config);
                        }

                        if (MenuIndex == 1)
                        {
                            // ServiceNotification shows the box as a top-level system message, not
                            // owned by this window.
                            MessageBox.Show(Properties.Resources.l_094, Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        }
                        else
                        {
                            ToastWin.Show(Properties.Resources.l_096);
                        }

                        //设定自动加一的处理
                        if (IsFactory == true && this.ccbAutoAdd.Visibility == Visibility.Visible)
                        {
                            if (this.ccbAutoAdd.IsChecked == true)
                            {
                                string devInit = this.txtDeviceID.Text.Trim();
                                // The first two characters are kept and the rest is treated as a
                                // number, incremented and padded to 13 digits: "AB0000000000041"
                                // becomes "AB0000000000042". A typed ID therefore needs a
                                // two-character prefix followed by digits.
                                this.txtDeviceID.Text = devInit.Substring(0, 2) + Convert.ToString(Convert.ToInt64(devInit.Substring(2)) + 1).PadLeft(13, '0');
                            }
                        }
                        return;
                    }
                    else if (code == ErrorCode.Error)
                    {
                        ToastWin.Show(Properties.Resources.l_097);
                        return;
                    }
                    else if (code == ErrorCode.NoConnection || code == ErrorCode.UserReplacementDevice)
                    {
                        ToastWin.Show(Properties.Resources.l_093);
                        _AppServer.Dispose();
                    }
                }));
                #endregion
            };
            // Reply to SetDfu and to the transfer that follows. Status 1 means the device is
            // ready, so the stored image is sent. Status 0 shows the same message
            // btnDfuStart_Click uses when it cannot start. Status 2 shows l_140. Both 0 and 2
            // unlock the DFU controls and end the session; other values do nothing.
            _AppServer.OnSetDfu += (status) =>
            {
                //设置资源文件语言
                if (!string.IsNullOrEmpty(AppServer.AppLanguage))
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                }

                #region -UI变更放在这里-
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (status == 0)
                    {
                        MessageBox.Show(Properties.Resources.l_147, Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        SetControlDFU(false);
                        SetStatus(Properties.Resources.l_147);
                        _AppServer.Dispose();
                    }
                    else if (status == 1)
                    {
                        // The stored name and bytes are checked again, since the ready signal
                        // arrives asynchronously after btnDfuStart_Click.
                        if (string.IsNullOrWhiteSpace(_dfuFileName) || _dfuFileContext == null)
                        {
                            SetControlDFU(false);
                            SetStatus(Properties.Resources.l_147);
                            _AppServer.Dispose();
                        }
                        else
                        {
                            // Starts the actual image transfer; progress arrives through
                            // OnSetDfuProgress and the end result through this handler again.
                            _AppServer.Dfu(_dfuFileName, _dfuFileContext);
                            SetStatus(Properties.Resources.l_137);
                        }
                    }
                    else if (status == 2)
                    {
                        MessageBox.Show(Properties.Resources.l_140, Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        SetControlDFU(false);
                        SetStatus(Properties.Resources.l_140);
                        _AppServer.Dispose();
                    }
                }));
                #endregion
            };
            // Progress events skip the culture step because they show only numbers, and each one
            // also refreshes the port label.
            _AppServer.OnSetDfuProgress += (progress) =>
            {
                #region -UI变更放在这里-
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.labComName.Content = _AppServer.PortName + "," + _AppServer.BaudRate.ToString();
                    if (progress >= 0 || progress <= 100)
                    {
                        // The value is used directly as a percentage, both for the bar and for the
                        // text, for example 37 shows "37%".
                        this.pbarDfuProgress.Value = progress;
                        this.txtDfuProgress.Content = (progress.ToString() + "%");
                    }
                }));
                #endregion
            };
            // Reply to SetReadConfigureBinaryFile and to the read that follows. Status 1 starts
            // the read, status 2 delivers the bytes to package into a file, and status 0 reports
            // failure, unlocks the controls and ends the session.
            _AppServer.OnReadConfigureBinaryFile += (status, fileContext) =>
            {
                //设置资源文件语言
                if (!string.IsNullOrEmpty(AppServer.AppLanguage))
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                }

                #region -UI变更放在这里-
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (status == 0)
                    {
                        MessageBox.Show(Properties.Resources.l_158, Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        SetControlConfigureBinaryFile(false, 0);
                        SetStatus(Properties.Resources.l_158);
                        _AppServer.Dispose();
                    }
                    else if (status == 1)
                    {
                        _AppServer.ReadConfigureBinaryFile();
                        SetStatus(Properties.Resources.l_160);
                    }
                    else if (status == 2)
                    {
                        // The folder text is joined directly with the file name, so it must end
                        // with a backslash; both SetControlInit and the folder picker supply one.
                        var path = this.txtReadConfigureBinaryFilePath.Text;
                        if (!System.IO.Directory.Exists(path))
                        {
                            System.IO.Directory.CreateDirectory(path);
                        }
                        string hwInfo = "";
                        // Without a device object the file has no hardware prefix and is tagged
                        // with version "1.0", so the name is just the yyyyMMdd date plus ".conf".
                        string fwVersion = "1.0";
                        string filePath = path + System.DateTime.Now.ToString("yyyyMMdd") + ".conf";
                        if (_AppServer._Device != null)
                        {
                            hwInfo = new HWInfoModel(_AppServer._Device).ToString();
                            fwVersion = _AppServer._Device.FirmwareVersion;
                            // With a device the name becomes the hardware text, an underscore and
                            // the date, for example hwInfo_yyyyMMdd.conf.
                            filePath = path + hwInfo + "_" + System.DateTime.Now.ToString("yyyyMMdd") + ".conf";
                        }

                        // Wraps the raw bytes with the Conf file type, hardware text and firmware
                        // version; OnWriteConfigureBinaryFile later parses this wrapper and checks
                        // those fields.
                        var packageResult = FilePackageHelper.PackageFile(
                            fileContext,
                            filePath,
                            FileType.Conf,
                            hwInfo,
                            fwVersion,
                            null);

                        if (packageResult.Success)
                        {
                            MessageBox.Show(Properties.Resources.l_159 + "\n" + Properties.Resources.l_157 + filePath, Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            SetStatus(Properties.Resources.l_159);
                        }
                        else
                        {
                            MessageBox.Show(Properties.Resources.l_158, Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            SetStatus(Properties.Resources.l_158);
                        }

                        // Controls are unlocked whatever the outcome; unlike status 0, a completed
                        // read keeps the session open.
                        SetControlConfigureBinaryFile(false, 0);
                    }
                }));
                #endregion
            };
            // Same pattern as OnSetDfuProgress, applied to the read bar.
            _AppServer.OnReadConfigureBinaryFileProgress += (progress) =>
            {
                #region -UI变更放在这里-
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.labComName.Content = _AppServer.PortName + "," + _AppServer.BaudRate.ToString();
                    if (progress >= 0 || progress <= 100)
                    {
                        this.pbarReadConfigureBinaryFileProgress.Value = progress;
                        this.txtReadConfigureBinaryFileProgress.Content = (progress.ToString() + "%");
                    }
                }));
                #endregion
            };
            // Reply to SetWriteConfigureBinaryFile and to the write that follows. Status 1 parses
            // the chosen file and sends its content only if it is a Conf package whose hardware
            // matches the device. Status 0 reports failure and ends the session, and status 2
            // reports success.
            _AppServer.OnWriteConfigureBinaryFile += (status) =>
            {
                //设置资源文件语言
                if (!string.IsNullOrEmpty(AppServer.AppLanguage))
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                }

                #region -UI变更放在这里-
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (status == 0)
                    {
                        MessageBox.Show(Properties.Resources.l_161, Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        SetControlConfigureBinaryFile(false, 1);
                        SetStatus(Properties.Resources.l_161);
                        _AppServer.Dispose();
                    }
                    else if (status == 1)
                    {
                        // Stays false unless every check passes, so any parse failure, wrong type
                        // or hardware mismatch ends up in the single error branch below.
                        bool isSend = false;

                        // The path is read from the text box again at reply time, so a change made
                        // after clicking Write takes effect here.
                        var packageResult = FilePackageHelper.ParsePackageFile(this.txtWriteConfigureBinaryFilePath.Text.Trim());
                        if (packageResult.Success 
                            && packageResult.Data != null 
                            && packageResult.Data.FileType == FileType.Conf)
                        {
                            var devHW = new HWInfoModel(_AppServer._Device);
                            // HWInfoModel is built from the live device on one side and from the
                            // packaged hardware string on the other, and IsConfigValid decides
                            // whether the two match.
                            var fileHW = new HWInfoModel(packageResult.Data.HwInfo);

                            if (HWInfoModel.IsConfigValid(devHW, fileHW))
                            {
                                _AppServer.WriteConfigureBinaryFile(packageResult.Data.ContentBytes);
                                isSend = true;
                            }
                        }

                        if (isSend)
                        {
                            SetStatus(Properties.Resources.l_163);
                        }
                        else
                        {
                            MessageBox.Show(Properties.Resources.l_164, Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            // A rejected file unlocks the controls but keeps the session open, so
                            // the user can pick another file.
                            SetControlConfigureBinaryFile(false, 1);
                            SetStatus(Properties.Resources.l_164);
                        }
                    }
                    else if (status == 2)
                    {
                        MessageBox.Show(Properties.Resources.l_162, Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        SetControlConfigureBinaryFile(false, 1);
                        SetStatus(Properties.Resources.l_162);
                    }
                }));
                #endregion
            };
            // Same pattern again, for the write bar.
            _AppServer.OnWriteConfigureBinaryFileProgress += (progress) =>
            {
                #region -UI变更放在这里-
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.labComName.Content = _AppServer.PortName + "," + _AppServer.BaudRate.ToString();
                    if (progress >= 0 || progress <= 100)
                    {
                        this.pbarWriteConfigureBinaryFileProgress.Value = progress;
                        this.txtWriteConfigureBinaryFileProgress.Content = (progress.ToString() + "%");
                    }
                }));
                #endregion
            };
            // Device log text is shown only in debug mode, and anything that arrives outside it is
            // dropped. Invoke is synchronous, so the raising thread waits until the log entry has
            // been added.
            _AppServer.OnRevCOMLog += (log) =>
            {
                #region -UI变更放在这里-
                if (IsDebuging)
                {
                    this.Dispatcher.Invoke(new AppendTextDelegate(InputLog), log);
                }
                #endregion
            };
            // Runs when the session ends. It returns the window to the device-info page with
            // placeholder labels and no device image, leaves debug mode, and disables the device
            // menus.
            _AppServer.OnDisconnected += () =>
            {
                //设置资源文件语言
                if (!string.IsNullOrEmpty(AppServer.AppLanguage))
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                }

                #region -UI变更放在这里-
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Hides the overlay in case a request was still waiting for a reply when the
                    // connection dropped.
                    _loading.Visibility = Visibility.Hidden;
                    ShowMenu(0);
                    this.imgDeviceType.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Device/NoDevice.png"));
                    this.labID.Content = "--";
                    this.labDeviceType.Content = "--";
                    this.labFirmwareVersion.Content = "--";
                    // A session that ends in debug mode leaves it, so a reconnect starts in
                    // configuration mode.
                    IsDebuging = false;
                    this.btnDebugMode.Content = Properties.Resources.l_013;
                    // Order matters: SetControlDebugging(false) enables the menu buttons and
                    // SetControlConnectStatus(false) then disables them, so the disconnected state
                    // is the one that stays.
                    SetControlDebugging(false);
                    SetControlConnectStatus(false);
                }));
                #endregion
            };
            #endregion

            #region -TimeOut-
            // Fires every 1000 ms; setting Enabled already starts it.
            this._Timer = new System.Timers.Timer(1000);
            this._Timer.Enabled = true;
            this._Timer.Elapsed += new System.Timers.ElapsedEventHandler((object sender, System.Timers.ElapsedEventArgs e) =>
            {
                try
                {
                    // While a read or write is in progress the status belongs to that operation
                    // and is left alone.
                    if (_AppServer.IsReadWrite) { return; }

                    // The five-second rule uses LastStatusTime, which every SetStatus call
                    // refreshes, so after a reset the next one comes at least five seconds later.
                    if ((System.DateTime.Now - this.LastStatusTime).TotalSeconds > 5)
                    {
                        //设置资源文件语言
                        if (!string.IsNullOrEmpty(AppServer.AppLanguage))
                        {
                            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(AppServer.AppLanguage);
                        }

                        // With a device still connected the last message stays on screen however
                        // old it is.
                        if (!_AppServer.IsConnected)
                        {
                            // Safe to call from the timer thread, because SetStatus marshals the
                            // label update onto the dispatcher.
                            SetStatus(Properties.Resources.l_012);
                        }
                    }
                }
                catch (Exception)
                {
                }
            });
            this._Timer.Start();
            #endregion
        }

        #region -UI相关-

        /// <summary>
        /// Index map: 0 device info, 1 quick settings, 2 advanced settings, 3 firmware upgrade, 4
        /// configuration files, 5 debug log. Every page is collapsed and every menu button cleared
        /// first, then only the matching page is shown, so any other index leaves no page visible.
        /// Page 5 has no menu button to highlight.
        /// </summary>
        public void ShowMenu(int i)
        {
            // MenuIndex is what OnGetDeviceConfig and OnSetDeviceConfig check to decide about page
            // switching and the kind of confirmation.
            this.MenuIndex = i;

            btnDeviceInfo.Background = Brushes.Transparent;
            btnQuickSettings.Background = Brushes.Transparent;
            btnAdvancedSettings.Background = Brushes.Transparent;
            btnDFU.Background = Brushes.Transparent;
            btnConfigureBinaryFile.Background = Brushes.Transparent;

            this.gDevice.Visibility = Visibility.Collapsed;
            if (i == 0)
            {
                this.gDevice.Visibility = Visibility.Visible;
                // This light blue background marks the selected menu button; the other buttons
                // were reset to transparent above.
                btnDeviceInfo.Background = new BrushConverter().ConvertFromString("#DDEFFF") as Brush;
            }


            this.gQuickSettings.Visibility = Visibility.Collapsed;
            if (i == 1)
            {
                this.gQuickSettings.Visibility = Visibility.Visible;
                btnQuickSettings.Background = new BrushConverter().ConvertFromString("#DDEFFF") as Brush;
            }

            this.gAdvancedSettings.Visibility = Visibility.Collapsed;
            if (i == 2)
            {
                this.gAdvancedSettings.Visibility = Visibility.Visible;
                btnAdvancedSettings.Background = new BrushConverter().ConvertFromString("#DDEFFF") as Brush;
            }

            this.gDFU.Visibility = Visibility.Collapsed;
            if (i == 3)
            {
                this.gDFU.Visibility = Visibility.Visible;
                btnDFU.Background = new BrushConverter().ConvertFromString("#DDEFFF") as Brush;
            }

            this.gConfigureBinaryFile.Visibility = Visibility.Collapsed;
            if (i == 4)
            {
                this.gConfigureBinaryFile.Visibility = Visibility.Visible;
                btnConfigureBinaryFile.Background = new BrushConverter().ConvertFromString("#DDEFFF") as Brush;
            }

            this.gDebugMode.Visibility = Visibility.Collapsed;
            if (i == 5)
            {
                this.gDebugMode.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// One-time setup after InitializeComponent. The item strings loaded here are exact keys:
        /// ShowConfig selects them by value and GetDeviceConfig switches on them, so renaming one
        /// must be done in all three places. Any exception is swallowed, which leaves the remaining
        /// setup steps undone.
        /// </summary>
        public void SetControlInit()
        {
            try
            {
                // Outside factory mode the device ID is shown read-only and the auto-increment
                // option is removed from the layout.
                if(IsFactory== false)
                {
                    this.txtDeviceID.IsEnabled = false;
                    this.ccbAutoAdd.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.txtDeviceID.IsEnabled=true;
                    this.ccbAutoAdd.Visibility = Visibility.Visible;
                }

                // Device menus stay disabled until SetControlConnectStatus(true) enables them
                // after a connection.
                btnQuickSettings.IsEnabled = false;
                btnAdvancedSettings.IsEnabled = false;
                btnDFU.IsEnabled = false;
                btnConfigureBinaryFile.IsEnabled = false;
                btnDebugMode.IsEnabled = false;

                // Interval choices, mapped to seconds in GetDeviceConfig, for example "5min"
                // becomes 300.
                this.cbbInterval.ItemsSource = new string[] { "10s", "30s", "1min", "5min", "10min", "15min", "30min", "1h" };
                // Position matters: ShowConfig and GetDeviceConfig use SelectedIndex for this list
                // and the next, so "IPV4V6" is index 2.
                this.cbbAPNPDPType.ItemsSource = new string[] { "IP", "IPV6", "IPV4V6", "PPP" };
                this.cbbAPNAuthType.ItemsSource = new string[] { "NONE", "PAP", "CHAP", "PAP or CHAP" };
                // Full speed list; SetControlDeviceType replaces it with a shorter list for LTE
                // hardware.
                this.cbbBandRate.ItemsSource = new string[] { "1200", "2400", "4800", "9600", "14400", "19200", "38400", "56000", "57600", "115200" };
                // ShowConfig and GetDeviceConfig store "9bit" as 1 and "8bit" as 0.
                this.cbbDataBits.ItemsSource = new string[] { "8bit", "9bit" };
                // Stop-bit codes in the configuration are 0 for "0.5bit", 1 for "1bit", 2 for
                // "1.5bit" and 3 for "2bit".
                this.cbbNumberOfStopBits.ItemsSource = new string[] { "0.5bit", "1bit", "1.5bit", "2bit" };
                // Parity codes are 0 for None, 1 for Even and 2 for Odd.
                this.cbbParitybit.ItemsSource = new string[] { "None", "Even", "Odd" };
                // "None" maps to 0 seconds, which is also the fallback for an unknown selection in
                // GetDeviceConfig.
                this.cbbRereadTime.ItemsSource = new string[] { "None", "10s", "30s", "1min", "5min", "10min", "15min", "30min", "1h" };
                // Adds "6h" and "24h" on top of the interval list.
                this.cbbTagAliveTime.ItemsSource = new string[] { "10s", "30s", "1min", "5min", "10min", "15min", "30min", "1h", "6h", "24h" };

                // Default folder for saved configuration files, ending in a backslash because
                // OnReadConfigureBinaryFile appends the file name directly.
                this.txtReadConfigureBinaryFilePath.Text = AppDomain.CurrentDomain.BaseDirectory + "ConfFiles\\";

                // The same path labLogPath_MouseDoubleClick opens.
                labLogPath.Content = AppDomain.CurrentDomain.BaseDirectory + "\\Logs\\debug.log";
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 设置控件，根据设备类型显示不同控件
        /// </summary>
        /// <param name="type"></param>
        public void SetControlDeviceType(DeviceType deviceType, HardwareType hardwareType, string firmwareVersion)
        {
            #region -显示设备类型图片-
            // The picture depends on both the device type and the hardware type; any combination
            // not listed falls back to the no-device image.
            if (deviceType == DeviceType.RD06)
            {
                if(hardwareType==HardwareType.GSM)
                {
                    this.imgDeviceType.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Device/RD06.png"));
                }
                else if (hardwareType == HardwareType.LTE)
                {
                    this.imgDeviceType.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Device/RD064G.png"));
                }
                else if (hardwareType == HardwareType.WiFi)
                {
                    this.imgDeviceType.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Device/RD06WiFi.png"));
                }
                else
                {
                    this.imgDeviceType.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Device/NoDevice.png"));
                }
            }
            else if (deviceType == DeviceType.RD07)
            {
                if (hardwareType == HardwareType.GSM)
                {
                    this.imgDeviceType.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Device/RD07.png"));
                }
                else if (hardwareType == HardwareType.LTE)
                {
                    this.imgDeviceType.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Device/RD074G.png"));
                }
                else if (hardwareType == HardwareType.WiFi)
                {
                    this.imgDeviceType.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Device/RD07WiFi.png"));
                }
                else
                {
                    this.imgDeviceType.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Device/NoDevice.png"));
                }
            }
            else
            {
                this.imgDeviceType.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Device/NoDevice.png"));
            }
            #endregion

            #region -根据设备类型，显示界面-
            // Every hardware-specific section is collapsed first, so a hardware type other than
            // LTE, GSM or WiFi leaves all of them hidden.
            this.gQuickSettings_1.Visibility = Visibility.Collapsed;
            this.gQuickSettings_2.Visibility = Visibility.Collapsed;
            this.gQuickSettings_1B.Visibility = Visibility.Collapsed;
            this.gQuickSettings_2B.Visibility = Visibility.Collapsed;
            this.layoutTransmission.Visibility = Visibility.Collapsed;
            this.layoutWiFi.Visibility = Visibility.Collapsed;
            this.layoutProxy.Visibility = Visibility.Collapsed;

            // Cellular hardware gets the serial section (layout3), the APN and proxy sections, and
            // five numbered menu entries whose labels match the section headings.
            if (hardwareType==HardwareType.LTE || hardwareType == HardwareType.GSM)
            {
                this.gQuickSettings_1B.Visibility = Visibility.Visible;
                this.gQuickSettings_2B.Visibility = Visibility.Visible;

                labMenu0.Content = "1、" + Properties.Resources.l_006;
                labMenu1.Content = "2、" + Properties.Resources.l_025;
                labMenu2.Content = "3、" + Properties.Resources.l_054;
                labMenu3.Content = "4、" + Properties.Resources.l_061;
                labMenu4.Content = "5、" + Properties.Resources.l_075;

                labLayout0Name.Content = "(1)" + Properties.Resources.l_006;
                labLayout1Name.Content = "(2)" + Properties.Resources.l_025;
                labLayout2Name.Content = "(3)" + Properties.Resources.l_054;
                labLayout3Name.Content = "(4)" + Properties.Resources.l_061;
                labLayout4Name.Content = "(5)" + Properties.Resources.l_075;

                layout3.Visibility = Visibility.Visible;
                this.rbtnHttp.Visibility = Visibility.Visible;
                // Re-enables the IP option in case an older WiFi device had disabled it earlier in
                // this session.
                this.rbtnIp.IsEnabled = true;

                this.layoutAPN.Visibility = Visibility.Visible;
                this.layoutProxy.Visibility = Visibility.Visible;
            }
            else if (hardwareType == HardwareType.WiFi)
            {
                // WiFi hardware gets the transfer-mode quick settings and four numbered entries;
                // the fifth menu label is blanked and layout3's heading is not renumbered.
                this.gQuickSettings_1.Visibility = Visibility.Visible;
                this.layoutTransmission.Visibility = Visibility.Visible;

                labMenu0.Content = "1、" + Properties.Resources.l_006;
                labMenu1.Content = "2、" + Properties.Resources.l_025;
                labMenu2.Content = "3、" + Properties.Resources.l_054;
                labMenu3.Content = "4、" + Properties.Resources.l_075;
                labMenu4.Content = "";

                labLayout0Name.Content = "(1)" + Properties.Resources.l_006;
                labLayout1Name.Content = "(2)" + Properties.Resources.l_025;
                labLayout2Name.Content = "(3)" + Properties.Resources.l_054;
                labLayout4Name.Content = "(4)" + Properties.Resources.l_075;

                // Hidden keeps the serial section's space, and because it is not visible
                // GetDeviceConfig skips writing serial and RS485 values for WiFi devices.
                layout3.Visibility = Visibility.Hidden;

                // HTTP mode needs firmware 3.18 or later: "3.20" passes, while "3.9" has minor 9,
                // which is below 18, so the device is locked to IP mode. The string must parse as
                // a version, or this throws.
                if(new Version(firmwareVersion) >= new Version("3.18"))
                {
                    this.rbtnHttp.Visibility = Visibility.Visible;
                    this.rbtnIp.IsEnabled = true;
                    this.layoutProxy.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // Older WiFi firmware: HTTP is removed and IP is forced and locked, so
                    // GetDeviceConfig always takes its IP branch.
                    this.rbtnHttp.Visibility = Visibility.Collapsed;
                    this.rbtnIp.IsChecked = true;
                    this.rbtnIp.IsEnabled = false;
                }
                // Hidden means GetDeviceConfig's layoutAPN.IsVisible check fails, so APN fields
                // are never written for WiFi devices.
                this.layoutAPN.Visibility = Visibility.Hidden;
            }

            // LTE devices are offered speeds only up to 9600 and get the PDP and authentication
            // type rows; every other hardware type, WiFi included, gets the full list without
            // those rows.
            if (hardwareType == HardwareType.LTE)
            {
                cbbBandRate.ItemsSource = new string[] { "1200", "2400", "4800", "9600" };
                this.layoutAPNPDPType.Visibility = Visibility.Visible;
                this.layoutAPNAuthType.Visibility = Visibility.Visible;
            }
            else
            {
                cbbBandRate.ItemsSource = new string[] { "1200", "2400", "4800", "9600", "14400", "19200", "38400", "56000", "57600", "115200" };
                this.layoutAPNPDPType.Visibility = Visibility.Collapsed;
                this.layoutAPNAuthType.Visibility = Visibility.Collapsed;
            }
            #endregion
        }

        /// <summary>
        /// 设置控件连接状态
        /// </summary>
        /// <param name="isOk"></param>
        public void SetControlConnectStatus(bool isOk)
        {
            // Connected state enables the device menus and turns the connect button into a red
            // disconnect button. Disconnected state does the reverse with a green button. Both
            // branches re-enable the button because btnConnect_Click disables it while it works.
            if (isOk)
            {
                this.btnQuickSettings.IsEnabled = true;
                this.btnAdvancedSettings.IsEnabled = true;
                this.btnDFU.IsEnabled = true;
                this.btnConfigureBinaryFile.IsEnabled = true;
                this.btnDebugMode.IsEnabled = true;

                this.btnConnect.Content = Properties.Resources.l_098;
                this.btnConnect.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#d92727"));
                this.btnConnect.IsEnabled = true;
                this.btnConnect.Foreground = new SolidColorBrush(Colors.White);
            }
            else
            {
                this.btnQuickSettings.IsEnabled = false;
                this.btnAdvancedSettings.IsEnabled = false;
                this.btnDFU.IsEnabled = false;
                this.btnConfigureBinaryFile.IsEnabled = false;
                this.btnDebugMode.IsEnabled = false;

                this.btnConnect.Content = Properties.Resources.l_010;
                this.btnConnect.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#35aa47"));
                this.btnConnect.IsEnabled = true;
                this.btnConnect.Foreground = new SolidColorBrush(Colors.White);
            }
        }
        /// <summary>
        /// 读写参数时，设置界面控件防止操作影响
        /// </summary>
        /// <param name="isOk">true是在写防止影响，false是写完或没有写操作</param>
        public void SetControlReadWriteStatus(bool isOk)
        {
            // Called with true when a request is sent and with false from the reply handlers. The
            // false branch enables btnDFU and btnConfigureBinaryFile without checking the
            // connection or debug state, so callers that need them off must disable them
            // afterwards.
            if (isOk)
            {
                this.btnQuickSettingsSave.IsEnabled = false;
                this.btnAdvancedSettingsRead.IsEnabled = false;
                this.btnAdvancedSettingsSave.IsEnabled = false;
                this.btnDFU.IsEnabled = false;
                this.btnConfigureBinaryFile.IsEnabled = false;
                this.btnClearFlash.IsEnabled = false;
                this.btnReset.IsEnabled = false;
            }
            else
            {
                this.btnQuickSettingsSave.IsEnabled = true;
                this.btnAdvancedSettingsRead.IsEnabled = true;
                this.btnAdvancedSettingsSave.IsEnabled = true;
                this.btnDFU.IsEnabled = true;
                this.btnConfigureBinaryFile.IsEnabled = true;
                this.btnClearFlash.IsEnabled = true;
                this.btnReset.IsEnabled = true;
            }
        }

        /// <summary>
        /// 设置是否处于升级过程中
        /// </summary>
        /// <param name="isDFU">是否处于升级中，防止用户操作</param>
        public void SetControlDFU(bool isDFU)
        {
            // Locks navigation during an upgrade but leaves btnDFU itself alone, so the firmware
            // page stays selected. Unlocking also clears the progress bar and text for the next
            // run.
            if (isDFU)
            {
                this.btnDeviceInfo.IsEnabled = false;
                this.btnQuickSettings.IsEnabled = false;
                this.btnAdvancedSettings.IsEnabled = false;
                this.btnConfigureBinaryFile.IsEnabled = false;
                this.btnDebugMode.IsEnabled = false;

                this.imgDfu.IsEnabled = false;
                this.btnDfuStart.IsEnabled = false;
            }
            else
            {
                this.btnDeviceInfo.IsEnabled = true;
                this.btnQuickSettings.IsEnabled = true;
                this.btnAdvancedSettings.IsEnabled = true;
                this.btnConfigureBinaryFile.IsEnabled = true;
                this.btnDebugMode.IsEnabled = true;

                this.imgDfu.IsEnabled = true;
                this.btnDfuStart.IsEnabled = true;
                this.txtDfuProgress.Content = "";
                this.pbarDfuProgress.Value = 0;
            }
        }

        /// <summary>
        /// 设置是否处于读写配置文件过程中
        /// </summary>
        /// <param name="isReadOrWriteConfigBin">是否处于读写中，防止用户操作</param>
        public void SetControlConfigureBinaryFile(bool isReadOrWriteConfigBin, int readOrWrite)
        {
            // Both the read and the write controls are locked together, since only one transfer
            // runs at a time. Both branches zero the two progress bars so a new run starts from
            // empty.
            if (isReadOrWriteConfigBin)
            {
                this.btnDeviceInfo.IsEnabled = false;
                this.btnQuickSettings.IsEnabled = false;
                this.btnAdvancedSettings.IsEnabled = false;
                this.btnDFU.IsEnabled = false;
                this.btnDebugMode.IsEnabled = false;

                this.imgReadConfigureBinaryFile.IsEnabled = false;
                this.btnReadConfigureBinaryFile.IsEnabled = false;
                this.pbarReadConfigureBinaryFileProgress.Value = 0;
                this.txtReadConfigureBinaryFileProgress.Content = "";

                this.imgWriteConfigureBinaryFile.IsEnabled = false;
                this.btnWriteConfigureBinaryFile.IsEnabled = false;
                this.pbarWriteConfigureBinaryFileProgress.Value = 0;
                this.txtWriteConfigureBinaryFileProgress.Content = "";
            }
            else
            {
                this.btnDeviceInfo.IsEnabled = true;
                this.btnQuickSettings.IsEnabled = true;
                this.btnAdvancedSettings.IsEnabled = true;
                this.btnDFU.IsEnabled = true;
                this.btnConfigureBinaryFile.IsEnabled = true;
                this.btnDebugMode.IsEnabled = true;

                this.imgReadConfigureBinaryFile.IsEnabled = true;
                this.btnReadConfigureBinaryFile.IsEnabled = true;
                this.pbarReadConfigureBinaryFileProgress.Value = 0;
                this.txtReadConfigureBinaryFileProgress.Content = "";

                this.imgWriteConfigureBinaryFile.IsEnabled = true;
                this.btnWriteConfigureBinaryFile.IsEnabled = true;
                this.pbarWriteConfigureBinaryFileProgress.Value = 0;
                this.txtWriteConfigureBinaryFileProgress.Content = "";
            }
        }

        /// <summary>
        /// 设备是否处于调试状态下
        /// </summary>
        /// <param name="isDebugging">是否处于调试状态下</param>
        public void SetControlDebugging(bool isDebugging)
        {
            // btnDebugMode is not in this list, so it stays usable to leave debug mode.
            if (isDebugging)
            {
                this.btnDeviceInfo.IsEnabled = false;
                this.btnQuickSettings.IsEnabled = false;
                this.btnAdvancedSettings.IsEnabled = false;
                this.btnDFU.IsEnabled = false;
                this.btnConfigureBinaryFile.IsEnabled = false;
            }
            else
            {
                this.btnDeviceInfo.IsEnabled = true;
                this.btnQuickSettings.IsEnabled = true;
                this.btnAdvancedSettings.IsEnabled = true;
                this.btnDFU.IsEnabled = true;
                this.btnConfigureBinaryFile.IsEnabled = true;
            }
        }

        /// <summary>
        /// 根据配置类显示界面显示
        /// </summary>
        /// <param name="config"></param>
        public void ShowConfig(DeviceConfig config)
        {
            // Copies a configuration into every section of the form. The whole body sits in one
            // try block, so an exception in one section leaves the later sections showing their
            // old values.
            try
            {
                if (config == null) return;

                #region -快速设置-

                // The separately stored DeviceID_N wins over DeviceID whenever it is not blank.
                if (!string.IsNullOrWhiteSpace(config.DeviceID_N))
                {
                    this.txtDeviceID.Text = config.DeviceID_N;
                }
                else
                {
                    this.txtDeviceID.Text = config.DeviceID;
                }

                txtQuickSettingsAPN.Text = config.APN;

                // Clearing first means a non-WiFi configuration shows empty WiFi boxes rather than
                // values left from a previous device.
                txtQuickSettings_WiFi.Text = "";
                txtQuickSettings_WiFiPassword.Text = "";
                // IsWiFi drives both the quick-settings transfer mode here and the advanced
                // transfer section further down.
                if (config.IsWiFi)
                {
                    gQuickSettings_2.Visibility = Visibility.Visible;
                    rbtnQuickSettingsTransferMode1.IsChecked = true;

                    txtQuickSettings_WiFi.Text = config.WiFiName;
                    txtQuickSettings_WiFiPassword.Text = config.WiFiPassword;
                }
                else
                {
                    gQuickSettings_2.Visibility = Visibility.Collapsed;
                    rbtnQuickSettingsTransferMode0.IsChecked = true;
                }


                #endregion

                #region -服务器设置-

                // All server boxes are cleared first, so switching between HTTP and IP never shows
                // leftovers from the other mode.
                txtHttpUrl.Text = "";
                txtProxyIP.Text = "";
                txtProxyPort.Text = "";
                txtIP.Text = "";
                txtPort.Text = "";
                // In HTTP mode the URL is kept in the same IP field that holds the address in
                // TCP/IP mode.
                if (config.IsHttp)
                {
                    rbtnHttp.IsChecked = true;
                    this.layoutTCPIP.Visibility = Visibility.Collapsed;
                    this.layoutHttp.Visibility = Visibility.Visible;

                    txtHttpUrl.Text = config.IP;

                    txtProxyIP.Text = config.ProxyIP;
                    // A port of zero or less is shown as an empty box, and GetDeviceConfig turns
                    // an empty box back into 0, so the value survives a round trip.
                    if (config.ProxyPort > 0)
                    {
                        txtProxyPort.Text = config.ProxyPort.ToString();
                    }
                    else
                    {
                        txtProxyPort.Text = "";
                    }
                }
                else
                {
                    rbtnIp.IsChecked = true;
                    this.layoutTCPIP.Visibility = Visibility.Visible;
                    this.layoutHttp.Visibility = Visibility.Collapsed;

                    // TcpUdp 1 selects TCP; every other value shows UDP, and GetDeviceConfig then
                    // writes it back as 0.
                    if (config.TcpUdp == 1)
                    {
                        rbtnTcp.IsChecked = true;
                    }
                    else
                    {
                        rbtnUdp.IsChecked = true;
                    }

                    txtIP.Text = config.IP;
                    if (config.Port > 0)
                    {
                        txtPort.Text = config.Port.ToString();
                    }
                    else
                    {
                        txtPort.Text = "";
                    }
                }

                #endregion

                #region -APN配置-

                txtAPN.Text = config.APN;
                txtAPNName.Text = config.APNName;
                txtAPNPassword.Text = config.APNPassword;
                // These are positions in the lists from SetControlInit, for example APNType 1
                // selects "IPV6".
                cbbAPNPDPType.SelectedIndex = config.APNType;
                cbbAPNAuthType.SelectedIndex = config.APNAuthType;

                #endregion

                #region -传输界面-

                txtWiFiName.Text = "";
                txtWiFiPassword.Text = "";
                if (config.IsWiFi)
                {
                    this.layoutWiFi.Visibility = Visibility.Visible;
                    rbtnWifi.IsChecked = true;

                    txtWiFiName.Text = config.WiFiName;
                    txtWiFiPassword.Text = config.WiFiPassword;
                }
                else
                {
                    this.layoutWiFi.Visibility = Visibility.Collapsed;
                    rbtnLan.IsChecked = true;
                }

                #endregion

                #region -数据发送-

                // The stored seconds are rounded down to the nearest listed option: 45 shows
                // "30s", 119 shows "1min", and anything below 30, including 0, shows "10s". A
                // later save writes the option's own value, so 45 becomes 30.
                if (config.Interval >= (60 * 60))
                {
                    this.cbbInterval.SelectedValue = "1h";
                }
                else if (config.Interval >= (30 * 60))
                {
                    this.cbbInterval.SelectedValue = "30min";
                }
                else if (config.Interval >= (15 * 60))
                {
                    this.cbbInterval.SelectedValue = "15min";
                }
                else if (config.Interval >= (10 * 60))
                {
                    this.cbbInterval.SelectedValue = "10min";
                }
                else if (config.Interval >= (5 * 60))
                {
                    this.cbbInterval.SelectedValue = "5min";
                }
                else if (config.Interval >= (1 * 60))
                {
                    this.cbbInterval.SelectedValue = "1min";
                }
                else if (config.Interval >= 30)
                {
                    this.cbbInterval.SelectedValue = "30s";
                }
                else
                {
                    this.cbbInterval.SelectedValue = "10s";
                }

                #endregion

                #region -串口设置-

                try
                {
                    // The speed is matched against the item strings, so it has to be one of the
                    // values in the currently loaded list.
                    this.cbbBandRate.SelectedValue = config.BandRate.ToString();
                }
                catch (Exception)
                {
                    this.cbbBandRate.SelectedIndex = 0;
                }


                if (config.DataBits == 1)
                {
                    this.cbbDataBits.SelectedValue = "9bit";
                }
                else
                {
                    this.cbbDataBits.SelectedValue = "8bit";
                }

                // Any code other than 0, 2 or 3 is shown as "1bit".
                if (config.NumberOfStopBits == 3)
                {
                    this.cbbNumberOfStopBits.SelectedValue = "2bit";
                }
                else if (config.NumberOfStopBits == 2)
                {
                    this.cbbNumberOfStopBits.SelectedValue = "1.5bit";
                }
                else if (config.NumberOfStopBits == 0)
                {
                    this.cbbNumberOfStopBits.SelectedValue = "0.5bit";
                }
                else
                {
                    this.cbbNumberOfStopBits.SelectedValue = "1bit";
                }

                // Any code other than 1 or 2 is shown as "None".
                if (config.Paritybit == 2)
                {
                    this.cbbParitybit.SelectedValue = "Odd";
                }
                else if (config.Paritybit == 1)
                {
                    this.cbbParitybit.SelectedValue = "Even";
                }
                else
                {
                    this.cbbParitybit.SelectedValue = "None";
                }

                #endregion

                #region -RS485设置-

                // Mode 1 is Modbus; every other value selects active transport.
                if (config.RS485_WorkingMode == 1)
                {
                    this.rbtnModbus.IsChecked = true;
                }
                else
                {
                    this.rbtnActiveTransport.IsChecked = true;
                }

                this.txtRS485Address.Text = config.RS485_Address;

                #endregion

                #region -重读时间-

                // Rounded down like the interval, except that anything below 10 seconds shows
                // "None", which saves back as 0.
                if (config.RereadTime >= (60 * 60))
                {
                    this.cbbRereadTime.SelectedValue = "1h";
                }
                else if (config.RereadTime >= (30 * 60))
                {
                    this.cbbRereadTime.SelectedValue = "30min";
                }
                else if (config.RereadTime >= (15 * 60))
                {
                    this.cbbRereadTime.SelectedValue = "15min";
                }
                else if (config.RereadTime >= (10 * 60))
                {
                    this.cbbRereadTime.SelectedValue = "10min";
                }
                else if (config.RereadTime >= (5 * 60))
                {
                    this.cbbRereadTime.SelectedValue = "5min";
                }
                else if (config.RereadTime >= (1 * 60))
                {
                    this.cbbRereadTime.SelectedValue = "1min";
                }
                else if (config.RereadTime >= 30)
                {
                    this.cbbRereadTime.SelectedValue = "30s";
                }
                else if (config.RereadTime >= 10)
                {
                    this.cbbRereadTime.SelectedValue = "10s";
                }
                else
                {
                    this.cbbRereadTime.SelectedValue = "None";
                }

                #endregion

                #region -标签存活时间-

                // Rounded down from 86400 seconds ("24h") through 21600 ("6h") to 30 ("30s");
                // anything below 30 shows "10s".
                if (config.TagAliveTime >= (24 * 60 * 60))
                {
                    this.cbbTagAliveTime.SelectedValue = "24h";
                }
                else if (config.TagAliveTime >= (6 * 60 * 60))
                {
                    this.cbbTagAliveTime.SelectedValue = "6h";
                }
                else if (config.TagAliveTime >= (60 * 60))
                {
                    this.cbbTagAliveTime.SelectedValue = "1h";
                }
                else if (config.TagAliveTime >= (30 * 60))
                {
                    this.cbbTagAliveTime.SelectedValue = "30min";
                }
                else if (config.TagAliveTime >= (15 * 60))
                {
                    this.cbbTagAliveTime.SelectedValue = "15min";
                }
                else if (config.TagAliveTime >= (10 * 60))
                {
                    this.cbbTagAliveTime.SelectedValue = "10min";
                }
                else if (config.TagAliveTime >= (5 * 60))
                {
                    this.cbbTagAliveTime.SelectedValue = "5min";
                }
                else if (config.TagAliveTime >= (1 * 60))
                {
                    this.cbbTagAliveTime.SelectedValue = "1min";
                }
                else if (config.TagAliveTime >= (30))
                {
                    this.cbbTagAliveTime.SelectedValue = "30s";
                }
                else
                {
                    this.cbbTagAliveTime.SelectedValue = "10s";
                }

                #endregion

                #region -工作模式-

                // Modbus mode shows the tag alive time and hides the reread time, and active
                // transport does the opposite, matching the two radio click handlers.
                if (config.RS485_WorkingMode == 1)
                {
                    this.layoutRereadTime.Visibility = Visibility.Collapsed;
                    this.layoutAliveTime.Visibility = Visibility.Visible;
                    this.txtTipReread.Text = Properties.Resources.l_134;
                }
                else
                {
                    this.layoutRereadTime.Visibility = Visibility.Visible;
                    this.layoutAliveTime.Visibility = Visibility.Collapsed;
                    this.txtTipReread.Text = Properties.Resources.l_135;
                }
                #endregion

                #region -标签识别列表-
                // Draws the tag list from _Config, not from the config argument; the two are the
                // same object whenever the handlers call this method.
                ShowTagList();
                #endregion
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 获取配置界面参数及数据校验
        /// </summary>
        /// <returns></returns>
        public DeviceConfig GetDeviceConfig()
        {
            // Turns the form into a configuration, or returns null after a warning box when
            // nothing has been read yet or a field is invalid. Only the quick fields are read when
            // the quick page is visible, and the advanced fields otherwise. Sections hidden for
            // the current hardware are skipped through IsVisible checks. Any unexpected exception
            // shows a generic warning and also returns null.
            try
            {
                if (this._Config == null) return null;

                // Not a copy: every assignment below changes _Config directly. Values assigned
                // before a later check fails stay in _Config even though null is returned.
                DeviceConfig result = this._Config;

                if (this.gQuickSettings.IsVisible)
                {
                    #region -快速设置数据校验-

                    // IsVisible is true only when the element and all its ancestors are shown, so
                    // these checks follow what SetControlDeviceType chose for the hardware.
                    if (this.gQuickSettings_1B.IsVisible)
                    {
                        #region -APN-
                        if (!string.IsNullOrEmpty(this.txtQuickSettingsAPN.Text.Trim()))
                        {
                            // At most 28 characters after trimming; an empty APN passes and is
                            // stored as empty.
                            if (this.txtQuickSettingsAPN.Text.Trim().Length > 28)
                            {
                                MessageBox.Show(string.Format(Properties.Resources.l_099, 28), Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                return null;
                            }
                        }
                        result.APN = this.txtQuickSettingsAPN.Text.Trim();
                        #endregion
                    }

                    if (this.gQuickSettings_1.IsVisible)
                    {
                        #region -WiFi -
                        if (!string.IsNullOrEmpty(this.txtQuickSettings_WiFi.Text.Trim()))
                        {
                            // A WiFi name or password may be up to 31 characters and must not
                            // contain '#'; empty is allowed.
                            if (this.txtQuickSettings_WiFi.Text.Trim().Length > 31 || this.txtQuickSettings_WiFi.Text.Trim().Contains('#'))
                            {
                                MessageBox.Show(string.Format(Properties.Resources.l_100, 31), Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                return null;
                            }
                        }
                        if (!string.IsNullOrEmpty(this.txtQuickSettings_WiFiPassword.Text.Trim()))
                        {
                            if (this.txtQuickSettings_WiFiPassword.Text.Trim().Length > 31 || this.txtQuickSettings_WiFiPassword.Text.Trim().Contains('#'))
                            {
                                MessageBox.Show(string.Format(Properties.Resources.l_101, 31), Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                return null;
                            }
                        }
                        // Quick WiFi mode is read from the transfer radio; name and password are
                        // stored even in LAN mode.
                        result.IsWiFi = (this.rbtnQuickSettingsTransferMode1.IsChecked == true ? true : false);
                        result.WiFiName = this.txtQuickSettings_WiFi.Text.Trim();
                        result.WiFiPassword = this.txtQuickSettings_WiFiPassword.Text.Trim();
                        #endregion
                    }

                    #endregion
                }
                else
                {
                    #region -ID-

                    // Accepts 0 to 15 word characters, so an empty ID passes. .NET's \w also
                    // matches letters outside ASCII and the underscore.
                    if (!Regex.IsMatch(this.txtDeviceID.Text.Trim(), "^\\w{0,15}$"))
                    {
                        MessageBox.Show(string.Format(Properties.Resources.l_148, 15), Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        return null;
                    }
                    // The ID is written only in factory mode; otherwise the check runs but the
                    // value is discarded.
                    if (IsFactory)
                    {
                        result.DeviceID_N = this.txtDeviceID.Text.Trim();
                    }

                    #endregion

                    #region -服务器设置数据校验-

                    // The server mode follows the IP radio alone, so any state other than checked
                    // counts as HTTP.
                    if (this.rbtnIp.IsChecked == true)
                    {
                        #region -IP-

                        result.IsHttp = false;

                        if (this.rbtnTcp.IsChecked == true)
                        {
                            result.TcpUdp = 1;
                        }
                        else
                        {
                            result.TcpUdp = 0;
                        }

                        result.IP = this.txtIP.Text.Trim();

                        if (!string.IsNullOrEmpty(this.txtPort.Text.Trim()))
                        {
                            // The regex limits the text to 1 to 6 digits, so the Int32 conversion
                            // cannot overflow; the range check then rejects values like "70000".
                            // An empty box stores 0.
                            if (!Regex.IsMatch(this.txtPort.Text.Trim(), "^\\d{1,6}$") || Convert.ToInt32(this.txtPort.Text.Trim()) < 0 || Convert.ToInt32(this.txtPort.Text.Trim()) > 65535)
                            {
                                MessageBox.Show(string.Format(Properties.Resources.l_102 + "[0-" + 65535 + "]"), Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                return null;
                            }
                            result.Port = Convert.ToInt32(this.txtPort.Text.Trim());
                        }
                        else
                        {
                            result.Port = 0;
                        }

                        #endregion
                    }
                    else
                    {
                        #region -HTTP-
                        result.IsHttp = true;
                        if (!string.IsNullOrEmpty(this.txtHttpUrl.Text.Trim()))
                        {
                            if (this.txtHttpUrl.Text.Trim().IndexOf("http://") != 0 && this.txtHttpUrl.Text.Trim().IndexOf("https://") != 0)
                            {
                                MessageBox.Show(string.Format(Properties.Resources.l_103), Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                return null;
                            }
                        }

                        result.IP = this.txtHttpUrl.Text.Trim();
                        result.ProxyIP = this.txtProxyIP.Text.Trim();

                        if (!string.IsNullOrEmpty(this.txtProxyPort.Text.Trim()))
                        {
                            if (!Regex.IsMatch(this.txtProxyPort.Text.Trim(), "^\\d{1,6}$") || Convert.ToInt32(this.txtProxyPort.Text.Trim()) < 0 || Convert.ToInt32(this.txtProxyPort.Text.Trim()) > 65535)
                            {
                                MessageBox.Show(string.Format(Properties.Resources.l_104 + "[0-" + 65535 + "]"), Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                return null;
                            }
                            result.ProxyPort = Convert.ToInt32(this.txtProxyPort.Text.Trim());
                        }
                        else
                        {
                            result.ProxyPort = 0;
                        }
                        #endregion
                    }

                    #endregion

                    #region -APN设置数据校验-

                    // APN fields are written only for cellular hardware; each may be up to 28
                    // characters.
                    if (this.layoutAPN.IsVisible)
                    {
                        if (!string.IsNullOrEmpty(this.txtAPN.Text.Trim()) && this.txtAPN.Text.Trim().Length > 28)
                        {
                            MessageBox.Show(string.Format(Properties.Resources.l_099, 28), Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            return null;
                        }
                        if (!string.IsNullOrEmpty(this.txtAPNName.Text.Trim()) && this.txtAPNName.Text.Trim().Length > 28)
                        {
                            MessageBox.Show(string.Format(Properties.Resources.l_105, 28), Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            return null;
                        }
                        if (!string.IsNullOrEmpty(this.txtAPNPassword.Text.Trim()) && this.txtAPNPassword.Text.Trim().Length > 28)
                        {
                            MessageBox.Show(string.Format(Properties.Resources.l_106, 28), Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            return null;
                        }
                        result.APN = this.txtAPN.Text.Trim();
                        result.APNName = this.txtAPNName.Text.Trim();
                        result.APNPassword = this.txtAPNPassword.Text.Trim();
                        // Stored as list positions; with nothing selected the value is -1.
                        result.APNType = cbbAPNPDPType.SelectedIndex;
                        result.APNAuthType = cbbAPNAuthType.SelectedIndex;
                    }

                    #endregion

                    #region -传输界面数据校验-
                    // The transmission section exists only for WiFi hardware, where it overrides
                    // the quick-settings WiFi values.
                    if (this.layoutTransmission.IsVisible)
                    {
                        if (!string.IsNullOrEmpty(this.txtWiFiName.Text.Trim()))
                        {
                            if (this.txtWiFiName.Text.Trim().Length > 31 || this.txtWiFiName.Text.Trim().Contains('#'))
                            {
                                MessageBox.Show(string.Format(Properties.Resources.l_100, 31), Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                return null;
                            }
                        }
                        if (!string.IsNullOrEmpty(this.txtWiFiPassword.Text.Trim()))
                        {
                            if (this.txtWiFiPassword.Text.Trim().Length > 31 || this.txtWiFiPassword.Text.Trim().Contains('#'))
                            {
                                MessageBox.Show(string.Format(Properties.Resources.l_101, 31), Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                return null;
                            }
                        }
                        result.IsWiFi = (this.rbtnWifi.IsChecked == true ? true : false);
                        result.WiFiName = this.txtWiFiName.Text.Trim();
                        result.WiFiPassword = this.txtWiFiPassword.Text.Trim();
                    }
                    #endregion

                    #region -数据发送-
                    // An unrecognised or missing selection matches no case, so Interval keeps its
                    // previous value.
                    string intervalVal = this.cbbInterval.SelectedValue as string;
                    switch (intervalVal)
                    {
                        case "10s":
                            result.Interval = 10;
                            break;
                        case "30s":
                            result.Interval = 30;
                            break;
                        case "1min":
                            result.Interval = (1 * 60);
                            break;
                        case "5min":
                            result.Interval = (5 * 60);
                            break;
                        case "10min":
                            result.Interval = (10 * 60);
                            break;
                        case "15min":
                            result.Interval = (15 * 60);
                            break;
                        case "30min":
                            result.Interval = (30 * 60);
                            break;
                        case "1h":
                            result.Interval = (60 * 60);
                            break;
                    }
                    #endregion

                    #region -串口设置数据校验-
                    // Only for hardware that shows the serial section. An empty selection in any
                    // of these combo boxes makes ToString throw, and the outer catch turns that
                    // into the generic warning.
                    if (this.layout3.IsVisible)
                    {
                        result.BandRate = Convert.ToInt32(this.cbbBandRate.SelectedValue.ToString());

                        if (this.cbbDataBits.SelectedValue.ToString() == "9bit")
                        {
                            result.DataBits = 1;
                        }
                        else
                        {
                            result.DataBits = 0;
                        }

                        // An unmatched text leaves NumberOfStopBits unchanged, because this chain
                        // has no final else.
                        if (this.cbbNumberOfStopBits.SelectedValue.ToString() == "2bit")
                        {
                            result.NumberOfStopBits = 3;
                        }
                        else if (this.cbbNumberOfStopBits.SelectedValue.ToString() == "1.5bit")
                        {
                            result.NumberOfStopBits = 2;
                        }
                        else if (this.cbbNumberOfStopBits.SelectedValue.ToString() == "0.5bit")
                        {
                            result.NumberOfStopBits = 0;
                        }
                        else if (this.cbbNumberOfStopBits.SelectedValue.ToString() == "1bit")
                        {
                            result.NumberOfStopBits = 1;
                        }

                        if (this.cbbParitybit.SelectedValue.ToString() == "Odd")
                        {
                            result.Paritybit = 2;
                        }
                        else if (this.cbbParitybit.SelectedValue.ToString() == "Even")
                        {
                            result.Paritybit = 1;
                        }
                        else
                        {
                            result.Paritybit = 0;
                        }

                        #region -485设置数据校验-
                        if (this.rbtnModbus.IsChecked == true)
                        {
                            result.RS485_WorkingMode = 1;
                        }
                        else
                        {
                            result.RS485_WorkingMode = 0;
                        }

                        // The address must be exactly two letters or digits, or empty. PadLeft
                        // turns an empty value into "00", and a one-character value such as "7"
                        // fails the regex before that.
                        if (!string.IsNullOrEmpty(this.txtRS485Address.Text.Trim()))
                        {
                            if (!Regex.IsMatch(this.txtRS485Address.Text.Trim(), "^[a-zA-Z0-9]{2}$"))
                            {
                                MessageBox.Show(string.Format(Properties.Resources.l_107), Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                return null;
                            }
                        }
                        result.RS485_Address = this.txtRS485Address.Text.Trim().PadLeft(2, '0');
                        #endregion
                    }
                    #endregion

                    #region -重读时间-
                    // Unlike the interval, an unknown reread selection falls back to 0.
                    intervalVal = this.cbbRereadTime.SelectedValue as string;
                    switch (intervalVal)
                    {
                        case "None":
                            result.RereadTime = 0;
                            break;
                        case "10s":
                            result.RereadTime = 10;
                            break;
                        case "30s":
                            result.RereadTime = 30;
                            break;
                        case "1min":
                            result.RereadTime = (1 * 60);
                            break;
                        case "5min":
                            result.RereadTime = (5 * 60);
                            break;
                        case "10min":
                            result.RereadTime = (10 * 60);
                            break;
                        case "15min":
                            result.RereadTime = (15 * 60);
                            break;
                        case "30min":
                            result.RereadTime = (30 * 60);
                            break;
                        case "1h":
                            result.RereadTime = (60 * 60);
                            break;
                        default:
                            result.RereadTime = 0;
                            break;
                    }
                    #endregion

                    #region -标签存活时间-
                    // An unknown selection leaves TagAliveTime unchanged.
                    intervalVal = this.cbbTagAliveTime.SelectedValue as string;
                    switch (intervalVal)
                    {
                        case "10s":
                            result.TagAliveTime = 10;
                            break;
                        case "30s":
                            result.TagAliveTime = 30;
                            break;
                        case "1min":
                            result.TagAliveTime = (1 * 60);
                            break;
                        case "5min":
                            result.TagAliveTime = (5 * 60);
                            break;
                        case "10min":
                            result.TagAliveTime = (10 * 60);
                            break;
                        case "15min":
                            result.TagAliveTime = (15 * 60);
                            break;
                        case "30min":
                            result.TagAliveTime = (30 * 60);
                            break;
                        case "1h":
                            result.TagAliveTime = (60 * 60);
                            break;
                        case "6h":
                            result.TagAliveTime = (6 * 60 * 60);
                            break;
                        case "24h":
                            result.TagAliveTime = (24 * 60 * 60);
                            break;
                    }
                    #endregion
                }

                return result;
            }
            catch (Exception)
            {
                // string.Format with no arguments returns the resource text unchanged.
                MessageBox.Show(string.Format(Properties.Resources.l_108), Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                return null;
            }
        }

        #endregion

        #region -设备连接Device Connect-
        /// <summary>
        /// Each menu button only switches pages through ShowMenu, using the index map described
        /// there.
        /// </summary>
        private void btnDeviceInfo_Click(object sender, RoutedEventArgs e)
        {
            //设备属性
            ShowMenu(0);
        }
        private void btnQuickSettings_Click(object sender, RoutedEventArgs e)
        {
            //快速设置
            ShowMenu(1);
        }
        private void btnAdvancedSettings_Click(object sender, RoutedEventArgs e)
        {
            //高级设置
            ShowMenu(2);
        }

        private void btnDFU_Click(object sender, RoutedEventArgs e)
        {
            //固件升级按钮事件
            ShowMenu(3);
        }

        private void btnConfigureBinaryFile_Click(object sender, RoutedEventArgs e)
        {
            //读写配置文件
            ShowMenu(4);
        }
        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // Closing goes through Window_Closing, which asks for confirmation while a session
            // object exists.
            this.Close();
        }

        /// <summary>
        /// Connect device
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            // With a live session this button disconnects. The button stays disabled until a
            // SetControlConnectStatus call re-enables it. Dispose runs on a worker task so the UI
            // stays responsive.
            if (_AppServer.IsConnected)
            {
                this.btnConnect.Content = Properties.Resources.l_117;
                this.btnConnect.IsEnabled = false;
                this.btnConnect.Foreground = new SolidColorBrush(Colors.Black);
                new System.Threading.Tasks.Task(() =>
                {
                    _AppServer.Dispose();
                }).Start();
                return;
            }

            this.btnConnect.Content = Properties.Resources.l_116;
            this.btnConnect.IsEnabled = false;
            this.btnConnect.Foreground = new SolidColorBrush(Colors.Black);
            // Connecting starts the session on a worker task and polls once per second for up to
            // 20 seconds. It stops early on success or when the session stops running. A timed-out
            // attempt that is still running is disposed. The result is then posted back to update
            // the button.
            new System.Threading.Tasks.Task(() =>
            {
                _AppServer.Start();

                DateTime time = DateTime.Now;
                bool isconnect = false;
                // Counts elapsed seconds for the button text, for example "(3s)" followed by the
                // connecting label.
                int s = 1;
                // The Int32.MaxValue bound is never reached in practice; the loop ends through one
                // of the break conditions.
                for (int i = 0; i < Int32.MaxValue; i++)
                {
                    try
                    {
                        // A session that stops on its own ends the wait early and is then reported
                        // as a failed connection.
                        if (_AppServer.IsRunning == false) break;
                        // 20000 ms is the connection timeout; after it the attempt is treated as
                        // failed.
                        if ((DateTime.Now - time).TotalMilliseconds > 20000) break;
                        if (_AppServer.IsConnected)
                        {
                            isconnect = true;
                            break;
                        }

                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            this.btnConnect.Content = "(" + s.ToString() + "s)" + Properties.Resources.l_116;
                        }));

                        Thread.Sleep(1000);
                    }
                    catch (Exception)
                    {
                    }
                    s++;
                }

                // Only a session that is still running is disposed; one that already stopped needs
                // nothing more.
                if (_AppServer.IsRunning == true && isconnect == false) _AppServer.Dispose();

                #region -UI处理-
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (isconnect == false)
                    {
                        SetControlConnectStatus(false);
                        // A failed attempt restores the connect button and shows the
                        // troubleshooting panel.
                        this.layoutConnectHelp.Visibility = Visibility.Visible;
                        return;
                    }

                    SetControlConnectStatus(true);
                }));
                #endregion
            }).Start();
        }

        private void btnRepair_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Set before shutting down so that Window_Closing skips its confirmation and
                // Dispose. The tool path is relative, so it resolves against the process's current
                // directory. If starting it throws, the shutdown is skipped.
                IsRestart = true;
                System.Diagnostics.Process.Start("Plug-in\\TZDFU.exe");

                System.Windows.Application.Current.Shutdown();
            }
            catch (Exception) { }
        }
        #endregion

        #region -快速设置-
        /// <summary>
        /// 选择Wi-Fi配置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbtnQuickSettingsTransferMode0_Checked(object sender, RoutedEventArgs e)
        {
            // Checked handlers can fire while the XAML is still loading, before later named
            // elements are assigned, which is why each of these handlers checks for null first.
            if (this.gQuickSettings_2 == null) return;
            if (this.gQuickSettings_2.Visibility == Visibility.Visible)
            {
                this.gQuickSettings_2.Visibility = Visibility.Collapsed;
            }
        }

        private void rbtnQuickSettingsTransferMode1_Checked(object sender, RoutedEventArgs e)
        {
            if (this.gQuickSettings_2 == null) return;
            if (this.gQuickSettings_2.Visibility != Visibility.Visible)
            {
                this.gQuickSettings_2.Visibility = Visibility.Visible;
            }
        }

        private void rbtnLan_Checked(object sender, RoutedEventArgs e)
        {
            if (this.layoutWiFi == null) return;
            this.layoutWiFi.Visibility = Visibility.Collapsed;
        }
        private void rbtnWifi_Checked(object sender, RoutedEventArgs e)
        {
            if (this.layoutWiFi == null) return;
            this.layoutWiFi.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Quick save: lock the buttons, build the configuration, and send it. A null result means
        /// validation already showed a message, so the buttons are simply unlocked. Otherwise
        /// OnSetDeviceConfig unlocks them when the device replies.
        /// </summary>
        private void btnQuickSettingsSave_Click(object sender, RoutedEventArgs e)
        {
            this.SetControlReadWriteStatus(true);
            var objConfig = GetDeviceConfig();
            if (objConfig != null)
            {
                SetStatus(Properties.Resources.l_109);
                _loading.Visibility = Visibility.Visible;
                this._AppServer.SetQuickDeviceConfig(objConfig);
            }
            else
            {
                this.SetControlReadWriteStatus(false);
            }
        }
        #endregion

        #region -高级设置-
        /// <summary>
        /// 读取参数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAdvancedSettingsRead_Click(object sender, RoutedEventArgs e)
        {
            // Manual re-read. Clearing _Config makes saves fail until OnGetDeviceConfig stores the
            // new copy.
            this.SetControlReadWriteStatus(true);
            SetStatus(Properties.Resources.l_086);
            _loading.Visibility = Visibility.Visible;
            _Config = null;
            _AppServer.GetDeviceConfig();
        }

        /// <summary>
        /// 保存参数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAdvancedSettingsSave_Click(object sender, RoutedEventArgs e)
        {
            // Same flow as the quick save, but it sends through SetDeviceConfig; GetDeviceConfig
            // picks the advanced branch because the quick page is hidden here.
            this.SetControlReadWriteStatus(true);
            var objConfig = GetDeviceConfig();
            if (objConfig != null)
            {
                SetStatus(Properties.Resources.l_109);
                _loading.Visibility = Visibility.Visible;
                this._AppServer.SetDeviceConfig(objConfig);
            }
            else
            {
                this.SetControlReadWriteStatus(false);
            }
        }

        /// <summary>
        /// This handler and rbtnHttp_Click both test rbtnIp, so whichever radio was clicked, the
        /// visible layout follows the IP radio's state.
        /// </summary>
        private void rbtnIp_Click(object sender, RoutedEventArgs e)
        {
            if (rbtnIp.IsChecked == true)
            {
                this.layoutTCPIP.Visibility = Visibility.Visible;
                this.layoutHttp.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.layoutTCPIP.Visibility = Visibility.Collapsed;
                this.layoutHttp.Visibility = Visibility.Visible;
            }
        }
        private void rbtnHttp_Click(object sender, RoutedEventArgs e)
        {
            if (rbtnIp.IsChecked == true)
            {
                this.layoutTCPIP.Visibility = Visibility.Visible;
                this.layoutHttp.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.layoutTCPIP.Visibility = Visibility.Collapsed;
                this.layoutHttp.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Choosing active transport shows the reread time and hides the tag alive time, the
        /// reverse of rbtnModbus_Click.
        /// </summary>
        private void rbtnActiveTransport_Click(object sender, RoutedEventArgs e)
        {
            if (this.rbtnActiveTransport.IsChecked == true)
            {
                this.layoutRereadTime.Visibility = Visibility.Visible;
                this.layoutAliveTime.Visibility = Visibility.Collapsed;
                this.txtTipReread.Text = Properties.Resources.l_135;
            }
        }
        private void rbtnModbus_Click(object sender, RoutedEventArgs e)
        {
            if (this.rbtnModbus.IsChecked == true)
            {
                this.layoutRereadTime.Visibility = Visibility.Collapsed;
                this.layoutAliveTime.Visibility = Visibility.Visible;
                this.txtTipReread.Text = Properties.Resources.l_134;
            }
        }
        private void btnClearFlash_Click(object sender, RoutedEventArgs e)
        {
            // The reply arrives in OnClearFlash, which hides the overlay and unlocks the buttons.
            this.SetControlReadWriteStatus(true);
            SetStatus(Properties.Resources.l_110);
            _loading.Visibility = Visibility.Visible;
            this._AppServer.ClearFlash();
        }

        /// <summary>
        /// 设备复位
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            // The reply arrives in OnReset.
            this.SetControlReadWriteStatus(true);
            SetStatus(Properties.Resources.l_111);
            _loading.Visibility = Visibility.Visible;
            this._AppServer.Reset();
        }

        /// <summary>
        /// Highlights the menu entry for the section at the top of the advanced settings view.
        /// ScrollChanged bubbles up from nested scroll viewers too, and the offsets are fixed pixel
        /// boundaries: an offset of 200 is at least 170 and below 366, so it highlights the third
        /// entry.
        /// </summary>
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var sv = e.OriginalSource as ScrollViewer;
            if (sv != null)
            {
                var v = sv.VerticalOffset;
                labMenu0.Foreground = Brushes.Black;
                labMenu1.Foreground = Brushes.Black;
                labMenu2.Foreground = Brushes.Black;
                labMenu3.Foreground = Brushes.Black;
                labMenu4.Foreground = Brushes.Black;
                //1工作模式
                if (v < 60)
                {
                    labMenu0.Foreground = Brushes.CornflowerBlue;
                    return;
                }
                //2远程服务器设置
                if (v < 170)
                {
                    labMenu1.Foreground = Brushes.CornflowerBlue;
                    return;
                }
                //3APN设置
                if (v < 366)
                {
                    labMenu2.Foreground = Brushes.CornflowerBlue;
                    return;
                }
                //4串口设置
                if (v < 689)
                {
                    labMenu3.Foreground = Brushes.CornflowerBlue;
                    return;
                }
                //5其他设置
                labMenu4.Foreground = Brushes.CornflowerBlue;
            }
        }

        /// <summary>
        /// Scrolls so that layout0's top edge sits at the top of the viewer. Mapping the point (0,
        /// current offset) from the section into viewer coordinates adds the section's position on
        /// screen to the offset. With an offset of 100 and the section 250 pixels below the
        /// viewer's top, the target is 350. The four handlers that follow use the same calculation
        /// for their own sections.
        /// </summary>
        private void labMenu0_MouseDown(object sender, MouseButtonEventArgs e)
        {
            double v = this.svAdvancedSettings.VerticalOffset;
            Point point1 = new Point(0, v);
            Point point2 = this.layout0.TransformToVisual(svAdvancedSettings).Transform(point1);
            this.svAdvancedSettings.ScrollToVerticalOffset(point2.Y);
        }

        private void labMenu1_MouseDown(object sender, MouseButtonEventArgs e)
        {
            double v = this.svAdvancedSettings.VerticalOffset;
            Point point1 = new Point(0, v);
            Point point2 = this.layout1.TransformToVisual(svAdvancedSettings).Transform(point1);
            this.svAdvancedSettings.ScrollToVerticalOffset(point2.Y);
        }

        private void labMenu2_MouseDown(object sender, MouseButtonEventArgs e)
        {
            double v = this.svAdvancedSettings.VerticalOffset;
            Point point1 = new Point(0, v);
            Point point2 = this.layout2.TransformToVisual(svAdvancedSettings).Transform(point1);
            this.svAdvancedSettings.ScrollToVerticalOffset(point2.Y);
        }

        private void labMenu3_MouseDown(object sender, MouseButtonEventArgs e)
        {
            double v = this.svAdvancedSettings.VerticalOffset;
            Point point1 = new Point(0, v);
            Point point2 = this.layout3.TransformToVisual(svAdvancedSettings).Transform(point1);
            this.svAdvancedSettings.ScrollToVerticalOffset(point2.Y);
        }

        private void labMenu4_MouseDown(object sender, MouseButtonEventArgs e)
        {
            double v = this.svAdvancedSettings.VerticalOffset;
            Point point1 = new Point(0, v);
            Point point2 = this.layout4.TransformToVisual(svAdvancedSettings).Transform(point1);
            this.svAdvancedSettings.ScrollToVerticalOffset(point2.Y);
        }
        #endregion

        #region -固件升级-
        /// <summary>
        /// 选择固件升级文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void imgDfu_Click(object sender, RoutedEventArgs e)
        {
            // Accepts either a raw .bin image or a packaged .fw file; btnDfuStart_Click handles
            // the two differently.
            var openFileDialog = new Microsoft.Win32.OpenFileDialog()
            {
                InitialDirectory = AppDomain.CurrentDomain.BaseDirectory,
                Filter = "Firmware File(*.bin;*.fw)|*.bin;*.fw",
                FilterIndex = 1,
                RestoreDirectory = true,
                Multiselect = false
            };
            if (openFileDialog.ShowDialog() == true)
            {
                txtDfuPath.Text = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// 开始固件升级按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDfuStart_Click(object sender, RoutedEventArgs e)
        {
            // A raw .bin is sent as is. A .fw package must parse as a firmware package whose
            // hardware matches the device. Any other extension, or a file that fails a check,
            // shows the error box. Only a fully valid file locks the UI and starts the handshake.
            if (string.IsNullOrWhiteSpace(this.txtDfuPath.Text.Trim()))
            {
                return;
            }

            bool isSendUpgradeCmd = false;
            string strErrMsg = Properties.Resources.l_147;

            var dfuFilePath = this.txtDfuPath.Text.Trim();
            string fileExtension = System.IO.Path.GetExtension(dfuFilePath);

            // The extension is compared in lower case, so ".BIN" and ".Bin" are handled like
            // ".bin".
            if( fileExtension.ToLower() == ".bin")
            {
                var fileName = System.IO.Path.GetFileName(dfuFilePath);
                var fileContext = System.IO.File.ReadAllBytes(dfuFilePath);
                // An empty file is rejected, so the stored image always has at least one byte.
                if (fileContext != null && fileContext.Length > 0)
                {
                    _dfuFileName = fileName;
                    _dfuFileContext = fileContext;
                    isSendUpgradeCmd = true;
                }
            }
            else if(fileExtension.ToLower() == ".fw")
            {
                var packageResult = FilePackageHelper.ParsePackageFile(dfuFilePath);
                if(packageResult.Success
                    && packageResult.Data!=null
                    && packageResult.Data.FileType == FileType.Firmware)
                {
                    // The compatibility check compares the connected device's hardware with the
                    // package's hardware string.
                    HWInfoModel devHW = new HWInfoModel(_AppServer._Device);
                    HWInfoModel fileHW = new HWInfoModel(packageResult.Data.HwInfo);

                    if (HWInfoModel.IsFirmwareValid(devHW, fileHW))
                    {
                        var fileContext = packageResult.Data.ContentBytes;
                        if (fileContext != null && fileContext.Length > 0)
                        {
                            // Packaged firmware is sent under a name made from the hardware string
                            // plus ".bin".
                            var fileName = packageResult.Data.HwInfo + ".bin";
                            _dfuFileName = fileName;
                            _dfuFileContext = fileContext;
                            isSendUpgradeCmd = true;
                        }
                    }
                    else
                    {
                        // A hardware mismatch appends an extra explanation to the default error
                        // text.
                        strErrMsg += Properties.Resources.l_165;
                    }
                }
            }

            if (isSendUpgradeCmd)
            {
                // Only the request is sent here; the bytes follow from OnSetDfu once the device
                // answers with status 1.
                SetControlDFU(true);
                this._AppServer.SetDfu();
            }
            else
            {
                MessageBox.Show(strErrMsg, Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }
        #endregion

        #region -读写配置文件-
        /// <summary>
        /// The picker is used only to choose a folder: any existing .conf file in the target folder
        /// selects that folder.
        /// </summary>
        private void imgReadConfigureBinaryFile_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog()
            {
                InitialDirectory = AppDomain.CurrentDomain.BaseDirectory + "BinFiles\\",
                Filter = "Configure File (*.conf)|*.conf",
                FilterIndex = 1,
                RestoreDirectory = true,
            };
            if (openFileDialog.ShowDialog() == true)
            {
                // The read saves into a folder, so the chosen file's folder is taken, with the
                // trailing backslash the read handler needs.
                txtReadConfigureBinaryFilePath.Text = System.IO.Path.GetDirectoryName(openFileDialog.FileName) + "\\";
            }
        }

        private void btnReadConfigureBinaryFile_Click(object sender, RoutedEventArgs e)
        {
            // An empty folder text does nothing, and there is no other check before the request.
            if (string.IsNullOrWhiteSpace(this.txtReadConfigureBinaryFilePath.Text.Trim()))
            {
                return;
            }

            SetControlConfigureBinaryFile(true, 0);
            // Handshake start; the actual read begins in OnReadConfigureBinaryFile when status 1
            // arrives.
            this._AppServer.SetReadConfigureBinaryFile();
        }

        private void imgWriteConfigureBinaryFile_Click(object sender, RoutedEventArgs e)
        {
            // No filter is set; the file type is checked only after the device answers.
            var openFileDialog = new Microsoft.Win32.OpenFileDialog();
            if (openFileDialog.ShowDialog() == true)
            {
                txtWriteConfigureBinaryFilePath.Text = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// Only checks that the file exists before starting the handshake; the package is parsed
        /// and validated in OnWriteConfigureBinaryFile at status 1.
        /// </summary>
        private void btnWriteConfigureBinaryFile_Click(object sender, RoutedEventArgs e)
        {
            var path = this.txtWriteConfigureBinaryFilePath.Text.Trim();
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }
            if (!System.IO.File.Exists(path))
            {
                return;
            }

            SetControlConfigureBinaryFile(true, 1);
            this._AppServer.SetWriteConfigureBinaryFile();
        }
        #endregion

        #region -调试模式-
        /// <summary>
        /// Toggles debug mode right away in the UI: the flag, the button text and the page change
        /// before the device answers, and OnWorkingMode then locks or unlocks the menus. The button
        /// is disabled and re-enabled within this same call, so it does not wait for the reply.
        /// </summary>
        private void btnDebugMode_Click(object sender, RoutedEventArgs e)
        {
            this.btnDebugMode.IsEnabled = false;
            _loading.Visibility = Visibility.Visible;

            if (IsDebuging == true)
            {
                IsDebuging = false;
                this.btnDebugMode.Content = Properties.Resources.l_013;
                this.ShowMenu(0);
                this._AppServer.SetWorkingMode(DeviceMode.Configuration);
            }
            else
            {
                IsDebuging = true;
                this.btnDebugMode.Content = Properties.Resources.l_112;
                this.ShowMenu(5);
                this._AppServer.SetWorkingMode(DeviceMode.Debugging);
            }

            this.btnDebugMode.IsEnabled = true;
        }
        /// <summary>
        /// 打来调试日志
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void labLogPath_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Opens the log file through the shell, only if it exists; the label is disabled while
            // Process.Start runs so a second double-click is ignored.
            this.labLogPath.IsEnabled = false;
            try
            {
                string path = AppDomain.CurrentDomain.BaseDirectory + "\\Logs\\debug.log";
                if (System.IO.File.Exists(path))
                {
                    System.Diagnostics.Process.Start(path);
                }
            }
            catch (Exception)
            {
            }
            this.labLogPath.IsEnabled = true;
        }
        /// <summary>
        /// 发送A命令
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSendCMD_Click(object sender, RoutedEventArgs e)
        {
            // The send button is disabled for one second as a throttle, even when the command is
            // empty and nothing is sent.
            this.btnSendCMD.IsEnabled = false;
            new System.Threading.Tasks.Task(() =>
            {
                System.Threading.Thread.Sleep(1000);
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    btnSendCMD.IsEnabled = true;
                }));
            }).Start();

            string cmd = this.txtCMD.Text.Trim();
            if (!string.IsNullOrEmpty(cmd))
            {
                _AppServer.CMD(cmd);
            }
        }

        /// <summary>
        /// Opens the tag input dialog with the current list and device type. Only an 8-character
        /// tag ID is added, numbered count + 1, so IDs stay 1 to n as long as deletes renumber.
        /// Without a loaded configuration the exception is swallowed and nothing happens.
        /// </summary>
        private void btnTagListAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var window = new InputTagWindow(this._Config.TagList, _AppServer._Device.DeviceType);
                var result = window.ShowDialog();
                if (result == true)
                {
                    if (!string.IsNullOrEmpty(window._TagId) && window._TagId.Length == 8)
                    {
                        if (this._Config.TagList == null) this._Config.TagList = new List<TAG>();

                        TAG tag = new TAG();
                        tag.ID = (this._Config.TagList.Count + 1);
                        tag.Type = window._TypeId;
                        tag.Channel = window._Channel.ToString();
                        tag.TagID = window._TagId;

                        this._Config.TagList.Add(tag);
                    }

                    ShowTagList();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Rebuilds the tag list without the selected IDs and renumbers the survivors from 1:
        /// deleting tag 2 of three turns the old tag 3 into tag 2. With nothing selected it only
        /// shows a toast.
        /// </summary>
        private void btnTagListDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var ids = GetCheckIds();
                if (ids != null && ids.Count() > 0)
                {
                    List<TAG> newTagList = new List<TAG>();
                    foreach (TAG tag in this._Config.TagList)
                    {
                        var count = ids.Count(a => a == tag.ID);
                        if (count == 0)
                        {
                            newTagList.Add(new TAG()
                            {
                                ID = (newTagList.Count + 1),
                                Type = tag.Type,
                                Channel = tag.Channel,
                                TagID = tag.TagID
                            });
                        }
                    }
                    this._Config.TagList = newTagList;

                    ShowTagList();
                }
                else
                {
                    ToastWin.Show(Properties.Resources.l_113);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Copies the header checkbox state into the checkbox column, at index 4, of each row that
        /// has a generated container.
        /// </summary>
        private void dgTagListAllSelet_Click(object sender, RoutedEventArgs e)
        {
            CheckBox ccb = sender as CheckBox;
            if (ccb != null)
            {
                for (int i = 0; i < dgTagList.Items.Count; i++)
                {
                    DataGridRow row = (DataGridRow)dgTagList.ItemContainerGenerator.ContainerFromIndex(i);
                    CheckBox isChecked = (CheckBox)dgTagList.Columns[4].GetCellContent(row);
                    if (isChecked != null)
                    {
                        isChecked.IsChecked = ccb.IsChecked;
                    }
                }
            }
        }

        /// <summary>
        /// Reads IDs from the grid's selected rows. The rows are anonymous objects built by
        /// ShowTagList, so the "id" property is found by reflection with a case-insensitive name
        /// match; First throws if a row has no such property.
        /// </summary>
        public int[] GetCheckIds()
        {
            List<int> ids = new List<int>();

            foreach (var i in this.dgTagList.SelectedItems)
            {
                //获取类型属性的反射，以便读取属性的值
                PropertyInfo prop = i.GetType().GetProperties().Where(pi => pi.Name.ToLower() == "ID".ToLower()).First();
                //读取信息行某一列表的值
                var idvalue = prop.GetValue(i, null);

                ids.Add(Convert.ToInt32(idvalue));
            }

            return ids.ToArray();
        }

        /// <summary>
        /// Projects each tag into an anonymous row with a display type name and an empty string for
        /// a missing channel. An empty or missing list clears the grid.
        /// </summary>
        public void ShowTagList()
        {
            try
            {
                if (this._Config != null
                   && this._Config.TagList != null
                   && this._Config.TagList.Count > 0)
                {
                    this.dgTagList.ItemsSource = from a in this._Config.TagList
                                                 select new
                                                 {
                                                     id = a.ID,
                                                     type = GetTypeName(a.Type),
                                                     channel = a.Channel == null ? "" : a.Channel,
                                                     tagId = a.TagID
                                                 };
                    this.dgTagList.Items.Refresh();
                }
                else
                {
                    this.dgTagList.ItemsSource = null;
                    this.dgTagList.Items.Refresh();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 类型处理
        /// </summary>
        /// <param name="typeId"></param>
        /// <returns></returns>
        public string GetTypeName(int typeId)
        {
            // RD06 devices, or no server at all, show every tag as "Tag"; other devices are named
            // by type code 4, 2, or any other value.
            if (_AppServer == null || (_AppServer._Device != null && _AppServer._Device.DeviceType == DeviceType.RD06))
                return "Tag";
            if (typeId == 4)
                return "Tag11";
            else if (typeId == 2)
                return "Tag08B";
            else
                return "Tag07/Tag07B/Tag08/Tag08L/Tag09";
        }

        private void SetComboBox(ComboBox cbb, int start, int max)
        {
            // The array has max + 1 slots filled from start, so slots below start stay null: start
            // 1 and max 3 gives null, "01", "02", "03", and index 0 selects the null slot.
            string[] list = new string[max + 1];
            for (int i = start; i <= max; i++)
            {
                list[i] = (i.ToString().PadLeft(2, '0'));
            }
            cbb.ItemsSource = list;
            cbb.SelectedIndex = 0;
        }

        /// <summary>
        /// 暂停
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPause_Click(object sender, RoutedEventArgs e)
        {
            // Pausing stops trimming and auto-scrolling but log lines are still added, so nothing
            // is lost while paused.
            if (IsPause)
            {
                IsPause = false;
                this.btnPause.Content = Properties.Resources.l_083;
            }
            else
            {
                IsPause = true;
                this.btnPause.Content = Properties.Resources.l_114;
            }
        }

        /// <summary>
        /// Signature used by the Dispatcher.Invoke call in the OnRevCOMLog handler.
        /// </summary>
        private delegate void AppendTextDelegate(string str);
        private void InputLog(string str)
        {
            try
            {
                // Blank log text is dropped before it reaches the list.
                if (string.IsNullOrWhiteSpace(str)) return;
                if (str.Trim() == "\r\n") return;

                if (!IsPause)
                {
                    // While not paused, one entry is removed per entry added once the list is over
                    // 1000. A list that grew while paused therefore shrinks by only one entry at a
                    // time afterwards.
                    if (rtxtCOM.Items.Count > 1000)
                    {
                        rtxtCOM.Items.RemoveAt(0);
                    }
                }

                // Each entry is prefixed with the current time in the current culture's format.
                var txt = System.DateTime.Now.ToString() + " => " + str;
                this.rtxtCOM.Items.Add(txt);

                if (!IsPause)
                {
                    this.rtxtCOM.ScrollIntoView(this.rtxtCOM.Items[this.rtxtCOM.Items.Count - 1]);
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Copies the selected log entries to the clipboard, each followed by a newline, so the
        /// text always ends with one.
        /// </summary>
        private void CopyCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            ListBox lb = e.OriginalSource as ListBox;
            string text = string.Empty;
            foreach (var item in lb.SelectedItems)
            {
                if (item != null) { text += item == null ? null : item.ToString(); text += Environment.NewLine; }
            }
            Clipboard.SetText(text);
        }

        /// <summary>
        /// The copy command is offered only when at least one entry is selected.
        /// </summary>
        private void CopyCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ListBox lb = e.OriginalSource as ListBox;
            if (lb.SelectedItems.Count > 0)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }
        #endregion

        #region -窗口关闭前事件-
        /// <summary>
        /// The timer is stopped first so it does not fire during the prompt. A repair restart
        /// closes without asking. Otherwise Yes disposes the session and closes, and No cancels the
        /// close.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                if (_Timer != null) _Timer.Stop();

                if (IsRestart) return;

                if (_AppServer != null)
                {
                    var rt = MessageBox.Show(Properties.Resources.l_115, Properties.Resources.l_095, MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (rt == MessageBoxResult.Yes)
                    {
                        _AppServer.Dispose();
                        e.Cancel = false;
                    }

                    if (rt == MessageBoxResult.No)
                    {
                        e.Cancel = true;
                        // The window stays open, so its status timer runs again.
                        if (_Timer != null) _Timer.Start();
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region -状态显示-

        /// <summary>
        /// 设置状态消息
        /// </summary>
        /// <param name="statusMsg"></param>
        public void SetStatus(string statusMsg)
        {
            // Empty messages are ignored and leave LastStatusTime unchanged.
            if (string.IsNullOrEmpty(statusMsg))
            {
                return;
            }

            // Safe from any thread; the label and LastStatusTime are updated when the dispatcher
            // runs the queued action, not at call time.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.labStatus.Content = statusMsg;
                this.LastStatusTime = DateTime.Now;
            }));
        }

        #endregion
    }
}
