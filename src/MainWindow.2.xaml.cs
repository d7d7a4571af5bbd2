/*
 * Drives the main window of a device configuration tool. It wires the AppServer completion events
 * to UI updates, copies a device configuration into form controls and back, and starts each device
 * operation from a button click. Most operations follow one order: a click disables the read/write
 * buttons and shows the _loading overlay, then calls an AppServer method, and the matching On…
 * handler later hides the overlay, re-enables buttons and reports the result on the dispatcher
 * thread. _Config holds the last configuration read from the device; ShowConfig displays it,
 * GetDeviceConfig writes the form back into that same object, and the tag list editors change its
 * TagList directly. MenuIndex, IsDebuging and IsPause are shared between click handlers and event
 * handlers, and a one-second timer works with SetStatus to reset a stale status line while no
 * device is connected.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PritaLia.Common;
using PritaLia.Model;
using PritaLia.Properties;
using PritaLia.WpfControls;

namespace PritaLia
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 后台服务
        /// </summary>
        private AppServer _AppServer;
        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, not the dispatcher thread,
        /// so its handler must not touch controls directly; it only reaches the UI through
        /// SetStatus, which queues the change with Dispatcher.BeginInvoke. Window_Closing stops it
        /// and restarts it if the close is cancelled.
        /// </summary>
        public System.Timers.Timer _Timer;

        /// <summary>
        /// 设备配置
        /// </summary>
        public DeviceConfig _Config;

        /// <summary>
        /// 是否工厂模式
        /// </summary>
        private readonly bool IsFactory = false;

        /// <summary>
        /// 菜单选项卡
        /// </summary>
        public int MenuIndex = 0;

        /// <summary>
        /// 是否调试中
        /// </summary>
        private bool IsDebuging = false;

        /// <summary>
        /// 是否暂停调试
        /// </summary>
        public bool IsPause = false;

        /// <summary>
        /// 启动DFU进程，退出程序
        /// </summary>
        private bool IsRestart = false;

        /// <summary>
        /// 日志
        /// </summary>
        private LogUtil _logUtil = new LogUtil(typeof(MainWindow));

        /// <summary>
        /// 状态最后刷新时间
        /// </summary>
        public DateTime LastStatusTime = DateTime.Now;

        /// <summary>
        /// Builds the UI and exits early when another process with the same name is already
        /// running. Otherwise it puts the controls in their disconnected state, creates the
        /// AppServer, subscribes to every AppServer event and starts the status timer. No
        /// connection is made here; connecting starts only from btnConnect_Click.
        /// </summary>
        public MainWindow()
        {
            // The named controls used below are only assigned once this call has loaded the XAML,
            // so it has to come before SetControlInit, ShowMenu and the title change.
            InitializeComponent();

            // Factory mode puts an extra resource string in brackets into the title; both forms
            // end with " v" and the version from AppServer.GetVersion.
            if (IsFactory)
            {
                this.Title = Properties.Resources.l_001 + "[" + Properties.Resources.l_145 + "] v" + AppServer.GetVersion();
            }
            else
            {
                this.Title = Properties.Resources.l_001 + " v" + AppServer.GetVersion();
            }

            #region 判断程序是否重复运行

            // The count includes this process, so a value above one means another process with the
            // same name is running. Shutdown does not end the constructor, so the return is what
            // skips the setup below; _AppServer then stays null, which is why Window_Closing
            // checks it before asking to disconnect.
            if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1)
            {
                Application.Current.Shutdown();//关闭程序
                return;
            }

            #endregion

            // Controls are put in the disconnected state and the device-info panel (index 0) is
            // shown before the AppServer exists, so no handler can fire against half-initialised
            // controls.
            SetControlInit();
            ShowMenu(0);
            // Every handler below queues its UI work through Dispatcher.BeginInvoke or Invoke, so
            // AppServer may raise these events from any thread without touching controls off the
            // UI thread.
            _AppServer = new AppServer();

            //设备已经连接
            _AppServer.OnConnected += (Device device) =>
            {
                // The culture change applies to the thread raising the event, not to the
                // dispatcher thread where the queued UI code runs; the same block is repeated in
                // most handlers below.
                if (!string.IsNullOrEmpty(AppServer.AppLanguage))
                {
                    //设置窗体多语言
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(AppServer.AppLanguage);
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(AppServer.AppLanguage);
                }

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // A null device or DeviceType.None counts as a failed connection: the server
                    // is disposed and none of the device labels change.
                    if (device == null || device.DType == DeviceType.None)
                    {
                        _AppServer.Dispose();
                        return;
                    }

                    // An empty device ID leaves labID as it was, for example the "--" written by
                    // the OnDisconnected handler.
                    if (!string.IsNullOrEmpty(device.DeviceID))
                    {
                        labID.Content = device.DeviceID;
                    }
                    labDeviceType.Content = device.GetDeviceType();
                    labFirmwareVersion.Content = device.FirmwareVersion;
                    // Shows the port and baud rate joined by a comma, for example "COM3,9600"; the
                    // DFU progress handler rewrites the same label on every progress event.
                    labComName.Content = _AppServer.PortName + "," + _AppServer.BaudRate.ToString();

                    //如果设备已锁定输出密码
                    if (device.IsLocked)
                    {
                        #region 验证设备密码

                        // A locked device has to pass password verification before anything is
                        // read. A fixed string is sent, and the result comes back through
                        // OnVerifyPassword, which then runs the same configuration read as the
                        // unlocked branch below.
                        _AppServer.VerifyPassword("000000");

                        #endregion
                    }
                    else
                    {
                        #region 获取设备配置

                        // Unlocked path: sets the picture and settings sections for the device
                        // type, enables the menu buttons, clears any DFU lock left from before,
                        // then requests the configuration, whose reply arrives in
                        // OnGetDeviceConfig.
                        SetStatus(Properties.Resources.l_085);
                        SetControlDeviceType(_AppServer._Device.DType);
                        SetControlConnectStatus(true);
                        SetControlDFU(false);

                        //读取配置
                        SetStatus(Properties.Resources.l_086);
                        _loading.Visibility = Visibility.Visible;
                        // _Config is cleared before the request, so until the reply sets it
                        // GetDeviceConfig returns null and the tag editors have no configuration
                        // from a previous device to work on.
                        _Config = null;
                        _AppServer.GetDeviceConfig();
                        #endregion
                    }
                }));
            };

            //校验密码完成
            _AppServer.OnVerifyPassword += (bool isOk) =>
            {
                if (!string.IsNullOrEmpty(AppServer.AppLanguage))
                {
                    //设置窗体多语言
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(AppServer.AppLanguage);
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(AppServer.AppLanguage);
                }

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // A failed password check disposes the server and shows a toast; the
                    // configuration is not requested.
                    if (!isOk)
                    {
                        _AppServer.Dispose();
                        ToastWin.Show(Properties.Resources.l_087);
                    }
                    else
                    {
                        #region 获取设备配置

                        // Same sequence as the unlocked branch of OnConnected: show the device
                        // type, enable the menus, then request the configuration, whose reply
                        // arrives in OnGetDeviceConfig.
                        SetStatus(Properties.Resources.l_085);
                        SetControlDeviceType(_AppServer._Device.DType);
                        SetControlConnectStatus(true);

                        //读取配置
                        SetStatus(Properties.Resources.l_086);
                        _loading.Visibility = Visibility.Visible;
                        _Config = null;
                        _AppServer.GetDeviceConfig();
                        #endregion
                    }
                }));
            };

            //修改工作模式
            _AppServer.OnWorkingMode += (bool isOK, DeviceMode mode) =>
            {
                if (!string.IsNullOrEmpty(AppServer.AppLanguage))
                {
                    //设置窗体多语言
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(AppServer.AppLanguage);
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(AppServer.AppLanguage);
                }

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Hides the overlay shown by btnDebugMode_Click. IsDebuging was already
                    // flipped in that click handler, so this handler only sets which menu buttons
                    // are usable and the status text.
                    _loading.Visibility = Visibility.Hidden;
                    SetControlReadWriteStatus(false);
                    if (isOK)
                    {
                        // Debugging locks the device-info, quick-settings, advanced-settings and
                        // DFU menu buttons and configuration mode unlocks them; a successful reply
                        // with any other mode value changes neither the buttons nor the status.
                        if (mode == DeviceMode.Debugging)
                        {
                            SetControlDebugging(true);
                            SetStatus(Properties.Resources.l_088);
                        }
                        else if (mode == DeviceMode.Configuration)
                        {
                            SetControlDebugging(false);
                            SetStatus(Properties.Resources.l_089);
                        }
                    }
                    else
                    {
                        // A failed mode change shows a toast and disposes the server; IsDebuging
                        // and the button caption are not changed in this handler.
                        ToastWin.Show(Properties.Resources.l_093);
                        _AppServer.Dispose();
                    }
                }));
            };

            //清除缓存完成
            _AppServer.OnClearFlash += (bool isOK) =>
            {
                if (!string.IsNullOrEmpty(AppServer.AppLanguage))
                {
                    //设置窗体多语言
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(AppServer.AppLanguage);
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(AppServer.AppLanguage);
                }

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Restores the overlay and the read/write buttons that btnClearFlash_Click
                    // locked, and resets the status line before the result toast is shown.
                    _loading.Visibility = Visibility.Hidden;
                    SetControlReadWriteStatus(false);
                    SetStatus(Properties.Resources.l_012);

                    if (!isOK)
                    {
                        ToastWin.Show(Properties.Resources.l_090);
                    }
                    else
                    {
                        ToastWin.Show(Properties.Resources.l_091);
                    }
                }));
            };

            //重启完成
            _AppServer.OnReset += (bool isOK) =>
            {
                if (!string.IsNullOrEmpty(AppServer.AppLanguage))
                {
                    //设置窗体多语言
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(AppServer.AppLanguage);
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(AppServer.AppLanguage);
                }

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Mirrors OnClearFlash: it undoes the locks set by btnReset_Click and uses the
                    // same pair of result messages, l_090 for failure and l_091 for success.
                    _loading.Visibility = Visibility.Hidden;
                    SetControlReadWriteStatus(false);
                    SetStatus(Properties.Resources.l_012);

                    if (!isOK)
                    {
                        ToastWin.Show(Properties.Resources.l_090);
                    }
                    else
                    {
                        ToastWin.Show(Properties.Resources.l_091);
                    }
                }));
            };

            //配置读取完成
            _AppServer.OnGetDeviceConfig += (ErrorCode code, DeviceConfig config) =>
            {
                if (!string.IsNullOrEmpty(AppServer.AppLanguage))
                {
                    //设置窗体多语言
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(AppServer.AppLanguage);
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(AppServer.AppLanguage);
                }

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _loading.Visibility = Visibility.Hidden;
                    SetControlReadWriteStatus(false);
                    SetStatus(Properties.Resources.l_012);

                    // Only a successful code with a non-null config is displayed. A read that
                    // finishes while the device-info panel (0) is shown switches to quick settings
                    // (1), while a read started from another panel, such as advanced settings,
                    // stays on that panel.
                    if (code == ErrorCode.None && config != null)
                    {
                        if (MenuIndex == 0)
                        {
                            ShowMenu(1);
                        }

                        // _Config has to be set before ShowConfig, because ShowTagList, called at
                        // the end of ShowConfig, reads _Config rather than the config parameter.
                        _Config = config;
                        ShowConfig(config);
                    }
                    else if (code == ErrorCode.Error)
                    {
                        ToastWin.Show(Properties.Resources.l_092);
                    }
                    else if (code == ErrorCode.NoConnection || code == ErrorCode.UserReplacementDevice)
                    {
                        ToastWin.Show(Properties.Resources.l_093);
                        _AppServer.Dispose();
                    }
                }));
            };

            //配置设置完成
            _AppServer.OnSetDeviceConfig += (ErrorCode code) =>
            {
                if (!string.IsNullOrEmpty(AppServer.AppLanguage))
                {
                    //设置窗体多语言
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(AppServer.AppLanguage);
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(AppServer.AppLanguage);
                }

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _loading.Visibility = Visibility.Hidden;
                    SetControlReadWriteStatus(false);
                    SetStatus(Properties.Resources.l_012);

                    // After a successful write, _Config already holds the values GetDeviceConfig
                    // wrote into it, so ShowConfig redraws the form from exactly what was sent.
                    if (code == ErrorCode.None)
                    {
                        if (_Config != null)
                        {
                            ShowConfig(_Config);
                        }

                        // A save made while quick settings (MenuIndex 1) is shown gets a modal
                        // message box; a save from any other panel gets a toast.
                        if (MenuIndex == 1)
                        {
                            MessageBox.Show(Properties.Resources.l_094, Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        }
                        else
                        {
                            ToastWin.Show(Properties.Resources.l_096);
                        }

                        #region 工厂模式
                        if (IsFactory && ccbAutoAdd.Visibility == Visibility.Visible)
                        {
                            if (ccbAutoAdd.IsChecked == true)
                            {
                                // Keeps the first two characters and adds one to the rest, padded
                                // to 13 digits: "AB0000000000041" becomes "AB0000000000042", still
                                // 15 characters as GetDeviceConfig requires. An ID shorter than
                                // two characters, or a tail that is not a number, makes Substring
                                // or Convert.ToInt64 throw, and nothing in this handler catches
                                // it.
                                string tmpID = txtDeviceID.Text.Trim();
                                txtDeviceID.Text = tmpID.Substring(0, 2) + Convert.ToString(Convert.ToInt64(tmpID.Substring(2)) + 1).PadLeft(13, '0');
                            }
                        }
                        #endregion
                    }
                    else if (code == ErrorCode.Error)
                    {
                        ToastWin.Show(Properties.Resources.l_097);
                    }
                    else if (code == ErrorCode.NoConnection || code == ErrorCode.UserReplacementDevice)
                    {
                        ToastWin.Show(Properties.Resources.l_093);
                        _AppServer.Dispose();
                    }
                }));
            };

            //DFU升级完成
            _AppServer.OnSetDfu += (int status) =>
            {
                if (!string.IsNullOrEmpty(AppServer.AppLanguage))
                {
                    //设置窗体多语言
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(AppServer.AppLanguage);
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(AppServer.AppLanguage);
                }

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // DFU runs in two steps: btnDfuStart_Click calls SetDfu, and status 1 here
                    // sends the file with Dfu, reading the path again from txtDfuPath at that
                    // moment; a blank path skips Dfu but still shows l_137. Statuses 0 and 2 show
                    // a message box, unlock the DFU controls and dispose the server. Any other
                    // status value is ignored.
                    if (status == 0)//升级完成
                    {
                        MessageBox.Show(Properties.Resources.l_147, Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        SetControlDFU(false);
                        SetStatus(Properties.Resources.l_147);
                        _AppServer.Dispose();
                    }
                    else if (status == 1)//升级开始
                    {
                        string tmpPath = txtDfuPath.Text.Trim();
                        if (!string.IsNullOrWhiteSpace(tmpPath))
                        {
                            _AppServer.Dfu(tmpPath);
                        }
                        SetStatus(Properties.Resources.l_137);
                    }
                    else if (status == 2)//升级失败
                    {
                        MessageBox.Show(Properties.Resources.l_140, Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        SetControlDFU(false);
                        SetStatus(Properties.Resources.l_140);
                        _AppServer.Dispose();
                    }
                }));
            };

            //DFU升级进度
            _AppServer.OnSetDfuProgress += (int progress) =>
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The port label is refreshed on every progress event, but only values from 0
                    // to 100 move the bar; for example 57 sets the bar to 57 and the text to
                    // "57%", while -1 or 101 leave both as they were.
                    labComName.Content = _AppServer.PortName + "," + _AppServer.BaudRate.ToString();
                    if (progress >= 0 && progress <= 100)
                    {
                        pbarDfuProgress.Value = progress;
                        txtDfuProgress.Content = progress.ToString() + "%";
                    }
                }));
            };

            //接收数据
            _AppServer.OnRevCOMLog += (string log) =>
            {
                // Log text is dropped unless debug mode is on. Invoke makes the raising thread
                // wait until InputLog has run on the dispatcher thread; AppendTextDelegate is
                // needed because Invoke takes a Delegate plus its arguments.
                if (IsDebuging)
                {
                    this.Dispatcher.Invoke(new AppendTextDelegate(InputLog), log);
                }
            };

            //设备已断开连接
            _AppServer.OnDisconnected += () =>
            {
                if (!string.IsNullOrEmpty(AppServer.AppLanguage))
                {
                    //设置窗体多语言
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(AppServer.AppLanguage);
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(AppServer.AppLanguage);
                }

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Hides any pending overlay, returns to the device-info panel and puts the
                    // no-device picture and "--" placeholders back, so nothing from the previous
                    // device stays on screen.
                    _loading.Visibility = Visibility.Hidden;
                    ShowMenu(0);

                    imgDeviceType.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Device/NoDevice.png"));
                    labID.Content = "--";
                    labDeviceType.Content = "--";
                    labFirmwareVersion.Content = "--";

                    // A session that ends in debug mode leaves it, so a reconnect starts in
                    // configuration mode.
                    IsDebuging = false;
                    // The caption returns to l_013, the same text btnDebugMode_Click sets when
                    // leaving debug mode, so the next click asks for debug mode again.
                    btnDebugMode.Content = Properties.Resources.l_013;
                    SetControlDebugging(false);
                    SetControlConnectStatus(false);
                }));
            };
            _Timer = new System.Timers.Timer(1000);
            _Timer.Enabled = true;
            // Each tick does nothing while a read or write is running. Otherwise, if the status
            // line is older than five seconds and no device is connected, it is reset to l_012.
            // Example: SetStatus at t = 0 s, tick at t = 6 s sees 6 > 5 and resets; that SetStatus
            // call renews LastStatusTime, so the reset repeats roughly every six seconds while
            // disconnected.
            _Timer.Elapsed += (sender, e) =>
            {
                // Every exception from a tick, including from AppServer properties, is swallowed,
                // so one failing tick does not stop the following ones.
                try
                {
                    if (_AppServer.IsReadWrite)
                    {
                        return;
                    }

                    if ((DateTime.Now - LastStatusTime).TotalSeconds > 5)
                    {
                        if (!string.IsNullOrEmpty(AppServer.AppLanguage))
                        {
                            //设置窗体多语言
                            Thread.CurrentThread.CurrentUICulture = new CultureInfo(AppServer.AppLanguage);
                            Thread.CurrentThread.CurrentCulture = new CultureInfo(AppServer.AppLanguage);
                        }

                        if (!_AppServer.IsConnected)
                        {
                            SetStatus(Properties.Resources.l_012);
                        }
                    }
                }
                catch (Exception ex)
                {

                }
            };
            _Timer.Start();
        }

        #region 菜单选择
        /// <summary>
        /// 菜单选项卡
        /// </summary>
        /// <param name="i"></param>
        public void ShowMenu(int i)
        {
            // Index 0 to 3 shows a panel and highlights its menu button; 4 shows the debug panel
            // with no button highlighted; any other value hides every panel. MenuIndex is read
            // later by OnGetDeviceConfig and OnSetDeviceConfig to decide whether to switch panels
            // and how to report a save.
            MenuIndex = i;

            btnDeviceInfo.Background = Brushes.Transparent;
            btnQuickSettings.Background = Brushes.Transparent;
            btnAdvancedSettings.Background = Brushes.Transparent;
            btnDFU.Background = Brushes.Transparent;

            // Each panel is hidden before its own index test, so for an index from 0 to 4 exactly
            // one panel ends up visible, and all four menu buttons lose their highlight first.
            gDevice.Visibility = Visibility.Hidden;
            if (i == 0)
            {
                gDevice.Visibility = Visibility.Visible;
                btnDeviceInfo.Background = (Brush)(new BrushConverter().ConvertFromString("#DDEFFF"));
            }

            gQuickSettings.Visibility = Visibility.Hidden;
            if (i == 1)
            {
                gQuickSettings.Visibility = Visibility.Visible;
                btnQuickSettings.Background = (Brush)(new BrushConverter().ConvertFromString("#DDEFFF"));
            }

            gAdvancedSettings.Visibility = Visibility.Hidden;
            if (i == 2)
            {
                gAdvancedSettings.Visibility = Visibility.Visible;
                btnAdvancedSettings.Background = (Brush)(new BrushConverter().ConvertFromString("#DDEFFF"));
            }

            gDFU.Visibility = Visibility.Hidden;
            if (i == 3)
            {
                gDFU.Visibility = Visibility.Visible;
                btnDFU.Background = (Brush)(new BrushConverter().ConvertFromString("#DDEFFF"));
            }

            gDebugMode.Visibility = Visibility.Hidden;
            if (i == 4)
            {
                gDebugMode.Visibility = Visibility.Visible;
            }
        }
        #endregion

        #region 设置控件的状态
        /// <summary>
        /// 设置控件状态
        /// </summary>
        public void SetControlInit()
        {
            // Puts the controls in the disconnected starting state and fills the combo boxes. The
            // strings in these lists are matched literally by ShowConfig and GetDeviceConfig, so
            // renaming an entry here breaks the mapping between the list and the device values.
            // Any exception is swallowed.
            try
            {
                // The device ID box is editable only in factory mode, which is also the only mode
                // in which GetDeviceConfig copies it into DeviceID_N.
                if (!IsFactory)
                {
                    txtDeviceID.IsEnabled = false;
                    ccbAutoAdd.Visibility = Visibility.Hidden;
                }
                else
                {
                    txtDeviceID.IsEnabled = true;
                    ccbAutoAdd.Visibility = Visibility.Visible;
                }

                //设置快递设置默认状态
                btnQuickSettings.IsEnabled = false;
                // Menu buttons stay disabled until SetControlConnectStatus(true) runs after a
                // device connects.
                btnAdvancedSettings.IsEnabled = false;
                btnDFU.IsEnabled = false;
                btnDebugMode.IsEnabled = false;

                //设置下数据发送时间下拉列表
                cbbInterval.ItemsSource = new string[] { "10s", "30s", "1min", "5min", "10min", "15min", "30min", "1h" };

                //设置波特率下拉列表
                cbbAPNPDPType.ItemsSource = new string[] { "IP", "IPV6", "IPV4V6", "PPP" };
                cbbAPNAuthType.ItemsSource = new string[] { "NONE", "PAP", "CHAP", "PAP or CHAP" };
                // This full baud list is replaced in SetControlDeviceType once the device type is
                // known; 4G types get a shorter one.
                cbbBandRate.ItemsSource = new string[] { "1200", "2400", "4800", "9600", "14400", "19200", "38400", "56000", "57600", "115200" };
                cbbDataBits.ItemsSource = new string[] { "8bit", "9bit" };
                // These entries are mapped to the device codes 0, 1, 2 and 3 by text in ShowConfig
                // and GetDeviceConfig, not by their position in the list.
                cbbNumberOfStopBits.ItemsSource = new string[] { "0.5bit", "1bit", "1.5bit", "2bit" };
                cbbParitybit.ItemsSource = new string[] { "None", "Even", "Odd" };

                //设置标签数据上次下拉菜单
                cbbRereadTime.ItemsSource = new string[] { "None", "10s", "30s", "1min", "5min", "10min", "15min", "30min", "1h" };
                // Tag alive time has two entries, "6h" and "24h", that the interval and reread
                // lists lack, and no "None" entry.
                cbbTagAliveTime.ItemsSource = new string[] { "10s", "30s", "1min", "5min", "10min", "15min", "30min", "1h", "6h", "24h" };

                //显示日志路径
                labLogPath.Content = AppDomain.CurrentDomain.BaseDirectory + "\\Logs\\debug.log";
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Chooses the device picture and shows the settings sections that apply to the type. The
        /// 4G and plain RD06/RD07 types share one layout with serial, HTTP and APN options; the
        /// WiFi types hide the serial section (layout3), force TCP/IP mode and renumber the section
        /// labels. Any other type gets the no-device picture and all quick-settings groups hidden,
        /// while the labels keep their previous text.
        /// </summary>
        public void SetControlDeviceType(DeviceType deviceType)
        {
            if (deviceType == DeviceType.RD06_4G)
            {
                imgDeviceType.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Device/RD064G.png"));
            }
            else if (deviceType == DeviceType.RD07_4G)
            {
                imgDeviceType.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Device/RD074G.png"));
            }
            else if (deviceType == DeviceType.RD06)
            {
                imgDeviceType.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Device/RD06.png"));
            }
            else if (deviceType == DeviceType.RD07)
            {
                imgDeviceType.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Device/RD07.png"));
            }
            else if (deviceType == DeviceType.RD06_WiFi)
            {
                imgDeviceType.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Device/RD06WiFi.png"));
            }
            else if (deviceType == DeviceType.RD07_WiFi)
            {
                imgDeviceType.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Device/RD07WiFi.png"));
            }
            else
            {
                imgDeviceType.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Device/NoDevice.png"));
            }

            // Every type-specific group is hidden first, so switching from one device type to
            // another leaves none of the previous type's groups visible.
            gQuickSettings_1.Visibility = Visibility.Hidden;
            gQuickSettings_2.Visibility = Visibility.Hidden;
            gQuickSettings_1B.Visibility = Visibility.Hidden;
            gQuickSettings_2B.Visibility = Visibility.Hidden;
            layoutTransmission.Visibility = Visibility.Hidden;
            layoutWiFi.Visibility = Visibility.Hidden;

            if (deviceType == DeviceType.RD06_4G ||
                deviceType == DeviceType.RD07_4G ||
                deviceType == DeviceType.RD06 ||
                deviceType == DeviceType.RD07)
            {
                // The "B" quick-settings groups are the ones used for these four types;
                // GetDeviceConfig reads the quick APN only when gQuickSettings_1B is visible.
                gQuickSettings_1B.Visibility = Visibility.Visible;
                gQuickSettings_2B.Visibility = Visibility.Visible;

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
                rbtnHttp.Visibility = Visibility.Visible;
                rbtnIp.IsEnabled = true;
                layoutAPN.Visibility = Visibility.Visible;
            }
            else if (deviceType == DeviceType.RD06_WiFi ||
                        deviceType == DeviceType.RD07_WiFi)
            {
                gQuickSettings_1.Visibility = Visibility.Visible;
                layoutTransmission.Visibility = Visibility.Visible;

                labMenu0.Content = "1、" + Properties.Resources.l_006;
                labMenu1.Content = "2、" + Properties.Resources.l_025;
                labMenu2.Content = "3、" + Properties.Resources.l_054;
                // With the serial section collapsed, the l_075 section becomes entry 4 and the
                // fifth menu label is left empty.
                labMenu3.Content = "4、" + Properties.Resources.l_075;
                labMenu4.Content = "";

                labLayout0Name.Content = "(1)" + Properties.Resources.l_006;
                labLayout1Name.Content = "(2)" + Properties.Resources.l_025;
                labLayout2Name.Content = "(3)" + Properties.Resources.l_054;
                labLayout4Name.Content = "(4)" + Properties.Resources.l_075;
                layout3.Visibility = Visibility.Collapsed;
                rbtnHttp.Visibility = Visibility.Hidden;
                // IP is checked before the button is disabled, so the WiFi types stay on TCP/IP
                // with the HTTP button hidden.
                rbtnIp.IsChecked = true;
                rbtnIp.IsEnabled = false;
                layoutAPN.Visibility = Visibility.Collapsed;
            }

            if (deviceType == DeviceType.RD06_4G ||
                deviceType == DeviceType.RD07_4G)
            {
                // 4G types get a shorter baud list and show the APN PDP and authentication type
                // pickers; a stored rate outside this list, such as 115200, has no matching entry
                // when ShowConfig selects it.
                cbbBandRate.ItemsSource = new string[] { "1200", "2400", "4800", "9600" };
                layoutAPNPDPType.Visibility = Visibility.Visible;
                layoutAPNAuthType.Visibility = Visibility.Visible;
            }
            else
            {
                cbbBandRate.ItemsSource = new string[] { "1200", "2400", "4800", "9600", "14400", "19200", "38400", "56000", "57600", "115200" };
                layoutAPNPDPType.Visibility = Visibility.Hidden;
                layoutAPNAuthType.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// 设置控件连接状态显示
        /// </summary>
        /// <param name="isOk"></param>
        public void SetControlConnectStatus(bool isOk)
        {
            // Connected enables the four menu buttons and turns btnConnect into the disconnect
            // button with caption l_098; disconnected reverses both with l_010. Both states
            // re-enable btnConnect, which btnConnect_Click disabled while connecting or
            // disconnecting.
            if (isOk)
            {
                btnQuickSettings.IsEnabled = true;
                btnAdvancedSettings.IsEnabled = true;
                btnDFU.IsEnabled = true;
                btnDebugMode.IsEnabled = true;

                btnConnect.Content = Properties.Resources.l_098;
                btnConnect.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#d92727"));
                btnConnect.IsEnabled = true;
                btnConnect.Foreground = new SolidColorBrush(Colors.White);
            }
            else
            {
                btnQuickSettings.IsEnabled = false;
                btnAdvancedSettings.IsEnabled = false;
                btnDFU.IsEnabled = false;
                btnDebugMode.IsEnabled = false;

                btnConnect.Content = Properties.Resources.l_010;
                btnConnect.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#35aa47"));
                btnConnect.IsEnabled = true;
                btnConnect.Foreground = new SolidColorBrush(Colors.White);
            }
        }

        /// <summary>
        /// Called with true while a device read or write is pending and with false once its
        /// completion handler runs. It also sets btnDFU, which SetControlConnectStatus and
        /// SetControlDebugging set too, so whichever of them ran last decides that button.
        /// </summary>
        public void SetControlReadWriteStatus(bool isOk)
        {
            if (isOk)
            {
                btnQuickSettingsSave.IsEnabled = false;

                btnAdvancedSettingsRead.IsEnabled = false;
                btnAdvancedSettingsSave.IsEnabled = false;

                btnDFU.IsEnabled = false;
                btnClearFlash.IsEnabled = false;
                btnReset.IsEnabled = false;
            }
            else
            {
                btnQuickSettingsSave.IsEnabled = true;

                btnAdvancedSettingsRead.IsEnabled = true;
                btnAdvancedSettingsSave.IsEnabled = true;

                btnDFU.IsEnabled = true;
                btnClearFlash.IsEnabled = true;
                btnReset.IsEnabled = true;
            }
        }

        /// <summary>
        /// 设置升级状态
        /// </summary>
        /// <param name="isDFU"></param>
        public void SetControlDFU(bool isDFU)
        {
            // While a firmware update runs, the device-info, quick-settings, advanced-settings and
            // debug buttons and the file and start controls are disabled, keeping the user on the
            // DFU panel. Ending DFU re-enables them and clears the progress text and bar.
            if (isDFU)
            {
                btnDeviceInfo.IsEnabled = false;
                btnQuickSettings.IsEnabled = false;
                btnAdvancedSettings.IsEnabled = false;
                btnDebugMode.IsEnabled = false;

                imgDfu.IsEnabled = false;
                btnDfuStart.IsEnabled = false;
            }
            else
            {
                btnDeviceInfo.IsEnabled = true;
                btnQuickSettings.IsEnabled = true;
                btnAdvancedSettings.IsEnabled = true;
                btnDebugMode.IsEnabled = true;

                imgDfu.IsEnabled = true;
                btnDfuStart.IsEnabled = true;

                txtDfuProgress.Content = "";
                pbarDfuProgress.Value = 0;
            }
        }

        /// <summary>
        /// 设置调试状态
        /// </summary>
        public void SetControlDebugging(bool isDebugging)
        {
            // Debug mode disables the device-info, quick-settings, advanced-settings and DFU menu
            // buttons, so the debug panel cannot be left except through btnDebugMode_Click.
            if (isDebugging)
            {
                btnDeviceInfo.IsEnabled = false;
                btnQuickSettings.IsEnabled = false;
                btnAdvancedSettings.IsEnabled = false;
                btnDFU.IsEnabled = false;
            }
            else
            {
                btnDeviceInfo.IsEnabled = true;
                btnQuickSettings.IsEnabled = true;
                btnAdvancedSettings.IsEnabled = true;
                btnDFU.IsEnabled = true;
            }
        }
        #endregion

        #region 显示参数到窗体
        /// <summary>
        /// 配置显示到窗口
        /// </summary>
        /// <param name="config"></param>
        public void ShowConfig(DeviceConfig config)
        {
            try
            {
                // Copies a DeviceConfig into both the quick-settings and the advanced-settings
                // controls. A null config leaves the form untouched; an exception stops filling
                // part-way and is swallowed, so controls after that point keep their old values.
                if (config == null)
                {
                    return;
                }

                //device
                if (!string.IsNullOrWhiteSpace(config.DeviceID_N))
                {
                    // DeviceID_N, when it is not blank, takes precedence over DeviceID in the ID
                    // box; GetDeviceConfig writes the box back only to DeviceID_N.
                    txtDeviceID.Text = config.DeviceID_N;
                }
                else
                {
                    txtDeviceID.Text = config.DeviceID;
                }
                txtQuickSettingsAPN.Text = config.APN;


                // The WiFi boxes are cleared first, so a configuration without WiFi never shows
                // the previous device's network name and password.
                txtQuickSettings_WiFi.Text = "";
                txtQuickSettings_WiFiPassword.Text = "";
                if (config.IsWiFi)
                {
                    gQuickSettings_2.Visibility = Visibility.Visible;

                    rbtnQuickSettingsTransferMode1.IsChecked = true;
                    txtQuickSettings_WiFi.Text = config.WiFiName;
                    txtQuickSettings_WiFiPassword.Text = config.WiFiPassword;
                }
                else
                {
                    gQuickSettings_2.Visibility = Visibility.Hidden;
                    rbtnQuickSettingsTransferMode0.IsChecked = true;
                }

                // Both the HTTP and the TCP/IP fields are cleared before one of the two sets is
                // refilled, so the hidden set is empty.
                txtHttpUrl.Text = "";
                txtProxyIP.Text = "";
                txtProxyPort.Text = "";

                txtIP.Text = "";
                txtPort.Text = "";

                if (config.IsHttp)
                {
                    rbtnHttp.IsChecked = true;
                    layoutTCPIP.Visibility = Visibility.Hidden;
                    layoutHttp.Visibility = Visibility.Visible;

                    // In HTTP mode the IP field carries the URL; GetDeviceConfig stores the URL
                    // box back into IP as well.
                    txtHttpUrl.Text = config.IP;
                    txtProxyIP.Text = config.ProxyIP;
                    // A proxy port of 0 or less shows as an empty box, and GetDeviceConfig turns
                    // an empty box back into 0.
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
                    layoutTCPIP.Visibility = Visibility.Visible;
                    layoutHttp.Visibility = Visibility.Hidden;
                    // TcpUdp 1 selects TCP; every other value, including 0, selects UDP.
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
                        // Port 0 or less shows as an empty box, the same rule as the proxy port.
                        txtPort.Text = config.Port.ToString();
                    }
                    else
                    {
                        txtPort.Text = "";
                    }
                }

                //GPRS
                txtAPN.Text = config.APN;
                txtAPNName.Text = config.APNName;
                txtAPNPassword.Text = config.APNPassword;
                // PDP and authentication types are stored as positions in their lists, unlike the
                // other pickers, which are matched by text.
                cbbAPNPDPType.SelectedIndex = config.APNType;
                cbbAPNAuthType.SelectedIndex = config.APNAuthType;

                //Transmission
                txtWiFiName.Text = "";
                txtWiFiPassword.Text = "";
                if (config.IsWiFi)
                {
                    // The advanced transmission section shows the same WiFi name and password as
                    // the quick-settings boxes filled above.
                    layoutWiFi.Visibility = Visibility.Visible;

                    rbtnWifi.IsChecked = true;
                    txtWiFiName.Text = config.WiFiName;
                    txtWiFiPassword.Text = config.WiFiPassword;
                }
                else
                {
                    layoutWiFi.Visibility = Visibility.Hidden;
                    rbtnLan.IsChecked = true;
                }

                //数据上传时间间隔 
                if (config.Interval >= 3600)
                {
                    cbbInterval.SelectedValue = "1h";
                }
                else if (config.Interval >= 1800)
                {
                    cbbInterval.SelectedValue = "30min";
                }
                else if (config.Interval >= 900)
                {
                    cbbInterval.SelectedValue = "15min";
                }
                else if (config.Interval >= 600)
                {
                    cbbInterval.SelectedValue = "10min";
                }
                else if (config.Interval >= 300)
                {
                    cbbInterval.SelectedValue = "5min";
                }
                else if (config.Interval >= 60)
                {
                    cbbInterval.SelectedValue = "1min";
                }
                else if (config.Interval >= 30)
                {
                    cbbInterval.SelectedValue = "30s";
                }
                else
                {
                    cbbInterval.SelectedValue = "10s";
                }

                //波特率
                try
                {
                    // The rate is matched by its text, so 9600 selects "9600"; the catch falls
                    // back to the first entry if the selection throws.
                    cbbBandRate.SelectedValue = config.BandRate.ToString();
                }
                catch (Exception ex)
                {
                    cbbBandRate.SelectedIndex = 0;
                }

                //校验位
                if (config.DataBits == 1)
                {
                    // DataBits code 1 selects "9bit"; any other value selects "8bit".
                    cbbDataBits.SelectedValue = "9bit";
                }
                else
                {
                    cbbDataBits.SelectedValue = "8bit";
                }

                // Stop bit codes: 0 is "0.5bit", 2 is "1.5bit", 3 is "2bit"; 1 and any other code
                // show "1bit".
                if (config.NumberOfStopBits == 3)
                {
                    cbbNumberOfStopBits.SelectedValue = "2bit";
                }
                else if (config.NumberOfStopBits == 2)
                {
                    cbbNumberOfStopBits.SelectedValue = "1.5bit";
                }
                else if (config.NumberOfStopBits == 0)
                {
                    cbbNumberOfStopBits.SelectedValue = "0.5bit";
                }
                else
                {
                    cbbNumberOfStopBits.SelectedValue = "1bit";
                }

                // Parity codes: 2 is Odd, 1 is Even, anything else None.
                if (config.Paritybit == 2)
                {
                    cbbParitybit.SelectedValue = "Odd";
                }
                else if (config.Paritybit == 1)
                {
                    cbbParitybit.SelectedValue = "Even";
                }
                else
                {
                    cbbParitybit.SelectedValue = "None";
                }

                // RS485_WorkingMode 1 selects Modbus; every other value selects active transport.
                if (config.RS485_WorkingMode == 1)
                {
                    rbtnModbus.IsChecked = true;
                }
                else
                {
                    rbtnActiveTransport.IsChecked = true;
                }
                // The address is shown as stored; GetDeviceConfig pads it back to two characters.
                txtRS485Address.Text = config.RS485_Address;

                //数据重传
                if (config.RereadTime >= 3600)
                {
                    // Reread time rounds down like the interval, but values under 10 s show
                    // "None", which GetDeviceConfig saves back as 0.
                    cbbRereadTime.SelectedValue = "1h";
                }
                else if (config.RereadTime >= 1800)
                {
                    cbbRereadTime.SelectedValue = "30min";
                }
                else if (config.RereadTime >= 900)
                {
                    cbbRereadTime.SelectedValue = "15min";
                }
                else if (config.RereadTime >= 600)
                {
                    cbbRereadTime.SelectedValue = "10min";
                }
                else if (config.RereadTime >= 300)
                {
                    cbbRereadTime.SelectedValue = "5min";
                }
                else if (config.RereadTime >= 60)
                {
                    cbbRereadTime.SelectedValue = "1min";
                }
                else if (config.RereadTime >= 30)
                {
                    cbbRereadTime.SelectedValue = "30s";
                }
                else if (config.RereadTime >= 10)
                {
                    cbbRereadTime.SelectedValue = "10s";
                }
                else
                {
                    cbbRereadTime.SelectedValue = "None";
                }

                //标签有效时间
                if (config.TagAliveTime >= 86400)
                {
                    // Tag alive time rounds down the same way; 90000 s shows "24h" and anything
                    // under 30 s shows "10s".
                    cbbTagAliveTime.SelectedValue = "24h";
                }
                else if (config.TagAliveTime >= 21600)
                {
                    cbbTagAliveTime.SelectedValue = "6h";
                }
                else if (config.TagAliveTime >= 3600)
                {
                    cbbTagAliveTime.SelectedValue = "1h";
                }
                else if (config.TagAliveTime >= 1800)
                {
                    cbbTagAliveTime.SelectedValue = "30min";
                }
                else if (config.TagAliveTime >= 900)
                {
                    cbbTagAliveTime.SelectedValue = "15min";
                }
                else if (config.TagAliveTime >= 600)
                {
                    cbbTagAliveTime.SelectedValue = "10min";
                }
                else if (config.TagAliveTime >= 300)
                {
                    cbbTagAliveTime.SelectedValue = "5min";
                }
                else if (config.TagAliveTime >= 60)
                {
                    cbbTagAliveTime.SelectedValue = "1min";
                }
                else if (config.TagAliveTime >= 30)
                {
                    cbbTagAliveTime.SelectedValue = "30s";
                }
                else
                {
                    cbbTagAliveTime.SelectedValue = "10s";
                }

                // Modbus shows the tag alive time and hides the reread time, active transport does
                // the reverse; rbtnModbus_Click and rbtnActiveTransport_Click make the same switch
                // when the user changes the mode.
                if (config.RS485_WorkingMode == 1)
                {
                    layoutRereadTime.Visibility = Visibility.Hidden;
                    layoutAliveTime.Visibility = Visibility.Visible;
                    txtTipReread.Text = Properties.Resources.l_134;
                }
                else
                {
                    layoutRereadTime.Visibility = Visibility.Visible;
                    layoutAliveTime.Visibility = Visibility.Hidden;
                    txtTipReread.Text = Properties.Resources.l_135;
                }

                //标签
                ShowTagList();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// 窗口配置保存到设备对象中
        /// </summary>
        /// <returns></returns>
        public DeviceConfig GetDeviceConfig()
        {
            try
            {
                // With no configuration loaded there is nothing to write into, so null is returned
                // without a message.
                if (_Config == null)
                {
                    return null;
                }
                // config is the same object as _Config, not a copy: fields set before a failing
                // check stay changed in _Config even though null is returned, and on success the
                // caller sends this same object.
                DeviceConfig config = _Config;
                //快速设置
                if (gQuickSettings.IsVisible)
                {
                    // The quick-settings panel being visible decides the path: only its fields are
                    // read; otherwise the advanced-settings fields are read. IsVisible is also
                    // false when the window or a parent element is hidden, which sends the
                    // advanced path.
                    if (gQuickSettings_1B.IsVisible)
                    {
                        // The APN may have up to 28 characters after trimming; 29 is rejected with
                        // the limit passed into the message, and an empty APN passes.
                        if (!string.IsNullOrEmpty(txtQuickSettingsAPN.Text.Trim()) && txtQuickSettingsAPN.Text.Trim().Length > 28)
                        {
                            MessageBox.Show(string.Format(Properties.Resources.l_099, 28), Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            return null;
                        }

                        config.APN = txtQuickSettingsAPN.Text.Trim();
                    }

                    if (gQuickSettings_1.IsVisible)
                    {
                        // WiFi name and password may have up to 31 characters and must not contain
                        // '#'; an empty value passes.
                        if (!string.IsNullOrEmpty(txtQuickSettings_WiFi.Text.Trim()) && (txtQuickSettings_WiFi.Text.Trim().Length > 31 || txtQuickSettings_WiFi.Text.Trim().Contains("#")))
                        {
                            MessageBox.Show(string.Format(Properties.Resources.l_100, 31), Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            return null;
                        }
                        if (!string.IsNullOrEmpty(txtQuickSettings_WiFiPassword.Text.Trim()) && (txtQuickSettings_WiFiPassword.Text.Trim().Length > 31 || txtQuickSettings_WiFiPassword.Text.Trim().Contains("#")))
                        {
                            MessageBox.Show(string.Format(Properties.Resources.l_101, 31), Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            return null;
                        }
                        // Transfer mode 1 means WiFi. Mode 0 stores IsWiFi as false but still
                        // copies whatever is in the name and password boxes.
                        config.IsWiFi = rbtnQuickSettingsTransferMode1.IsChecked == true ? true : false;
                        config.WiFiName = txtQuickSettings_WiFi.Text.Trim();
                        config.WiFiPassword = txtQuickSettings_WiFiPassword.Text.Trim();
                    }

                }
                else
                {
                    // The ID must be 0 to 15 word characters (letters, digits or underscore), so
                    // an empty ID passes; it is stored only in factory mode.
                    if (!Regex.IsMatch(txtDeviceID.Text.Trim(), @"^\w{0,15}$"))
                    {
                        MessageBox.Show(string.Format(Properties.Resources.l_148, 15), Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        return null;
                    }

                    if (IsFactory)
                    {
                        config.DeviceID_N = txtDeviceID.Text.Trim();
                    }

                    //数据传输模式
                    if (rbtnIp.IsChecked == true)
                    {
                        config.IsHttp = false;

                        if (rbtnTcp.IsChecked == true)
                        {
                            // TCP is stored as 1 and UDP as 0, the reverse of the reading in
                            // ShowConfig.
                            config.TcpUdp = 1;
                        }
                        else
                        {
                            config.TcpUdp = 0;
                        }

                        config.IP = txtIP.Text.Trim();

                        if (!string.IsNullOrEmpty(txtPort.Text.Trim()))
                        {
                            // The regex limits the port to 1 to 6 digits before Convert.ToInt32,
                            // so the conversion cannot overflow; the range check then rejects
                            // values such as 70000, while "1234567" already fails the regex. An
                            // empty box stores 0.
                            if (!Regex.IsMatch(txtPort.Text.Trim(), @"^\d{1,6}$") ||
                                Convert.ToInt32(txtPort.Text.Trim()) < 0 ||
                                Convert.ToInt32(txtPort.Text.Trim()) > 65535)
                            {
                                MessageBox.Show(Properties.Resources.l_102 + "[0-" + 65535.ToString() + "]", Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                return null;
                            }

                            config.Port = Convert.ToInt32(txtPort.Text.Trim());
                        }
                        else
                        {
                            config.Port = 0;
                        }
                    }
                    else
                    {
                        config.IsHttp = true;

                        if (!string.IsNullOrEmpty(txtHttpUrl.Text.Trim()) && txtHttpUrl.Text.Trim().IndexOf("http://") != 0 && txtHttpUrl.Text.Trim().IndexOf("https://") != 0)
                        {
                            MessageBox.Show(Properties.Resources.l_103, Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            return null;
                        }

                        config.IP = txtHttpUrl.Text.Trim();
                        config.ProxyIP = txtProxyIP.Text.Trim();

                        if (!string.IsNullOrEmpty(txtProxyPort.Text.Trim()))
                        {
                            // The proxy port follows the same rules as the TCP/IP port: 1 to 6
                            // digits, 0 to 65535, and empty stores 0.
                            if (!Regex.IsMatch(txtProxyPort.Text.Trim(), @"^\d{1,6}$") ||
                                Convert.ToInt32(txtProxyPort.Text.Trim()) < 0 ||
                                Convert.ToInt32(txtProxyPort.Text.Trim()) > 65535)
                            {
                                MessageBox.Show(Properties.Resources.l_104 + "[0-" + 65535.ToString() + "]", Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                return null;
                            }

                            config.ProxyPort = Convert.ToInt32(txtProxyPort.Text.Trim());
                        }
                        else
                        {
                            config.ProxyPort = 0;
                        }
                    }

                    //APN
                    if (layoutAPN.IsVisible)
                    {
                        // APN fields are read only while layoutAPN is visible, which
                        // SetControlDeviceType allows only for the non-WiFi types; each field may
                        // have up to 28 characters.
                        if (!string.IsNullOrEmpty(txtAPN.Text.Trim()) && txtAPN.Text.Trim().Length > 28)
                        {
                            MessageBox.Show(string.Format(Properties.Resources.l_099, 28), Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            return null;

                        }

                        if (!string.IsNullOrEmpty(txtAPNName.Text.Trim()) && txtAPNName.Text.Trim().Length > 28)
                        {
                            MessageBox.Show(string.Format(Properties.Resources.l_105, 28), Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            return null;
                        }

                        if (!string.IsNullOrEmpty(txtAPNPassword.Text.Trim()) && txtAPNPassword.Text.Trim().Length > 28)
                        {
                            MessageBox.Show(string.Format(Properties.Resources.l_106, 28), Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            return null;
                        }

                        config.APN = txtAPN.Text.Trim();
                        config.APNName = txtAPNName.Text.Trim();
                        config.APNPassword = txtAPNPassword.Text.Trim();
                        // Both pickers are stored as list positions, matching how ShowConfig
                        // selects them; no selection gives -1.
                        config.APNType = cbbAPNPDPType.SelectedIndex;
                        config.APNAuthType = cbbAPNAuthType.SelectedIndex;

                    }

                    //Transmission
                    if (layoutTransmission.IsVisible)
                    {
                        // Transmission fields are read only for the WiFi types, with the same
                        // 31-character and no-'#' rules as the quick settings.
                        if (!string.IsNullOrEmpty(txtWiFiName.Text.Trim()) && (txtWiFiName.Text.Trim().Length > 31 || txtWiFiName.Text.Trim().Contains("#")))
                        {
                            MessageBox.Show(string.Format(Properties.Resources.l_100, 31), Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            return null;
                        }
                        if (!string.IsNullOrEmpty(txtWiFiPassword.Text.Trim()) && (txtWiFiPassword.Text.Trim().Length > 31 || txtWiFiPassword.Text.Trim().Contains("#")))
                        {
                            MessageBox.Show(string.Format(Properties.Resources.l_101, 31), Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            return null;
                        }
                        config.IsWiFi = rbtnWifi.IsChecked == true ? true : false;
                        config.WiFiName = txtWiFiName.Text.Trim();
                        config.WiFiPassword = txtWiFiPassword.Text.Trim();
                    }

                    // This switch has no default, so an empty or unknown selection leaves Interval
                    // as it was.
                    switch (cbbInterval.SelectedValue as string)
                    {
                        case "1h":
                            config.Interval = 3600;
                            break;
                        case "30min":
                            config.Interval = 1800;
                            break;
                        case "15min":
                            config.Interval = 900;
                            break;
                        case "10min":
                            config.Interval = 600;
                            break;
                        case "5min":
                            config.Interval = 300;
                            break;
                        case "1min":
                            config.Interval = 60;
                            break;
                        case "30s":
                            config.Interval = 30;
                            break;
                        case "10s":
                            config.Interval = 10;
                            break;
                    }

                    //串口设置
                    if (layout3.IsVisible)
                    {
                        // Serial settings are read only while layout3 is visible. A null
                        // SelectedValue in any of these pickers makes ToString throw, and the
                        // outer catch turns that into the l_108 message and a null return.
                        config.BandRate = Convert.ToInt32(cbbBandRate.SelectedValue.ToString());

                        if (cbbDataBits.SelectedValue.ToString() == "9bit")
                        {
                            config.DataBits = 1;
                        }
                        else
                        {
                            config.DataBits = 0;
                        }

                        // There is no final else, so unknown stop-bit text leaves the previous
                        // NumberOfStopBits in place.
                        if (cbbNumberOfStopBits.SelectedValue.ToString() == "2bit")
                        {
                            config.NumberOfStopBits = 3;
                        }
                        else if (cbbNumberOfStopBits.SelectedValue.ToString() == "1.5bit")
                        {
                            config.NumberOfStopBits = 2;
                        }
                        else if (cbbNumberOfStopBits.SelectedValue.ToString() == "0.5bit")
                        {
                            config.NumberOfStopBits = 0;
                        }
                        else if (cbbNumberOfStopBits.SelectedValue.ToString() == "1bit")
                        {
                            config.NumberOfStopBits = 1;
                        }

                        if (cbbParitybit.SelectedValue.ToString() == "Odd")
                        {
                            config.Paritybit = 2;
                        }
                        else if (cbbParitybit.SelectedValue.ToString() == "Even")
                        {
                            config.Paritybit = 1;
                        }
                        else
                        {
                            config.Paritybit = 0;
                        }
                        if (rbtnModbus.IsChecked == true)
                        {
                            config.RS485_WorkingMode = 1;
                        }
                        else
                        {
                            config.RS485_WorkingMode = 0;
                        }
                        // The address must be empty or exactly two letters or digits; PadLeft
                        // turns an empty address into "00" and leaves a valid one as it is.
                        if (!string.IsNullOrEmpty(txtRS485Address.Text.Trim()) && !Regex.IsMatch(txtRS485Address.Text.Trim(), @"^[a-zA-Z0-9]{2}$"))
                        {
                            MessageBox.Show(Properties.Resources.l_107, Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            return null;
                        }
                        config.RS485_Address = txtRS485Address.Text.Trim().PadLeft(2, '0');
                    }

                    // Unlike Interval, "None" or any unknown reread selection stores 0.
                    switch (cbbRereadTime.SelectedValue as string)
                    {
                        case "1h":
                            config.RereadTime = 3600;
                            break;
                        case "30min":
                            config.RereadTime = 1800;
                            break;
                        case "15min":
                            config.RereadTime = 900;
                            break;
                        case "10min":
                            config.RereadTime = 600;
                            break;
                        case "5min":
                            config.RereadTime = 300;
                            break;
                        case "1min":
                            config.RereadTime = 60;
                            break;
                        case "30s":
                            config.RereadTime = 30;
                            break;
                        case "10s":
                            config.RereadTime = 10;
                            break;
                        default:
                            config.RereadTime = 0;
                            break;
                    }

                    // No default case: an unknown selection keeps the previous TagAliveTime.
                    switch (cbbTagAliveTime.SelectedValue as string)
                    {
                        case "24h":
                            config.TagAliveTime = 86400;
                            break;
                        case "6h":
                            config.TagAliveTime = 21600;
                            break;
                        case "1h":
                            config.TagAliveTime = 3600;
                            break;
                        case "30min":
                            config.TagAliveTime = 1800;
                            break;
                        case "15min":
                            config.TagAliveTime = 900;
                            break;
                        case "10min":
                            config.TagAliveTime = 600;
                            break;
                        case "5min":
                            config.TagAliveTime = 300;
                            break;
                        case "1min":
                            config.TagAliveTime = 60;
                            break;
                        case "30s":
                            config.TagAliveTime = 30;
                            break;
                        case "10s":
                            config.TagAliveTime = 10;
                            break;
                    }

                }

                return config;
            }
            catch (Exception ex)
            {
                // Any exception in the checks or conversions above ends here with the l_108
                // warning and a null return, so the caller releases its locked buttons.
                MessageBox.Show(Properties.Resources.l_108, Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                return null;
            }
        }
        #endregion

        #region 窗体按钮事件
        /// <summary>
        /// 菜单选项卡-设备信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDeviceInfo_Click(object sender, RoutedEventArgs e)
        {
            // Menu clicks only call ShowMenu; whether they can be clicked is set by
            // SetControlConnectStatus, SetControlDFU and SetControlDebugging.
            ShowMenu(0);
        }

        /// <summary>
        /// 菜单选项卡-快速设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnQuickSettings_Click(object sender, RoutedEventArgs e)
        {
            ShowMenu(1);
        }

        /// <summary>
        /// 菜单选项卡-高级设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAdvancedSettings_Click(object sender, RoutedEventArgs e)
        {
            ShowMenu(2);
        }

        /// <summary>
        /// 菜单选项卡-固件升级
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDFU_Click(object sender, RoutedEventArgs e)
        {
            ShowMenu(3);
        }

        /// <summary>
        /// 关闭窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // Close raises Window_Closing, which may ask whether to disconnect and can cancel the
            // close.
            this.Close();
        }

        /// <summary>
        /// 设备连接和关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            // The connection state decides the direction. Both paths disable btnConnect and run
            // the AppServer call on a background task; the button is enabled again through
            // SetControlConnectStatus.
            if (_AppServer.IsConnected)
            {
                btnConnect.Content = Properties.Resources.l_117;
                btnConnect.IsEnabled = false;
                btnConnect.Foreground = new SolidColorBrush(Colors.Black);

                new Task(() =>
                {
                    // Dispose runs off the UI thread; the button is restored when the
                    // OnDisconnected handler calls SetControlConnectStatus(false).
                    _AppServer.Dispose();
                }).Start();
            }
            else
            {
                btnConnect.Content = Properties.Resources.l_116;
                btnConnect.IsEnabled = false;
                btnConnect.Foreground = new SolidColorBrush(Colors.Black);

                new Task(() =>
                {
                    // Start begins connecting. Success is found by polling IsConnected about once
                    // a second for up to 20 s, and the loop also stops early once IsRunning turns
                    // false.
                    _AppServer.Start();

                    //连接超时20秒
                    DateTime startTime = DateTime.Now;
                    bool isOK = false;
                    int ii = 1;
                    while (true)
                    {
                        try
                        {
                            if (!_AppServer.IsRunning || (DateTime.Now - startTime).TotalMilliseconds > 20000)
                            {
                                break;
                            }

                            if (_AppServer.IsConnected)
                            {
                                isOK = true;
                                break;
                            }
                            else
                            {
                                // ii counts the polling passes and is shown in front of the
                                // caption, for example "(3s)" before l_116 on the third pass.
                                this.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    btnConnect.Content = "(" + ii.ToString() + "s)" + Properties.Resources.l_116;
                                }));
                                Thread.Sleep(1000);
                            }

                        }
                        catch (Exception ex)
                        {

                        }

                        ii++;
                    }

                    // A timeout while the server is still running disposes it; if IsRunning
                    // already turned false, nothing is disposed here.
                    if (_AppServer.IsRunning && !isOK)
                    {
                        _AppServer.Dispose();
                    }

                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Failure restores the connect button and shows layoutConnectHelp; success
                        // enables the menus even before OnConnected has reported the device.
                        if (!isOK)
                        {
                            SetControlConnectStatus(false);
                            layoutConnectHelp.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            SetControlConnectStatus(true);
                        }
                    }));
                }).Start();
            }
        }

        #region 快速设置事件
        /// <summary>
        /// Checked can fire while the XAML is still loading, before later-named fields are
        /// assigned, so the handler returns while the group is still null.
        /// </summary>
        private void rbtnQuickSettingsTransferMode0_Checked(object sender, RoutedEventArgs e)
        {
            if (gQuickSettings_2 == null)
            {
                return;
            }

            if (gQuickSettings_2.Visibility == Visibility.Visible)
            {
                gQuickSettings_2.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Same load-time null guard; transfer mode 1 shows the WiFi group.
        /// </summary>
        private void rbtnQuickSettingsTransferMode1_Checked(object sender, RoutedEventArgs e)
        {
            if (gQuickSettings_2 == null)
            {
                return;
            }

            if (gQuickSettings_2.Visibility == Visibility.Hidden)
            {
                gQuickSettings_2.Visibility = Visibility.Visible;
            }
        }
        #endregion

        #region 传输模式
        /// <summary>
        /// Same load-time null guard; LAN hides the WiFi name and password section.
        /// </summary>
        private void rbtnLan_Checked(object sender, RoutedEventArgs e)
        {
            if (layoutWiFi == null)
            {
                return;
            }

            layoutWiFi.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// WiFi shows the WiFi name and password section that GetDeviceConfig validates when
        /// layoutTransmission is visible.
        /// </summary>
        private void rbtnWifi_Checked(object sender, RoutedEventArgs e)
        {
            if (layoutWiFi == null)
            {
                return;
            }

            layoutWiFi.Visibility = Visibility.Visible;
        }
        #endregion 传输模式

        /// <summary>
        /// 快速设置保存
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnQuickSettingsSave_Click(object sender, RoutedEventArgs e)
        {
            // The read/write buttons are locked before validation; if GetDeviceConfig returns null
            // they are released at once, otherwise a completion handler releases them when the
            // write finishes.
            SetControlReadWriteStatus(true);

            var config = GetDeviceConfig();
            if (config != null)
            {
                SetStatus(Properties.Resources.l_109);
                _loading.Visibility = Visibility.Visible;
                // The quick save uses SetQuickDeviceConfig; the advanced save below sends the same
                // kind of object through SetDeviceConfig.
                _AppServer.SetQuickDeviceConfig(config);
            }
            else
            {
                SetControlReadWriteStatus(false);
            }
        }
        #region 高级配置
        /// <summary>
        /// 读取设备配置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAdvancedSettingsRead_Click(object sender, RoutedEventArgs e)
        {
            // Repeats the connect-time read: _Config is cleared so nothing stale is edited while
            // the request runs, and OnGetDeviceConfig refills the form.
            SetControlReadWriteStatus(true);

            SetStatus(Properties.Resources.l_086);
            _loading.Visibility = Visibility.Visible;
            _Config = null;
            _AppServer.GetDeviceConfig();
        }

        /// <summary>
        /// 保存设备配置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAdvancedSettingsSave_Click(object sender, RoutedEventArgs e)
        {
            SetControlReadWriteStatus(true);

            // Same lock, validate and release order as btnQuickSettingsSave_Click, but the
            // advanced path of GetDeviceConfig runs when quick settings are not visible.
            var config = GetDeviceConfig();
            if (config != null)
            {
                SetStatus(Properties.Resources.l_109);
                _loading.Visibility = Visibility.Visible;
                _AppServer.SetDeviceConfig(config);
            }
            else
            {
                SetControlReadWriteStatus(false);
            }
        }

        /// <summary>
        /// Both the IP and the HTTP click handlers test rbtnIp, so whichever button is clicked, the
        /// TCP/IP or HTTP section shown matches the IP button's state.
        /// </summary>
        private void rbtnIp_Click(object sender, RoutedEventArgs e)
        {
            if (rbtnIp.IsChecked == true)
            {
                layoutTCPIP.Visibility = Visibility.Visible;
                layoutHttp.Visibility = Visibility.Hidden;
            }
            else
            {
                layoutTCPIP.Visibility = Visibility.Hidden;
                layoutHttp.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Identical to rbtnIp_Click, since the two buttons are exclusive and one test covers both.
        /// </summary>
        private void rbtnHttp_Click(object sender, RoutedEventArgs e)
        {
            if (rbtnIp.IsChecked == true)
            {
                layoutTCPIP.Visibility = Visibility.Visible;
                layoutHttp.Visibility = Visibility.Hidden;
            }
            else
            {
                layoutTCPIP.Visibility = Visibility.Hidden;
                layoutHttp.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Acts only when the button ends up checked; the Modbus handler covers the opposite
        /// switch.
        /// </summary>
        private void rbtnActiveTransport_Click(object sender, RoutedEventArgs e)
        {
            if (rbtnActiveTransport.IsChecked == true)
            {
                layoutRereadTime.Visibility = Visibility.Visible;
                layoutAliveTime.Visibility = Visibility.Hidden;
                txtTipReread.Text = Properties.Resources.l_135;
            }
        }

        /// <summary>
        /// Shows tag alive time instead of reread time, the same switch ShowConfig makes for
        /// RS485_WorkingMode 1.
        /// </summary>
        private void rbtnModbus_Click(object sender, RoutedEventArgs e)
        {

            if (rbtnModbus.IsChecked == true)
            {
                layoutRereadTime.Visibility = Visibility.Hidden;
                layoutAliveTime.Visibility = Visibility.Visible;
                txtTipReread.Text = Properties.Resources.l_134;
            }
        }

        /// <summary>
        /// 清除设备缓存数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClearFlash_Click(object sender, RoutedEventArgs e)
        {
            // The result comes back through OnClearFlash, which hides the overlay and unlocks the
            // buttons.
            SetControlReadWriteStatus(true);
            SetStatus(Properties.Resources.l_110);
            _loading.Visibility = Visibility.Visible;
            _AppServer.ClearFlash();
        }

        /// <summary>
        /// 重启设备
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            // The result comes back through OnReset, which undoes these locks.
            SetControlReadWriteStatus(true);
            SetStatus(Properties.Resources.l_111);
            _loading.Visibility = Visibility.Visible;
            _AppServer.Reset();
        }
        #endregion

        #region 高级配置滚轴事件
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Highlights the label of the section in view using fixed offset bands: under 60 the
            // first, under 170 the second, under 366 the third, under 689 the fourth, otherwise
            // the fifth. Example: an offset of 200 highlights labMenu2.
            ScrollViewer svTmp = e.OriginalSource as ScrollViewer;
            if (svTmp != null)
            {
                double offset = svTmp.VerticalOffset;
                labMenu0.Foreground = Brushes.Black;
                labMenu1.Foreground = Brushes.Black;
                labMenu2.Foreground = Brushes.Black;
                labMenu3.Foreground = Brushes.Black;
                labMenu4.Foreground = Brushes.Black;

                if (offset < 60)
                {
                    labMenu0.Foreground = Brushes.CornflowerBlue;
                }
                else if (offset < 170)
                {
                    labMenu1.Foreground = Brushes.CornflowerBlue;
                }
                else if (offset < 366)
                {
                    labMenu2.Foreground = Brushes.CornflowerBlue;
                }
                else if (offset < 689)
                {
                    labMenu3.Foreground = Brushes.CornflowerBlue;
                }
                else
                {
                    labMenu4.Foreground = Brushes.CornflowerBlue;
                }
            }
        }

        private void labMenu0_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // TransformToVisual gives the section's position relative to the viewer's visible
            // area; transforming (0, current offset) adds the offset, giving its position in the
            // whole content. Example: offset 100 with the section drawn 250 below the viewer's top
            // scrolls to 350.
            double offset = svAdvancedSettings.VerticalOffset;
            Point p1 = new Point(0, offset);
            Point p2 = this.layout0.TransformToVisual(this.svAdvancedSettings).Transform(p1);
            svAdvancedSettings.ScrollToVerticalOffset(p2.Y);
        }

        private void labMenu1_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Same calculation as labMenu0_MouseDown, for layout1.
            double offset = svAdvancedSettings.VerticalOffset;
            Point p1 = new Point(0, offset);
            Point p2 = this.layout1.TransformToVisual(this.svAdvancedSettings).Transform(p1);
            svAdvancedSettings.ScrollToVerticalOffset(p2.Y);
        }

        private void labMenu2_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Same calculation, for layout2.
            double offset = svAdvancedSettings.VerticalOffset;
            Point p1 = new Point(0, offset);
            Point p2 = this.layout2.TransformToVisual(this.svAdvancedSettings).Transform(p1);
            svAdvancedSettings.ScrollToVerticalOffset(p2.Y);
        }

        private void labMenu3_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Same calculation, for layout3, the serial section.
            double offset = svAdvancedSettings.VerticalOffset;
            Point p1 = new Point(0, offset);
            Point p2 = this.layout3.TransformToVisual(this.svAdvancedSettings).Transform(p1);
            svAdvancedSettings.ScrollToVerticalOffset(p2.Y);
        }

        private void labMenu4_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Same calculation, for layout4.
            double offset = svAdvancedSettings.VerticalOffset;
            Point p1 = new Point(0, offset);
            Point p2 = this.layout4.TransformToVisual(this.svAdvancedSettings).Transform(p1);
            svAdvancedSettings.ScrollToVerticalOffset(p2.Y);
        }
        #endregion

        #region Dfu升级
        /// <summary>
        /// 打开文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void imgDfu_Click(object sender, RoutedEventArgs e)
        {
            // The dialog only fills txtDfuPath; cancelling keeps the previous path, and no filter
            // limits the file type.
            OpenFileDialog dlg = new OpenFileDialog();
            if (dlg.ShowDialog() == true)
            {
                txtDfuPath.Text = dlg.FileName;
            }
        }

        /// <summary>
        /// 开始升级
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDfuStart_Click(object sender, RoutedEventArgs e)
        {
            // A blank path does nothing. SetDfu only starts the process; the file itself is sent
            // when OnSetDfu reports status 1.
            if (string.IsNullOrWhiteSpace(txtDfuPath.Text.Trim()))
            {
                return;
            }

            SetControlDFU(true);
            _AppServer.SetDfu();
        }
        #endregion

        #region 调试模式
        /// <summary>
        /// 切换调试/配置模式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDebugMode_Click(object sender, RoutedEventArgs e)
        {
            // IsDebuging flips before the device answers, so OnRevCOMLog starts or stops appending
            // immediately; OnWorkingMode later hides the overlay and sets the menu locks. The
            // button is re-enabled at the end of this same handler.
            btnDebugMode.IsEnabled = false;

            _loading.Visibility = Visibility.Visible;

            if (IsDebuging)
            {
                IsDebuging = false;
                btnDebugMode.Content = Properties.Resources.l_013;

                // Leaving debug mode returns to device info; entering it shows panel 4, which has
                // no menu button of its own.
                ShowMenu(0);

                _AppServer.SetWorkingMode(DeviceMode.Configuration);
            }
            else
            {
                IsDebuging = true;
                btnDebugMode.Content = Properties.Resources.l_112;

                ShowMenu(4);

                _AppServer.SetWorkingMode(DeviceMode.Debugging);
            }

            btnDebugMode.IsEnabled = true;
        }
        /// <summary>
        /// 双击路径
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void labLogPath_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            labLogPath.IsEnabled = false;

            try
            {
                // Same path as the one shown by SetControlInit. A missing file does nothing, and
                // any failure to open it is swallowed.
                string tmpFilePath = AppDomain.CurrentDomain.BaseDirectory + "\\Logs\\debug.log";
                if (System.IO.File.Exists(tmpFilePath))
                {
                    Process.Start(tmpFilePath);
                }
            }
            catch (Exception ex)
            {

            }

            labLogPath.IsEnabled = true;
        }

        /// <summary>
        /// 发送CMD指令
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSendCMD_Click(object sender, RoutedEventArgs e)
        {
            // The send button is held off for one second by a background task, even when the
            // command box is empty and nothing is sent.
            btnSendCMD.IsEnabled = false;
            new Task(() =>
            {
                Thread.Sleep(1000);
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    btnSendCMD.IsEnabled = true;
                }));
            }).Start();

            string cmd = txtCMD.Text.Trim();
            if (!string.IsNullOrEmpty(cmd))
            {
                _AppServer.CMD(cmd);
            }
        }
        #endregion

        #region 标签设置
        /// <summary>
        /// 新增标签
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTagListAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dialog receives the current list and the device type. A tag is added only
                // when its ID has exactly 8 characters, and its ID becomes Count + 1, matching the
                // 1-to-n numbering that btnTagListDelete_Click keeps. With no configuration
                // loaded, _Config.TagList throws and the catch ends the handler quietly.
                InputTagWindow win = new InputTagWindow(_Config.TagList, _AppServer._Device.DType);
                if (win.ShowDialog() == true)
                {
                    if (!string.IsNullOrEmpty(win._TagId) && win._TagId.Length == 8)
                    {
                        if (_Config.TagList == null)
                        {
                            _Config.TagList = new List<TAG>();
                        }

                        _Config.TagList.Add(new TAG()
                        {
                            ID = _Config.TagList.Count + 1,
                            Type = win._TypeId,
                            Channel = win._Channel.ToString(),
                            TagID = win._TagId
                        });
                    }

                    // The grid is redrawn whenever the dialog is accepted, even if its tag ID was
                    // rejected above.
                    ShowTagList();
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// 删除标签
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTagListDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The surviving tags are copied into a new list numbered from 1, closing the gaps:
                // deleting ID 2 of 1 to 4 turns the old 1, 3, 4 into 1, 2, 3. With nothing
                // selected, a toast shows l_113.
                var checkIds = GetCheckIds();
                if (checkIds != null && checkIds.Length > 0)
                {
                    List<TAG> newTagList = new List<TAG>();
                    foreach (var item in _Config.TagList)
                    {
                        if (checkIds.Where(a => a == item.ID).Count() == 0)
                        {
                            newTagList.Add(new TAG()
                            {
                                ID = newTagList.Count + 1,
                                Type = item.Type,
                                Channel = item.Channel,
                                TagID = item.TagID
                            });
                        }
                    }
                    // Only _Config changes here; the device keeps its old list until a save sends
                    // it.
                    _Config.TagList = newTagList;
                    ShowTagList();
                }
                else
                {
                    ToastWin.Show(Properties.Resources.l_113);
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// 选中标签
        /// </summary>
        /// <returns></returns>
        public int[] GetCheckIds()
        {
            List<int> ids = new List<int>();
            foreach (var item in dgTagList.SelectedItems)
            {
                // Grid rows are anonymous objects built by ShowTagList, so ID is read through
                // reflection, matching the property name without regard to case; First throws if a
                // row has no such property.
                PropertyInfo idProperty = item.GetType().GetProperties().Where(pi => pi.Name.ToLower() == "ID".ToLower()).First();
                object val = idProperty.GetValue(item, null);
                ids.Add(Convert.ToInt32(val));
            }

            return ids.ToArray();
        }

        /// <summary>
        /// 显示标签
        /// </summary>
        public void ShowTagList()
        {
            try
            {
                // Rows are projections with the type name resolved through GetTypeName and a null
                // channel shown as empty; an empty or missing list sets ItemsSource to null. The
                // projection is lazy and reads TagList when the grid enumerates it, and Refresh
                // makes the grid read it again.
                if (_Config != null && _Config.TagList != null && _Config.TagList.Count > 0)
                {
                    dgTagList.ItemsSource = _Config.TagList.Select(a => new
                        {
                            ID = a.ID,
                            Type = GetTypeName(a.Type),
                            Channel = a.Channel ?? "",
                            TagID = a.TagID
                        });
                    dgTagList.Items.Refresh();
                }
                else
                {
                    dgTagList.ItemsSource = null;
                    dgTagList.Items.Refresh();
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// 标签类型
        /// </summary>
        /// <param name="typeId"></param>
        /// <returns></returns>
        public string GetTypeName(int typeId)
        {
            // && binds before ||, so this test is true when _AppServer is null, or when a device
            // is known and is an RD06 variant; both show "Tag" for every type. Otherwise type 4
            // gives "Tag11", 2 gives "Tag08B", and any other value gives the combined name.
            if (_AppServer == null || _AppServer._Device != null && (_AppServer._Device.DType == DeviceType.RD06
                || _AppServer._Device.DType == DeviceType.RD06_4G
                || _AppServer._Device.DType == DeviceType.RD06_WiFi))
            {
                return "Tag";
            }
            if (typeId == 4)
            {
                return "Tag11";
            }
            else if (typeId == 2)
            {
                return "Tag08B";
            }

            return "Tag07/Tag07B/Tag08/Tag08L/Tag09";
        }
        #endregion

        /// <summary>
        /// 暂停工厂模式串口监控
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPause_Click(object sender, RoutedEventArgs e)
        {
            // IsPause only stops InputLog from scrolling to the end; incoming text is still
            // appended.
            if (IsPause)
            {
                IsPause = false;
                btnPause.Content = Properties.Resources.l_083;
            }
            else
            {
                IsPause = true;
                btnPause.Content = Properties.Resources.l_114;
            }
        }

        #region 日志监控
        /// <summary>
        /// Needed because Dispatcher.Invoke takes a Delegate plus arguments, as used by the
        /// OnRevCOMLog handler.
        /// </summary>
        private delegate void AppendTextDelegate(string str);
        private void InputLog(string str)
        {
            try
            {
                // Once the document holds more than 1000 blocks it is emptied and a marker text is
                // written before the new text, so the log box does not grow without limit.
                if (rtxtCOM.Document.Blocks.Count > 1000)
                {
                    rtxtCOM.Document.Blocks.Clear();
                    rtxtCOM.AppendText("\n ********************* \n Clear Input Data \n ********************* \n ");
                }

                // Scrolling follows new text only while logging is not paused by btnPause_Click.
                rtxtCOM.AppendText(str);
                if (!IsPause)
                {
                    rtxtCOM.ScrollToEnd();
                }
            }
            catch (Exception ex)
            {

            }
        }
        #endregion
        #endregion

        #region 窗体关闭
        /// <summary>
        /// 窗体关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // The timer is stopped first so no tick calls SetStatus during closing. With
                // IsRestart set, the window closes without asking and without disposing the
                // server; a null _AppServer, as after the duplicate-instance exit, also closes
                // without a prompt.
                if (_Timer != null)
                {
                    _Timer.Stop();
                }

                if (IsRestart)
                {
                    return;
                }

                if (_AppServer != null)
                {
                    MessageBoxResult isClose = MessageBox.Show(Properties.Resources.l_115, Properties.Resources.l_095, MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (isClose == MessageBoxResult.Yes)
                    {
                        // Yes disposes the server before the window closes; the answer No keeps
                        // the window open.
                        _AppServer.Dispose();
                        e.Cancel = false;
                    }
                    if (isClose == MessageBoxResult.No)
                    {
                        e.Cancel = true;
                        // The window stays open, so its status timer runs again.
                        if (_Timer != null)
                        {
                            _Timer.Start();
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        #region 设置窗体界面状态信息
        /// <summary>
        /// 设置窗体下面的状态信息
        /// </summary>
        /// <param name="statusMsg"></param>
        public void SetStatus(string statusMsg)
        {
            // Null or empty messages are ignored and do not renew LastStatusTime. The change is
            // queued with BeginInvoke, so the timer thread and event handlers may call this;
            // LastStatusTime is set on the UI thread when the text appears, and the timer compares
            // against it.
            if (string.IsNullOrEmpty(statusMsg))
            {
                return;
            }

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                labStatus.Content = statusMsg;
                LastStatusTime = DateTime.Now;
            }));
        }
        #endregion
    }
}
