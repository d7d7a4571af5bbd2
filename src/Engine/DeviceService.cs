/*
 * Talks to a device over a serial port with text commands. The constructor starts a
 * SerialPortHelper and forwards everything it reports through OnRevData. GetDeviceBaseInfo parses
 * the SystemInfo reply into the cached _Device, and GetDeviceConfig and SetDeviceConfig pick a
 * per-model routine from that device's type and hardware type. Each routine sends one command per
 * setting, checks every reply through GetCMDStatus, stops at the first failure and sleeps between
 * commands. Reads are "#D5" plus a three-digit code; writes start with '*', carry the Password
 * field first and end with '#'. GetDeviceBaseInfo has to succeed before any configuration call,
 * and each of those calls re-checks the unit through CheckEquipment first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using PritaLia.Model;
using PritaLia.SerialPortUtility;

namespace PritaLia.Engine
{
    /// <summary>
    /// Every public operation goes through the single Helper and reads or updates the single
    /// _Device, so what one call stores is what later calls on the same instance work from.
    /// </summary>
    public class DeviceService
    {
        /// <summary>
        /// Created and started in the constructor and disposed in Dispose; every command this class
        /// sends goes through it.
        /// </summary>
        SerialPortHelper Helper;
        /// <summary>
        /// Cached device description, null until GetDeviceBaseInfo parses an accepted SystemInfo
        /// reply. It is only ever assigned a DeviceConfig, which is why the per-model readers can
        /// cast it to DeviceConfig. It is never reset, so a value from an earlier query stays when
        /// a later reply omits that key.
        /// </summary>
        Model.Device _Device;

        /// <summary>
        /// Raised with each piece of data the helper reports, including the replies to commands
        /// sent here. Handlers run synchronously inside the helper's own event.
        /// </summary>
        public event Action<string> OnRevData;

        #region 日志
        /// <summary>
        /// Records exceptions caught by the reading methods, tagged with the calling method's name
        /// obtained through reflection.
        /// </summary>
        private Common.LogUtil _logUtil = new Common.LogUtil(typeof(DeviceService));
        #endregion

        /// <summary>
        /// Pause in milliseconds between consecutive commands. At 1000, each configuration step
        /// costs one second of idle time on top of the device's reply time.
        /// </summary>
        readonly int WaitTime = 1000;
        /// <summary>
        /// Inserted as the first field of every star-prefixed write command, including ClearFlash
        /// and Reset. VerifyPassword does not change it, so when the device uses another password
        /// the caller must assign it here after a successful check.
        /// </summary>
        public string Password = "000000";
        /// <summary>
        /// Starts the helper immediately, so the object is live as soon as it is constructed. The
        /// lambda reads this.OnRevData on every call. Handlers added after construction therefore
        /// still receive data, and when no handler is attached the null-conditional call does
        /// nothing.
        /// </summary>
        public DeviceService(string portName, int baudRate)
        {
            Helper = new SerialPortHelper(portName, baudRate);
            Helper.OnRevData += (data) =>
            {
                // Passes the text on unchanged; no parsing happens on the forwarded data.
                this.OnRevData?.Invoke(data);
            };
            // Start is called after the handler is attached, so the first data reported is already
            // forwarded.
            Helper.Start();
        }

        /// <summary>
        /// 进入设置模式
        /// </summary>
        /// <returns></returns>
        public bool InConfiguration()
        {
            try
            {
                // Two steps in a fixed order: leave debug mode with "#Debug,Exit", then enter
                // configuration with "#Configuration". A step counts only if its reply is
                // non-empty and GetCMDStatus accepts it for the command type. The first step that
                // fails returns false, and the second command is then never sent.
                bool isSuccess = false;
                string cmdType = "Debug";
                var result = Helper.ExecutCMD(cmdType, "#Debug,Exit", true);
                if (!string.IsNullOrEmpty(result))
                {
                    string[] status = null;
                    Dictionary<string, string> keyValues = null;
                    // The status array and key values are ignored here; only the boolean from
                    // GetCMDStatus decides the step.
                    if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                    {
                        isSuccess = true;
                    }
                }
                if (!isSuccess)
                {
                    return false;
                }
                // Cleared before the second step so that the first step's success cannot carry
                // over to it.
                isSuccess = false;
                cmdType = "Configuration";
                result = Helper.ExecutCMD(cmdType, "#Configuration", true);
                if (!string.IsNullOrEmpty(result))
                {
                    string[] status = null;
                    Dictionary<string, string> keyValues = null;
                    if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                    {
                        isSuccess = true;
                    }
                }
                if (!isSuccess)
                {
                    return false;
                }
                return true;
            }
            catch (Exception) { }
            // Reached when an exception escapes either step; such an exception is swallowed
            // without logging and reported as false.
            return false;
        }

        /// <summary>
        /// 退出设置模式
        /// </summary>
        /// <returns></returns>
        public bool ExitConfiguration()
        {
            try
            {
                // Reverses InConfiguration: leave configuration, wait WaitTime, then send
                // "#Debug". The replies are not read, so the result is true whenever both sends
                // return without throwing, whatever the device answered.
                string cmdType = "Configuration";
                Helper.ExecutCMD(cmdType, "#Configuration,Exit", false);
                Thread.Sleep(WaitTime);
                cmdType = "Debug";
                Helper.ExecutCMD(cmdType, "#Debug", false);
                return true;
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// 获取设备基础信息
        /// </summary>
        /// <returns></returns>
        public Model.Device GetDeviceBaseInfo()
        {
            try
            {
                // Queries "#SystemInfo" and copies recognised keys into the cached _Device,
                // creating it on first use. Null is returned when the reply is empty, GetCMDStatus
                // rejects it, keyValues is null, or an exception is thrown and logged. In all of
                // those cases _Device keeps whatever it held before, apart from fields already
                // copied when the exception occurred.
                string cmdType = "SystemInfo";
                var result = Helper.TryExecutCMD(cmdType, "#SystemInfo");
                if (!string.IsNullOrEmpty(result))
                {
                    string[] status = null;
                    Dictionary<string, string> keyValues = null;
                    if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                    {
                        // An accepted status with a null dictionary leaves _Device untouched and
                        // still ends in null.
                        if (keyValues != null)
                        {
                            // The instance is created once and then reused, so repeated calls
                            // update the same object and never replace it.
                            if (_Device == null)
                            {
                                // Created as a DeviceConfig rather than a plain Device because the
                                // per-model readers later cast _Device to DeviceConfig and return
                                // it.
                                _Device = new DeviceConfig();
                            }
                            if (keyValues.ContainsKey("Type"))
                            {
                                // Splits Type on underscores and matches whole tokens with LINQ
                                // Contains, so token order does not matter. Example:
                                // "RD06_GSM_Transparent" gives the tokens RD06, GSM and
                                // Transparent, which set DeviceType RD06, HardwareType GSM and
                                // ProtocolType Transparent. Only '_' splits, so "WIFI/LAN" stays
                                // one token. A value such as "RD06-GSM" is a single token that
                                // matches nothing and gives DeviceType Unknown.
                                string[] hardwareType = keyValues["Type"].ToString().Split('_');
                                // RD06 is tested before RD07, so a Type holding both tokens is
                                // treated as RD06.
                                if (hardwareType.Contains("RD06"))
                                {
                                    _Device.DeviceType = Model.DeviceType.RD06;
                                }
                                else if (hardwareType.Contains("RD07"))
                                {
                                    _Device.DeviceType = Model.DeviceType.RD07;
                                }
                                else
                                {
                                    _Device.DeviceType = Model.DeviceType.Unknown;
                                }
                                // Hardware, module and protocol are set only for a known device
                                // type. If no hardware token matches, HardwareType becomes
                                // Unknown, and GetDeviceConfig and SetDeviceConfig end in Error.
                                if (_Device.DeviceType != Model.DeviceType.Unknown)
                                {
                                    // The hardware tokens GSM, 4G and WIFI/LAN map to HardwareType
                                    // GSM, LTE and WiFi; the LTE value is chosen by the token
                                    // "4G".
                                    if (hardwareType.Contains("GSM"))
                                    {
                                        _Device.HardwareType = HardwareType.GSM;
                                    }
                                    else if (hardwareType.Contains("4G"))
                                    {
                                        _Device.HardwareType = HardwareType.LTE;
                                    }
                                    else if (hardwareType.Contains("WIFI/LAN"))
                                    {
                                        _Device.HardwareType = HardwareType.WiFi;
                                    }
                                    else
                                    {
                                        _Device.HardwareType = HardwareType.Unknown;
                                    }
                                    // Only Wi-Fi hardware takes its module from the Type tokens.
                                    // When none of RM04, BW16 or ESP-07S is present, ModuleType
                                    // keeps its previous value.
                                    if (_Device.HardwareType == HardwareType.WiFi)
                                    {
                                        if (hardwareType.Contains("RM04"))
                                        {
                                            _Device.ModuleType = ModuleType.RM04;
                                        }
                                        else if (hardwareType.Contains("BW16"))
                                        {
                                            _Device.ModuleType = ModuleType.BW16;
                                        }
                                        else if (hardwareType.Contains("ESP-07S"))
                                        {
                                            _Device.ModuleType = ModuleType.ESP07;
                                        }
                                    }
                                    // ProtocolType is only ever set to Transparent here; without
                                    // that token the property keeps its prior value.
                                    if (hardwareType.Contains("Transparent"))
                                    {
                                        _Device.ProtocolType = ProtocolType.Transparent;
                                    }
                                }
                            }
                            // Read after Type, so a module named here overrides one taken from the
                            // Type tokens. Unlike the token test, this uses string Contains, so
                            // "ESP-07S" matches anywhere inside the value. It also applies
                            // whatever the hardware type is.
                            if (keyValues.ContainsKey("WIFI Type"))
                            {
                                string _type = keyValues["WIFI Type"].ToString();
                                if (_type.Contains("RM04"))
                                {
                                    _Device.ModuleType = Model.ModuleType.RM04;
                                }
                                else if (_type.Contains("BW16"))
                                {
                                    _Device.ModuleType = Model.ModuleType.BW16;
                                }
                                else if (_type.Contains("ESP-07S"))
                                {
                                    _Device.ModuleType = Model.ModuleType.ESP07;
                                }
                            }
                            if (keyValues.ContainsKey("Ver"))
                            {
                                // The Wi-Fi routines later parse FirmwareVersion with
                                // System.Version. A value like "3.18" compares numerically there,
                                // while a value that Version cannot parse makes those routines
                                // fail.
                                _Device.FirmwareVersion = keyValues["Ver"].ToString();
                            }
                            if (keyValues.ContainsKey("IMEI"))
                            {
                                // DeviceID is the value CheckEquipment compares later IMEI replies
                                // against to decide whether the same unit is still attached.
                                _Device.DeviceID = keyValues["IMEI"].ToString();
                            }
                            if (keyValues.ContainsKey("Password"))
                            {
                                // Only the exact text "Enable" counts as locked; any other value,
                                // including a different letter case, gives false.
                                _Device.IsLocked = keyValues["Password"].ToString() == "Enable" ? true : false;
                            }
                            if (keyValues.ContainsKey("Mode"))
                            {
                                // Sleep, Configuration and OTA are matched exactly. Every other
                                // Mode text, including an empty one, becomes Working.
                                if (keyValues["Mode"].ToString() == "Sleep")
                                {
                                    _Device.Mode = DeviceMode.Sleep;
                                }
                                else if (keyValues["Mode"].ToString() == "Configuration")
                                {
                                    _Device.Mode = DeviceMode.Configuration;
                                }
                                else if (keyValues["Mode"].ToString() == "OTA")
                                {
                                    _Device.Mode = DeviceMode.OTA;
                                }
                                else
                                {
                                    _Device.Mode = DeviceMode.Working;
                                }
                            }
                            if (keyValues.ContainsKey("Debugging"))
                            {
                                // Uses the same exact "Enable" test as Password. While the device
                                // reports Debugging as Enable, CheckEquipment refuses every
                                // configuration read and write.
                                _Device.Debugging = keyValues["Debugging"].ToString() == "Enable" ? true : false;
                            }
                            // Returns the cached instance itself, so changes the caller makes to
                            // the result also change _Device.
                            return _Device;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logUtil.Error(MethodBase.GetCurrentMethod().Name, ex.Message);
            }
            return null;
        }

        /// <summary>
        /// 验证密码
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        public bool VerifyPassword(string password)
        {
            try
            {
                string cmdType = "Password";
                // Sends "#Password," followed by the given text and returns true only for a
                // non-empty reply that GetCMDStatus accepts. Exceptions are logged and give false.
                // The text goes in as is, so a password containing a comma adds an extra field to
                // the command.
                var result = Helper.TryExecutCMD(cmdType, string.Format("#Password,{0}", password));
                if (!string.IsNullOrEmpty(result))
                {
                    string[] status = null;
                    Dictionary<string, string> keyValues = null;
                    if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                _logUtil.Error(MethodBase.GetCurrentMethod().Name, ex.Message);
            }
            return false;
        }

        public void CMD(string cmd)
        {
            try
            {
                // Sends the raw text with an empty command type and discards the returned reply.
                // Exceptions are logged and not rethrown, so the caller cannot tell a failed send
                // from a good one.
                Helper.ExecutCMD("", cmd, false);
            }
            catch (Exception ex)
            {
                _logUtil.Error(MethodBase.GetCurrentMethod().Name, ex.Message);
            }
        }
        /// <summary>
        /// 清除Flash
        /// </summary>
        /// <returns></returns>
        public bool ClearFlash()
        {
            try
            {
                string cmdType = "CMD";
                // Builds the command from Password and a fixed field, and sends it through
                // ExecutLongCMD with 60 * 1000 = 60000 as the extra argument. An accepted reply is
                // followed by a 30 * 1000 ms, that is 30-second, block before true is returned;
                // failures return false without that wait.
                var result = Helper.ExecutLongCMD(cmdType, string.Format("*{0},500#", Password), 60 * 1000);
                if (!string.IsNullOrEmpty(result))
                {
                    string[] status = null;
                    Dictionary<string, string> keyValues = null;
                    if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                    {
                        Thread.Sleep(30 * 1000);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                _logUtil.Error(MethodBase.GetCurrentMethod().Name, ex.Message);
            }
            return false;
        }
        /// <summary>
        /// 重置设备
        /// </summary>
        /// <returns></returns>
        public bool Reset()
        {
            try
            {
                string cmdType = "CMD";
                // Same flow as ClearFlash with two fixed fields after the password. An accepted
                // reply is again followed by a 30-second block before true is returned.
                var result = Helper.ExecutLongCMD(cmdType, string.Format("*{0},990,099#", Password), 60 * 1000);
                if (!string.IsNullOrEmpty(result))
                {
                    string[] status = null;
                    Dictionary<string, string> keyValues = null;
                    if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                    {
                        Thread.Sleep(30 * 1000);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                _logUtil.Error(MethodBase.GetCurrentMethod().Name, ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Sends "#DU" through CMD and reads no reply. CMD catches and logs its own exceptions, so
        /// this method returns true as soon as CMD returns.
        /// </summary>
        public bool Dfu()
        {
            try
            {
                CMD("#DU");
                return true;
            }
            catch (Exception ex)
            {
                _logUtil.Error(MethodBase.GetCurrentMethod().Name, ex.Message);
            }
            return false;
        }
        #region  获取设备配置信息
        /// <summary>
        /// Gate for both configuration entry points. It fails when no device has been read, when
        /// the device type is Unknown, when the SystemInfo reply is empty or rejected, when a
        /// stored non-blank DeviceID differs from the reported IMEI, or when Debugging is Enable.
        /// Exceptions are logged and leave the result false. It never writes to _Device.
        /// </summary>
        private bool CheckEquipment()
        {
            // An unrecognised model fails here, so GetDeviceConfig and SetDeviceConfig report
            // UserReplacementDevice for it before any model routine runs.
            if (_Device == null || _Device.DeviceType == Model.DeviceType.Unknown)
            {
                return false;
            }
            bool isSuccess = false;
            try
            {
                string cmdType = "SystemInfo";
                // SystemInfo is queried again on every configuration call, so a unit swapped since
                // GetDeviceBaseInfo is noticed.
                var result = Helper.TryExecutCMD(cmdType, "#SystemInfo");
                if (!string.IsNullOrEmpty(result))
                {
                    string[] status = null;
                    Dictionary<string, string> keyValues = null;
                    // The null check guards the dictionary lookups that follow.
                    if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues) && keyValues != null)
                    {
                        if (keyValues.ContainsKey("IMEI"))
                        {
                            string _IMEI = keyValues["IMEI"].ToString();
                            // A reply without an IMEI key, or a blank stored DeviceID, skips the
                            // identity test. Example: stored "A" and reported "B" fail; stored
                            // blank and reported "B" pass.
                            if (!string.IsNullOrWhiteSpace(_Device.DeviceID) && _Device.DeviceID != _IMEI)
                            {
                                return false;
                            }
                        }
                        // Debugging set to Enable blocks configuration access even when the IMEI
                        // matches.
                        if (keyValues.ContainsKey("Debugging") && keyValues["Debugging"].ToString() == "Enable")
                        {
                            return false;
                        }
                        isSuccess = true;
                    }
                }
            }
            catch (Exception ex)
            {
                _logUtil.Error(MethodBase.GetCurrentMethod().Name, ex.Message);
            }
            return isSuccess;
        }

        /// <summary>
        /// 获取设备配置
        /// </summary>
        /// <param name="deviceConfig"></param>
        /// <returns></returns>
        public ErrorCode GetDeviceConfig(out DeviceConfig deviceConfig)
        {
            // Cleared first, so every early return hands back null.
            deviceConfig = null;
            if (_Device == null)
            {
                // _Device is still null, which stays so until GetDeviceBaseInfo receives an
                // accepted SystemInfo reply carrying key values.
                return ErrorCode.NoConnection;
            }
            // Every CheckEquipment failure, whether a different IMEI, debugging enabled, an
            // Unknown device type or simply no reply, is reported as UserReplacementDevice.
            if (!CheckEquipment())
            {
                return ErrorCode.UserReplacementDevice;
            }
            // Dispatches on the cached type pair. The RD07 routines delegate to the RD06 ones, so
            // the six combinations run three distinct readers: GSM, LTE and Wi-Fi. A hardware type
            // outside these three leaves deviceConfig null.
            if (_Device.DeviceType == Model.DeviceType.RD06)
            {
                if (_Device.HardwareType == HardwareType.GSM)
                {
                    deviceConfig = GetDeviceConfig_RD06();
                }
                else if (_Device.HardwareType == HardwareType.LTE)
                {
                    deviceConfig = GetDeviceConfig_RD064G();
                }
                else if (_Device.HardwareType == HardwareType.WiFi)
                {
                    deviceConfig = GetDeviceConfig_RD06WiFi();
                }
            }
            else if (_Device.DeviceType == Model.DeviceType.RD07)
            {
                if (_Device.HardwareType == HardwareType.GSM)
                {
                    deviceConfig = GetDeviceConfig_RD07();
                }
                else if (_Device.HardwareType == HardwareType.LTE)
                {
                    deviceConfig = GetDeviceConfig_RD074G();
                }
                else if (_Device.HardwareType == HardwareType.WiFi)
                {
                    deviceConfig = GetDeviceConfig_RD07WiFi();
                }
            }
            // A null result, from an unmatched hardware type or any failed step inside the reader,
            // becomes Error.
            if (deviceConfig != null)
            {
                return ErrorCode.OK;
            }
            return ErrorCode.Error;
        }
        #endregion

        #region 修改设备配置
        /// <summary>
        /// 修改设备配置
        /// </summary>
        /// <param name="deviceConfig"></param>
        /// <returns></returns>
        public ErrorCode SetDeviceConfig(DeviceConfig deviceConfig, bool isQuick)
        {
            // Uses the same guards and the same error mapping as GetDeviceConfig. isQuick is
            // passed straight to the model routine; in quick mode those routines send only the
            // network settings, with no save command and no tags.
            if (_Device == null)
            {
                return ErrorCode.NoConnection;
            }
            if (!CheckEquipment())
            {
                return ErrorCode.UserReplacementDevice;
            }
            var isSuccess = false;
            // isSuccess stays false for an unmatched hardware type, which then returns Error.
            if (_Device.DeviceType == Model.DeviceType.RD06)
            {
                if (_Device.HardwareType == HardwareType.GSM)
                {
                    isSuccess = SetDeviceConfig_RD06(deviceConfig, isQuick);
                }
                else if (_Device.HardwareType == HardwareType.LTE)
                {
                    isSuccess = SetDeviceConfig_RD064G(deviceConfig, isQuick);
                }
                else if (_Device.HardwareType == HardwareType.WiFi)
                {
                    isSuccess = SetDeviceConfig_RD06WiFi(deviceConfig, isQuick);
                }
            }
            else if (_Device.DeviceType == Model.DeviceType.RD07)
            {
                if (_Device.HardwareType == HardwareType.GSM)
                {
                    isSuccess = SetDeviceConfig_RD07(deviceConfig, isQuick);
                }
                else if (_Device.HardwareType == HardwareType.LTE)
                {
                    isSuccess = SetDeviceConfig_RD074G(deviceConfig, isQuick);
                }
                else if (_Device.HardwareType == HardwareType.WiFi)
                {
                    isSuccess = SetDeviceConfig_RD07WiFi(deviceConfig, isQuick);
                }
            }
            if (isSuccess)
            {
                return ErrorCode.OK;
            }
            return ErrorCode.Error;
        }
        #endregion

        #region RD06 GSM
        /// <summary>
        /// 获取设备配置 RD06 GSM
        /// </summary>
        /// <returns></returns>
        public DeviceConfig GetDeviceConfig_RD06()
        {
            if (_Device == null)
            {
                return null;
            }
            try
            {
                // The cast succeeds because _Device is only ever created as DeviceConfig. Values
                // read are written onto the cached object itself, so the returned config and
                // _Device are the same instance. Fields the device does not report keep their
                // earlier values.
                DeviceConfig deviceConfig = (DeviceConfig)_Device;
                bool isSuccess = false;
                //APN
                {
                    // Every block below follows one pattern. Send "#D5" plus a code, for example
                    // string.Format("#D5{0}", "011") gives "#D5011". Require a non-empty reply
                    // that GetCMDStatus accepts, copy the keys present, then sleep WaitTime. The
                    // first failing block makes the whole method return null, and values already
                    // copied stay on _Device.
                    isSuccess = false;
                    string cmdType = "CMD";
                    var result = Helper.TryExecutCMD(cmdType, string.Format("#D5{0}", "011"));
                    if (!string.IsNullOrEmpty(result))
                    {
                        string[] status = null;
                        Dictionary<string, string> keyValues = null;
                        // Only keys present in the reply are copied; an absent key keeps its
                        // previous value instead of being cleared.
                        if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                        {
                            if (keyValues.ContainsKey("APNnumber"))
                            {
                                deviceConfig.APN = keyValues["APNnumber"].ToString();
                            }
                            if (keyValues.ContainsKey("Username"))
                            {
                                deviceConfig.APNName = keyValues["Username"].ToString();
                            }
                            if (keyValues.ContainsKey("Password"))
                            {
                                deviceConfig.APNPassword = keyValues["Password"].ToString();
                            }
                            isSuccess = true;
                        }
                    }
                    if (!isSuccess)
                    {
                        return null;
                    }
                    Thread.Sleep(WaitTime);
                }
                //服务器数据
                {
                    isSuccess = false;
                    string cmdType = "CMD";
                    var result = Helper.TryExecutCMD(cmdType, string.Format("#D5{0}", "015"));
                    if (!string.IsNullOrEmpty(result))
                    {
                        string[] status = null;
                        Dictionary<string, string> keyValues = null;
                        if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                        {
                            if (keyValues.ContainsKey("IP/Domain Name"))
                            {
                                deviceConfig.IP = keyValues["IP/Domain Name"].ToString();
                            }
                            // Number parsing has its own try block. A Port that does not parse
                            // therefore leaves the old Port while the step still succeeds.
                            // Example: "8080" gives 8080, while an empty or textual value raises
                            // FormatException here, which is ignored.
                            try
                            {
                                if (keyValues.ContainsKey("Port"))
                                {
                                    deviceConfig.Port = Convert.ToInt32(keyValues["Port"].ToString());
                                }
                            }
                            catch (Exception) { }
                            isSuccess = true;
                        }
                    }
                    if (!isSuccess)
                    {
                        return null;
                    }
                    Thread.Sleep(WaitTime);
                }
                //数据包类型
                {
                    isSuccess = false;
                    string cmdType = "CMD";
                    var result = Helper.TryExecutCMD(cmdType, string.Format("#D5{0}", "018"));
                    if (!string.IsNullOrEmpty(result))
                    {
                        string[] status = null;
                        Dictionary<string, string> keyValues = null;
                        if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                        {
                            try
                            {
                                if (keyValues.ContainsKey("timeinterval"))
                                {
                                    // timeinterval feeds Interval, which the writer sends back
                                    // with code 018.
                                    deviceConfig.Interval = Convert.ToInt32(keyValues["timeinterval"].ToString());
                                }
                            }
                            catch (Exception) { }
                            isSuccess = true;
                        }
                    }
                    if (!isSuccess)
                    {
                        return null;
                    }
                    Thread.Sleep(WaitTime);
                }
                //数据包类型
                {
                    isSuccess = false;
                    string cmdType = "CMD";
                    var result = Helper.TryExecutCMD(cmdType, string.Format("#D5{0}", "019"));
                    if (!string.IsNullOrEmpty(result))
                    {
                        string[] status = null;
                        Dictionary<string, string> keyValues = null;
                        if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                        {
                            try
                            {
                                if (keyValues.ContainsKey("TCP"))
                                {
                                    // The TCP key is stored as an integer in TcpUdp and written
                                    // back unchanged with code 019.
                                    deviceConfig.TcpUdp = Convert.ToInt32(keyValues["TCP"].ToString());
                                }
                            }
                            catch (Exception) { }
                            isSuccess = true;
                        }
                    }
                    if (!isSuccess)
                    {
                        return null;
                    }
                    Thread.Sleep(WaitTime);
                }
                //RS232参数
                {
                    isSuccess = false;
                    string cmdType = "CMD";
                    var result = Helper.TryExecutCMD(cmdType, string.Format("#D5{0}", "040"));
                    if (!string.IsNullOrEmpty(result))
                    {
                        string[] status = null;
                        Dictionary<string, string> keyValues = null;
                        if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                        {
                            // The four serial values share one try block, so a failure on one key
                            // skips the keys after it. Example: an unparsable StopBits leaves
                            // Parity unread, while BaudRate and WordLength are already set.
                            try
                            {
                                if (keyValues.ContainsKey("BaudRate"))
                                {
                                    deviceConfig.BandRate = Convert.ToInt32(keyValues["BaudRate"].ToString());
                                }
                                if (keyValues.ContainsKey("WordLength"))
                                {
                                    deviceConfig.DataBits = Convert.ToInt32(keyValues["WordLength"].ToString());
                                }
                                if (keyValues.ContainsKey("StopBits"))
                                {
                                    deviceConfig.NumberOfStopBits = Convert.ToInt32(keyValues["StopBits"].ToString());
                                }
                                if (keyValues.ContainsKey("Parity"))
                                {
                                    deviceConfig.Paritybit = Convert.ToInt32(keyValues["Parity"].ToString());
                                }
                            }
                            catch (Exception) { }
                            isSuccess = true;
                        }
                    }
                    if (!isSuccess)
                    {
                        return null;
                    }
                    Thread.Sleep(WaitTime);
                }
                //RS485模式
                {
                    isSuccess = false;
                    string cmdType = "CMD";
                    var result = Helper.TryExecutCMD(cmdType, string.Format("#D5{0}", "041"));
                    if (!string.IsNullOrEmpty(result))
                    {
                        string[] status = null;
                        Dictionary<string, string> keyValues = null;
                        if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                        {
                            try
                            {
                                if (keyValues.ContainsKey("state"))
                                {
                                    // The state value becomes RS485_WorkingMode as an integer and
                                    // is sent back with code 041.
                                    deviceConfig.RS485_WorkingMode = Convert.ToInt32(keyValues["state"].ToString());
                                }
                            }
                            catch (Exception) { }
                            isSuccess = true;
                        }
                    }
                    if (!isSuccess)
                    {
                        return null;
                    }
                    Thread.Sleep(WaitTime);
                }
                //RS485地址
                {
                    isSuccess = false;
                    string cmdType = "CMD";
                    var result = Helper.TryExecutCMD(cmdType, string.Format("#D5{0}", "042"));
                    if (!string.IsNullOrEmpty(result))
                    {
                        string[] status = null;
                        Dictionary<string, string> keyValues = null;
                        if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                        {
                            if (keyValues.ContainsKey("Add"))
                            {
                                // The address stays text, so leading zeros such as in "05"
                                // survive; the writer pads it back to at least two characters.
                                deviceConfig.RS485_Address = keyValues["Add"].ToString();
                            }
                            isSuccess = true;
                        }
                    }
                    if (!isSuccess)
                    {
                        return null;
                    }
                    Thread.Sleep(WaitTime);
                }
                //数据重读间隔
                {
                    isSuccess = false;
                    string cmdType = "CMD";
                    var result = Helper.TryExecutCMD(cmdType, string.Format("#D5{0}", "043"));
                    if (!string.IsNullOrEmpty(result))
                    {
                        string[] status = null;
                        Dictionary<string, string> keyValues = null;
                        if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                        {
                            try
                            {
                                if (keyValues.ContainsKey("time"))
                                {
                                    // This block and the next both read a key named time, but each
                                    // reads it from its own reply, so the two values do not
                                    // collide.
                                    deviceConfig.RereadTime = Convert.ToInt32(keyValues["time"].ToString());
                                }
                            }
                            catch (Exception) { }
                            isSuccess = true;
                        }
                    }
                    if (!isSuccess)
                    {
                        return null;
                    }
                    Thread.Sleep(WaitTime);
                }
                //标签存活时间
                {
                    isSuccess = false;
                    string cmdType = "CMD";
                    var result = Helper.TryExecutCMD(cmdType, string.Format("#D5{0}", "044"));
                    if (!string.IsNullOrEmpty(result))
                    {
                        string[] status = null;
                        Dictionary<string, string> keyValues = null;
                        if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                        {
                            try
                            {
                                if (keyValues.ContainsKey("time"))
                                {
                                    deviceConfig.TagAliveTime = Convert.ToInt32(keyValues["time"].ToString());
                                }
                            }
                            catch (Exception) { }
                            isSuccess = true;
                        }
                    }
                    if (!isSuccess)
                    {
                        return null;
                    }
                    Thread.Sleep(WaitTime);
                }
                //HTTPS 打开/关闭标志
                {
                    isSuccess = false;
                    string cmdType = "CMD";
                    var result = Helper.TryExecutCMD(cmdType, string.Format("#D5{0}", "200"));
                    if (!string.IsNullOrEmpty(result))
                    {
                        string[] status = null;
                        Dictionary<string, string> keyValues = null;
                        if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                        {
                            if (keyValues.ContainsKey("state"))
                            {
                                // Only the exact text "01" means enabled; "1" or any other value
                                // gives false. The writer sends 1 or 0, not 01.
                                deviceConfig.IsHttp = keyValues["state"].ToString() == "01" ? true : false;
                            }
                            isSuccess = true;
                        }
                    }
                    if (!isSuccess)
                    {
                        return null;
                    }
                    Thread.Sleep(WaitTime);
                }
                //代理服务器
                {
                    isSuccess = false;
                    string cmdType = "CMD";
                    var result = Helper.TryExecutCMD(cmdType, string.Format("#D5{0}", "201"));
                    if (!string.IsNullOrEmpty(result))
                    {
                        string[] status = null;
                        Dictionary<string, string> keyValues = null;
                        if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                        {
                            // The proxy IP and port are copied only when state is "01". Otherwise
                            // ProxyIP and ProxyPort are left as the shared object held them.
                            if (keyValues.ContainsKey("state") && keyValues["state"].ToString() == "01")
                            {
                                if (keyValues.ContainsKey("IP/Domain Name"))
                                {
                                    deviceConfig.ProxyIP = keyValues["IP/Domain Name"].ToString();
                                }
                                try
                                {
                                    if (keyValues.ContainsKey("Port"))
                                    {
                                        deviceConfig.ProxyPort = Convert.ToInt32(keyValues["Port"].ToString());
                                    }
                                }
                                catch (Exception) { }
                            }
                            isSuccess = true;
                        }
                    }
                    if (!isSuccess)
                    {
                        return null;
                    }
                    Thread.Sleep(WaitTime);
                }
                //标签列表
                {
                    isSuccess = false;
                    string cmdType = "CMD";
                    var result = Helper.TryExecutCMD(cmdType, string.Format("#D5{0}", "147"));
                    if (!string.IsNullOrEmpty(result))
                    {
                        string[] status = null;
                        Dictionary<string, string> keyValues = null;
                        if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                        {
                            // A fresh list is built on every call, so tags from an earlier read
                            // are replaced, not merged.
                            List<TAG> tagList = new List<TAG>();
                            try
                            {
                                // Tags are parsed from the raw reply text, not from keyValues,
                                // because the reply holds one row per tag. Full-width colons are
                                // first turned into ASCII ones. Splitting on the characters of
                                // Environment.NewLine cuts at each CR and each LF, so a CRLF pair
                                // leaves empty entries, which the IsNullOrEmpty test skips.
                                string[] tags = result.Replace("：", ":").Split(Environment.NewLine.ToArray());
                                foreach (var tag in tags)
                                {
                                    // Rows without a colon, such as headers or blank separators,
                                    // are skipped.
                                    if (!string.IsNullOrEmpty(tag) && tag.Contains(":"))
                                    {
                                        int _index = tag.IndexOf(":");
                                        // A row qualifies when the text before its first colon,
                                        // trimmed, reads Type in any letter case.
                                        if (_index > 0 && tag.Substring(0, _index).Trim().ToUpper() == "Type".ToUpper())
                                        {
                                            try
                                            {
                                                TAG _TAG = new TAG();
                                                // IDs run 1, 2, 3 in the order rows are accepted, so
                                                // a skipped row leaves no gap.
                                                _TAG.ID = tagList.Count + 1;
                                                // Takes fixed-width slices after each label.
                                                // Example: "Type:01 Channel:02 Tag ID:ABCD1234"
                                                // gives Type 1 from "01", Channel "02", and TagID
                                                // "ABCD1234", the 8 characters after "Tag ID:". A
                                                // row too short for a slice, or a Type that does not
                                                // parse, throws and is dropped by the inner catch.
                                                _TAG.Type = Convert.ToInt32(tag.Substring(tag.IndexOf("Type:") + 5, 2).Trim());
                                                _TAG.Channel = tag.Substring(tag.IndexOf("Channel:") + 8, 2).Trim();
                                                _TAG.TagID = tag.Substring(tag.IndexOf("Tag ID:") + 7, 8).Trim();
                                                tagList.Add(_TAG);
                                            }
                                            catch (Exception) { }
                                        }
                                    }
                                }
                            }
                            catch (Exception) { }
                            // An empty result is stored as null rather than as an empty list; the
                            // writers add no tags in either case.
                            if (tagList.Count > 0)
                            {
                                deviceConfig.TagList = tagList;
                            }
                            else
                            {
                                deviceConfig.TagList = null;
                            }
                            isSuccess = true;
                        }
                    }
                    if (!isSuccess)
                    {
                        return null;
                    }
                    // The last block waits 3000 ms instead of WaitTime. Counting sleeps alone, a
                    // full GSM read takes at least 11 × 1000 + 3000 = 14000 ms.
                    Thread.Sleep(3000);
                }

                return deviceConfig;
            }
            catch (Exception ex) { _logUtil.Error(MethodBase.GetCurrentMethod().Name, ex.Message); }
            // Reached after a logged exception; the fields copied before the failure remain on
            // _Device.
            return null;
        }
        /// <summary>
        /// 设置设备配置 RD06 GSM
        /// </summary>
        /// <param name="deviceConfig"></param>
        /// <returns></returns>
        public bool SetDeviceConfig_RD06(DeviceConfig deviceConfig, bool isQuick)
        {
            // Returns false before sending anything if _Device is null. deviceConfig is not
            // checked; a null argument throws into the catch below and gives false.
            if (_Device == null)
            {
                return false;
            }
            try
            {
                // Quick mode sends only the APN, user name and password with code 011, as
                // "*<Password>,011,<APN>,<APNName>,<APNPassword>#", waits WaitTime and returns. It
                // sends no other setting, no save command and no tags.
                if (isQuick)
                {
                    bool isSuccess = false;
                    string cmdType = "CMD";
                    var result = Helper.TryExecutCMD(cmdType, string.Format("*{0},011,{1},{2},{3}#", Password,
                       deviceConfig.APN, deviceConfig.APNName, deviceConfig.APNPassword));
                    if (!string.IsNullOrEmpty(result))
                    {
                        string[] status = null;
                        Dictionary<string, string> keyValues = null;
                        if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                        {
                            isSuccess = true;
                        }
                    }
                    if (!isSuccess)
                    {
                        return false;
                    }
                    Thread.Sleep(WaitTime);
                }
                else
                {
                    // Full mode sends every setting, then the save command, then the tags. Each
                    // block returns false at the first empty or rejected reply, and the settings
                    // sent before that point stay on the device. string.Format renders a null
                    // argument as empty text, so a null string property becomes an empty field
                    // between commas.
                    bool isSuccess = false;
                    //APN
                    {
                        isSuccess = false;
                        string cmdType = "CMD";
                        // The full APN command adds APNType and APNAuthType. GetDeviceConfig_RD06
                        // does not read these two, so they carry whatever the object currently
                        // holds.
                        var result = Helper.TryExecutCMD(cmdType, string.Format("*{0},011,{1},{2},{3},{4},{5}#", Password,
                          deviceConfig.APN, deviceConfig.APNName, deviceConfig.APNPassword, deviceConfig.APNType, deviceConfig.APNAuthType));
                        if (!string.IsNullOrEmpty(result))
                        {
                            string[] status = null;
                            Dictionary<string, string> keyValues = null;
                            if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                            {
                                isSuccess = true;
                            }
                        }
                        if (!isSuccess)
                        {
                            return false;
                        }
                        Thread.Sleep(WaitTime);
                    }
                    //服务器数据
                    {
                        isSuccess = false;
                        string cmdType = "CMD";
                        string result;
                        // The first field after 015 tells the device how to read the address. It
                        // is 0 when IP is a dotted quad whose four parts each lie between 0 and
                        // 255, and 1 otherwise. A host name, an empty IP or a quad with a part
                        // such as 256 all send 1; an empty IP also gives an empty address field.
                        if (!string.IsNullOrEmpty(deviceConfig.IP) && System.Text.RegularExpressions.Regex.IsMatch(deviceConfig.IP, @"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$"))
                        {
                            result = Helper.TryExecutCMD(cmdType, string.Format("*{0},015,{1},{2},{3}#", Password,
                         0, deviceConfig.IP, deviceConfig.Port));
                        }
                        else
                        {
                            result = Helper.TryExecutCMD(cmdType, string.Format("*{0},015,{1},{2},{3}#", Password,
                         1, deviceConfig.IP, deviceConfig.Port));
                        }
                        if (!string.IsNullOrEmpty(result))
                        {
                            string[] status = null;
                            Dictionary<string, string> keyValues = null;
                            if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                            {
                                isSuccess = true;
                            }
                        }
                        if (!isSuccess)
                        {
                            return false;
                        }
                        Thread.Sleep(WaitTime);
                    }
                    //数据类型 心跳
                    {
                        isSuccess = false;
                        string cmdType = "CMD";
                        // Interval goes out as a plain integer; for example, 60 gives
                        // "*<Password>,018,60#".
                        var result = Helper.TryExecutCMD(cmdType, string.Format("*{0},018,{1}#", Password,
                         deviceConfig.Interval));
                        if (!string.IsNullOrEmpty(result))
                        {
                            string[] status = null;
                            Dictionary<string, string> keyValues = null;
                            if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                            {
                                isSuccess = true;
                            }
                        }
                        if (!isSuccess)
                        {
                            return false;
                        }
                        Thread.Sleep(WaitTime);
                    }
                    //数据类型
                    {
                        isSuccess = false;
                        string cmdType = "CMD";
                        // TcpUdp goes out as the same integer the reader took from the TCP key.
                        var result = Helper.TryExecutCMD(cmdType, string.Format("*{0},019,{1}#", Password,
                       deviceConfig.TcpUdp));
                        if (!string.IsNullOrEmpty(result))
                        {
                            string[] status = null;
                            Dictionary<string, string> keyValues = null;
                            if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                            {
                                isSuccess = true;
                            }
                        }
                        if (!isSuccess)
                        {
                            return false;
                        }
                        Thread.Sleep(WaitTime);
                    }
                    //RS232参数
                    {
                        isSuccess = false;
                        string cmdType = "CMD";
                        // Fields go in the order baud rate, data bits, stop bits, parity, the same
                        // order the reader takes from BaudRate, WordLength, StopBits and Parity.
                        var result = Helper.TryExecutCMD(cmdType, string.Format("*{0},040,{1},{2},{3},{4}#", Password,
                        deviceConfig.BandRate, deviceConfig.DataBits, deviceConfig.NumberOfStopBits, deviceConfig.Paritybit));
                        if (!string.IsNullOrEmpty(result))
                        {
                            string[] status = null;
                            Dictionary<string, string> keyValues = null;
                            if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                            {
                                isSuccess = true;
                            }
                        }
                        if (!isSuccess)
                        {
                            return false;
                        }
                        Thread.Sleep(WaitTime);
                    }
                    //RS485模式
                    {
                        isSuccess = false;
                        string cmdType = "CMD";
                        // RS485_WorkingMode is sent as the integer the reader took from the state
                        // key.
                        var result = Helper.TryExecutCMD(cmdType, string.Format("*{0},041,{1}#", Password,
                      deviceConfig.RS485_WorkingMode));
                        if (!string.IsNullOrEmpty(result))
                        {
                            string[] status = null;
                            Dictionary<string, string> keyValues = null;
                            if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                            {
                                isSuccess = true;
                            }
                        }
                        if (!isSuccess)
                        {
                            return false;
                        }
                        Thread.Sleep(WaitTime);
                    }
                    //RS485地址
                    {
                        isSuccess = false;
                        string cmdType = "CMD";
                        // PadLeft makes the address at least two characters long: "5" becomes
                        // "05", while "12" and "123" are unchanged. A null RS485_Address throws
                        // here, and the outer catch turns that into false.
                        var result = Helper.TryExecutCMD(cmdType, string.Format("*{0},042,{1}#", Password,
                      deviceConfig.RS485_Address.PadLeft(2, '0')));
                        if (!string.IsNullOrEmpty(result))
                        {
                            string[] status = null;
                            Dictionary<string, string> keyValues = null;
                            if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                            {
                                isSuccess = true;
                            }
                        }
                        if (!isSuccess)
                        {
                            return false;
                        }
                        Thread.Sleep(WaitTime);
                    }
                    //数据重读间隔
                    {
                        isSuccess = false;
                        string cmdType = "CMD";
                        // RereadTime goes out with code 043, the block from which the reader took
                        // the first time key.
                        var result = Helper.TryExecutCMD(cmdType, string.Format("*{0},043,{1}#", Password,
                      deviceConfig.RereadTime));
                        if (!string.IsNullOrEmpty(result))
                        {
                            string[] status = null;
                            Dictionary<string, string> keyValues = null;
                            if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                            {
                                isSuccess = true;
                            }
                        }
                        if (!isSuccess)
                        {
                            return false;
                        }
                        Thread.Sleep(WaitTime);
                    }
                    //标签存活时间
                    {
                        isSuccess = false;
                        string cmdType = "CMD";
                        // TagAliveTime goes out with code 044, matching the second time key on the
                        // read side.
                        var result = Helper.TryExecutCMD(cmdType, string.Format("*{0},044,{1}#", Password,
                      deviceConfig.TagAliveTime));
                        if (!string.IsNullOrEmpty(result))
                        {
                            string[] status = null;
                            Dictionary<string, string> keyValues = null;
                            if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                            {
                                isSuccess = true;
                            }
                        }
                        if (!isSuccess)
                        {
                            return false;
                        }
                        Thread.Sleep(WaitTime);
                    }
                    //HTTPS 打开/关闭标志
                    {
                        isSuccess = false;
                        string cmdType = "CMD";
                        // IsHttp is sent as 1 or 0.
                        var result = Helper.TryExecutCMD(cmdType, string.Format("*{0},200,{1}#", Password,
                          deviceConfig.IsHttp ? 1 : 0));
                        if (!string.IsNullOrEmpty(result))
                        {
                            string[] status = null;
                            Dictionary<string, string> keyValues = null;
                            if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                            {
                                isSuccess = true;
                            }
                        }
                        if (!isSuccess)
                        {
                            return false;
                        }
                        Thread.Sleep(WaitTime);
                    }
                    //代理服务器
                    {
                        isSuccess = false;
                        string cmdType = "CMD";
                        // The enable flag is 1 when ProxyIP is non-empty and 0 otherwise; with 0,
                        // an empty IP field and the current ProxyPort are still sent.
                        var result = Helper.TryExecutCMD(cmdType, string.Format("*{0},201,{1},{2},{3}#", Password,
                         !(string.IsNullOrEmpty(deviceConfig.ProxyIP)) ? 1 : 0, deviceConfig.ProxyIP, deviceConfig.ProxyPort));
                        if (!string.IsNullOrEmpty(result))
                        {
                            string[] status = null;
                            Dictionary<string, string> keyValues = null;
                            if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                            {
                                isSuccess = true;
                            }
                        }
                        if (!isSuccess)
                        {
                            return false;
                        }
                        Thread.Sleep(WaitTime);
                    }
                    //保存配置
                    {
                        isSuccess = false;
                        string cmdType = "CMD";
                        // The save command is sent only after every setting has been accepted, and
                        // it is followed by 3000 ms instead of WaitTime.
                        var result = Helper.TryExecutCMD(cmdType, string.Format("*{0},146,1#", Password));
                        if (!string.IsNullOrEmpty(result))
                        {
                            string[] status = null;
                            Dictionary<string, string> keyValues = null;
                            if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                            {
                                isSuccess = true;
                            }
                        }
                        if (!isSuccess)
                        {
                            return false;
                        }
                        Thread.Sleep(3000);
                    }
                    //添加标签
                    {
                        // Tags are added after the save command, so a failing tag makes the method
                        // return false even though the settings were already sent and the save was
                        // accepted. isSuccess starts true, so a null or empty TagList passes
                        // straight through.
                        isSuccess = true;
                        string cmdType = "CMD";
                        if (deviceConfig.TagList != null && deviceConfig.TagList.Count > 0)
                        {
                            foreach (var item in deviceConfig.TagList)
                            {
                                var isSuccessItem = false;
                                // Each tag gets up to three attempts, and the loop stops at the
                                // first accepted reply. Whatever the outcome, 3000 ms pass after
                                // each tag. A tag that fails all three attempts ends the loop, so
                                // later tags are never sent. Example: two tags accepted at once
                                // cost 2 × 3000 ms, plus WaitTime after the loop.
                                for (int i = 0; i < 3; i++)
                                {
                                    // Type is an integer, so a tag read with Type "01" goes out as
                                    // "*<Password>,144,1,02,ABCD1234#" for Channel "02" and TagID
                                    // "ABCD1234".
                                    var result = Helper.ExecutCMD(cmdType, string.Format("*{0},144,{1},{2},{3}#", Password,
                                     item.Type, item.Channel, item.TagID), true);
                                    if (!string.IsNullOrEmpty(result))
                                    {
                                        string[] status = null;
                                        Dictionary<string, string> keyValues = null;
                                        if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                                        {
                                            isSuccessItem = true;
                                            break;
                                        }
                                    }
                                }
                                Thread.Sleep(3000);
                                if (!isSuccessItem)
                                {
                                    isSuccess = false;
                                    break;
                                }
                            }
                        }
                        if (!isSuccess)
                        {
                            return false;
                        }
                        Thread.Sleep(WaitTime);
                    }
                }
                // Reached only when every step of the chosen mode succeeded. With no tags, full
                // mode sleeps 11 × 1000 + 3000 + 1000 = 15000 ms in total.
                return true;
            }
            catch (Exception) { }
            // Exceptions in this method are neither logged nor rethrown; they show up only as
            // false.
            return false;
        }
        #endregion

        #region RD06 LTE
        /// <summary>
        /// Reader for RD06 LTE hardware, also used for RD07 LTE. It has the same block sequence and
        /// codes as GetDeviceConfig_RD06 and returns the same shared _Device instance. It differs
        /// only in the APN block, which also reads APN Type and Auth Type, and in the Port check.
        /// </summary>
        public DeviceConfig GetDeviceConfig_RD064G()
        {
            if (_Device == null)
            {
                return null;
            }
            try
            {
                DeviceConfig deviceConfig = (DeviceConfig)_Device;
                bool isSuccess = false;
                //APN
                {
                    isSuccess = false;
                    string cmdType = "CMD";
                    // The APN query uses the same code 011 as the GSM reader; the LTE reply is
                    // expected to carry two extra keys.
                    var result = Helper.TryExecutCMD(cmdType, string.Format("#D5{0}", "011"));
                    if (!string.IsNullOrEmpty(result))
                    {
                        string[] status = null;
                        Dictionary<string, string> keyValues = null;
                        if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                        {
                            if (keyValues.ContainsKey("APNnumber"))
                            {
                                deviceConfig.APN = keyValues["APNnumber"].ToString();
                            }
                            if (keyValues.ContainsKey("Username"))
                            {
                                deviceConfig.APNName = keyValues["Username"].ToString();
                            }
                            if (keyValues.ContainsKey("Password"))
                            {
                                deviceConfig.APNPassword = keyValues["Password"].ToString();
                            }
                            if (keyValues.ContainsKey("APN Type"))
                            {
                                // These two conversions sit outside any inner try. An unparsable
                                // APN Type or Auth Type therefore throws to the outer catch, which
                                // logs it, and the whole read returns null.
                                deviceConfig.APNType = Convert.ToInt32(keyValues["APN Type"].ToString());
                            }
                            if (keyValues.ContainsKey("Auth Type"))
                            {
                                deviceConfig.APNAuthType = Convert.ToInt32(keyValues["Auth Type"].ToString());
                            }
                            isSuccess = true;
                        }
                    }
                    if (!isSuccess)
                    {
                        return null;
                    }
                    Thread.Sleep(WaitTime);
                }
                //服务器数据
                {
                    isSuccess = false;
                    string cmdType = "CMD";
                    var result = Helper.TryExecutCMD(cmdType, string.Format("#D5{0}", "015"));
                    if (!string.IsNullOrEmpty(result))
                    {
                        string[] status = null;
                        Dictionary<string, string> keyValues = null;
                        if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                        {
                            if (keyValues.ContainsKey("IP/Domain Name"))
                            {
                                deviceConfig.IP = keyValues["IP/Domain Name"].ToString();
                            }
                            try
                            {
                                // A blank Port is skipped before conversion. It leaves the earlier
                                // Port in place without raising the exception that the GSM reader
                                // swallows.
                                if (keyValues.ContainsKey("Port") && !string.IsNullOrWhiteSpace(keyValues["Port"].ToString()))
                                {
                                    deviceConfig.Port = Convert.ToInt32(keyValues["Port"].ToString());
                                }
                            }
                            catch (Exception) { }
                            isSuccess = true;
                        }
                    }
                    if (!isSuccess)
                    {
                        return null;
                    }
                    Thread.Sleep(WaitTime);
                }
                //数据包类型
                {
                    isSuccess = false;
                    string cmdType = "CMD";
                    var result = Helper.TryExecutCMD(cmdType, string.Format("#D5{0}", "018"));
                    if (!string.IsNullOrEmpty(result))
                    {
                        string[] status = null;
                        Dictionary<string, string> keyValues = null;
                        if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                        {
                            try
                            {
                                if (keyValues.ContainsKey("timeinterval"))
                                {
                                    deviceConfig.Interval = Convert.ToInt32(keyValues["timeinterval"].ToString());
                                }
                            }
                            catch (Exception) { }
                            isSuccess = true;
                        }
                    }
                    if (!isSuccess)
                    {
                        return null;
                    }
                    Thread.Sleep(WaitTime);
                }
                //数据包类型
                {
                    isSuccess = false;
                    string cmdType = "CMD";
                    var result = Helper.TryExecutCMD(cmdType, string.Format("#D5{0}", "019"));
                    if (!string.IsNullOrEmpty(result))
                    {
                        string[] status = null;
                        Dictionary<string, string> keyValues = null;
                        if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                        {
                            try
                            {
                                if (keyValues.ContainsKey("TCP"))
                                {
                                    deviceConfig.TcpUdp = Convert.ToInt32(keyValues["TCP"].ToString());
                                }
                            }
                            catch (Exception) { }
                            isSuccess = true;
                        }
                    }
                    if (!isSuccess)
                    {
                        return null;
                    }
                    Thread.Sleep(WaitTime);
                }
                //RS232参数
                {
                    isSuccess = false;
                    string cmdType = "CMD";
                    var result = Helper.TryExecutCMD(cmdType, string.Format("#D5{0}", "040"));
                    if (!string.IsNullOrEmpty(result))
                    {
                        string[] status = null;
                        Dictionary<string, string> keyValues = null;
                        if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                        {
                            try
                            {
                                // As in the GSM reader, one try covers all four serial keys, so
                                // the first bad value stops the rest.
                                if (keyValues.ContainsKey("BaudRate"))
                                {
                                    deviceConfig.BandRate = Convert.ToInt32(keyValues["BaudRate"].ToString());
                                }
                                if (keyValues.ContainsKey("WordLength"))
                                {
                                    deviceConfig.DataBits = Convert.ToInt32(keyValues["WordLength"].ToString());
                                }
                                if (keyValues.ContainsKey("StopBits"))
                                {
                                    deviceConfig.NumberOfStopBits = Convert.ToInt32(keyValues["StopBits"].ToString());
                                }
                                if (keyValues.ContainsKey("Parity"))
                                {
                                    deviceConfig.Paritybit = Convert.ToInt32(keyValues["Parity"].ToString());
                                }
                            }
                            catch (Exception) { }
                            isSuccess = true;
                        }
                    }
                    if (!isSuccess)
                    {
                        return null;
                    }
                    Thread.Sleep(WaitTime);
                }
                //RS485模式
                {
                    isSuccess = false;
                    string cmdType = "CMD";
                    var result = Helper.TryExecutCMD(cmdType, string.Format("#D5{0}", "041"));
                    if (!string.IsNullOrEmpty(result))
                    {
                        string[] status = null;
                        Dictionary<string, string> keyValues = null;
                        if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                        {
                            try
                            {
                                if (keyValues.ContainsKey("state"))
                                {
                                    deviceConfig.RS485_WorkingMode = Convert.ToInt32(keyValues["state"].ToString());
                                }
                            }
                            catch (Exception) { }
                            isSuccess = true;
                        }
                    }
                    if (!isSuccess)
                    {
                        return null;
                    }
                    Thread.Sleep(WaitTime);
                }
                //RS485地址
                {
                    isSuccess = false;
                    string cmdType = "CMD";
                    var result = Helper.TryExecutCMD(cmdType, string.Format("#D5{0}", "042"));
                    if (!string.IsNullOrEmpty(result))
                    {
                        string[] status = null;
                        Dictionary<string, string> keyValues = null;
                        if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                        {
                            if (keyValues.ContainsKey("Add"))
                            {
                                deviceConfig.RS485_Address = keyValues["Add"].ToString();
                            }
                            isSuccess = true;
                        }
                    }
                    if (!isSuccess)
                    {
                        return null;
                    }
                    Thread.Sleep(WaitTime);
                }
                //数据重读间隔
                {
                    isSuccess = false;
                    string cmdType = "CMD";
                    var result = Helper.TryExecutCMD(cmdType, string.Format("#D5{0}", "043"));
                    if (!string.IsNullOrEmpty(result))
                    {
                        string[] status = null;
                        Dictionary<string, string> keyValues = null;
                        if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                        {
                            try
                            {
                                if (keyValues.ContainsKey("time"))
                                {
                                    deviceConfig.RereadTime = Convert.ToInt32(keyValues["time"].ToString());
                                }
                            }
                            catch (Exception) { }
                            isSuccess = true;
                        }
                    }
                    if (!isSuccess)
                    {
                        return null;
                    }
                    Thread.Sleep(WaitTime);
                }
                //标签存活时间
                {
                    isSuccess = false;
                    string cmdType = "CMD";
                    var result = Helper.TryExecutCMD(cmdType, string.Format("#D5{0}", "044"));
                    if (!string.IsNullOrEmpty(result))
                    {
                        string[] status = null;
                        Dictionary<string, string> keyValues = null;
                        if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                        {
                            try
                            {
                                if (keyValues.ContainsKey("time"))
                                {
                                    deviceConfig.TagAliveTime = Convert.ToInt32(keyValues["time"].ToString());
                                }
                            }
                            catch (Exception) { }
                            isSuccess = true;
                        }
                    }
                    if (!isSuccess)
                    {
                        return null;
                    }
                    Thread.Sleep(WaitTime);
                }
                //HTTPS 打开/关闭标志
                {
                    isSuccess = false;
                    string cmdType = "CMD";
                    var result = Helper.TryExecutCMD(cmdType, string.Format("#D5{0}", "200"));
                    if (!string.IsNullOrEmpty(result))
                    {
                        string[] status = null;
                        Dictionary<string, string> keyValues = null;
                        if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                        {
                            if (keyValues.ContainsKey("state"))
                            {
                                // Again only "01" counts as enabled.
                                deviceConfig.IsHttp = keyValues["state"].ToString() == "01" ? true : false;
                            }
                            isSuccess = true;
                        }
                    }
                    if (!isSuccess)
                    {
                        return null;
                    }
                    Thread.Sleep(WaitTime);
                }
                //代理服务器
                {
                    isSuccess = false;
                    string cmdType = "CMD";
                    var result = Helper.TryExecutCMD(cmdType, string.Format("#D5{0}", "201"));
                    if (!string.IsNullOrEmpty(result))
                    {
                        string[] status = null;
                        Dictionary<string, string> keyValues = null;
                        if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                        {
                            // As in the GSM reader, the proxy fields change only when state is
                            // "01".
                            if (keyValues.ContainsKey("state") && keyValues["state"].ToString() == "01")
                            {
                                if (keyValues.ContainsKey("IP/Domain Name"))
                                {
                                    deviceConfig.ProxyIP = keyValues["IP/Domain Name"].ToString();
                                }
                                try
                                {
                                    if (keyValues.ContainsKey("Port"))
                                    {
                                        deviceConfig.ProxyPort = Convert.ToInt32(keyValues["Port"].ToString());
                                    }
                                }
                                catch (Exception) { }
                            }
                            isSuccess = true;
                        }
                    }
                    if (!isSuccess)
                    {
                        return null;
                    }
                    Thread.Sleep(WaitTime);
                }
                //标签列表
                {
                    isSuccess = false;
                    string cmdType = "CMD";
                    var result = Helper.TryExecutCMD(cmdType, string.Format("#D5{0}", "147"));
                    if (!string.IsNullOrEmpty(result))
                    {
                        string[] status = null;
                        Dictionary<string, string> keyValues = null;
                        if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                        {
                            List<TAG> tagList = new List<TAG>();
                            try
                            {
                                // Tag rows are parsed exactly as in the GSM reader: full-width
                                // colons replaced, empty rows skipped, and fixed-width slices
                                // after each label.
                                string[] tags = result.Replace("：", ":").Split(Environment.NewLine.ToArray());
                                foreach (var tag in tags)
                                {
                                    if (!string.IsNullOrEmpty(tag) && tag.Contains(":"))
                                    {
                                        int _index = tag.IndexOf(":");
                                        if (_index > 0 && tag.Substring(0, _index).Trim().ToUpper() == "Type".ToUpper())
                                        {
                                            try
                                            {
                                                TAG _TAG = new TAG();
                                                _TAG.ID = tagList.Count + 1;
                                                _TAG.Type = Convert.ToInt32(tag.Substring(tag.IndexOf("Type:") + 5, 2).Trim());
                                                _TAG.Channel = tag.Substring(tag.IndexOf("Channel:") + 8, 2).Trim();
                                                _TAG.TagID = tag.Substring(tag.IndexOf("Tag ID:") + 7, 8).Trim();
                                                tagList.Add(_TAG);
                                            }
                                            catch (Exception) { }
                                        }
                                    }
                                }
                            }
                            catch (Exception) { }
                            if (tagList.Count > 0)
                            {
                                deviceConfig.TagList = tagList;
                            }
                            else
                            {
                                deviceConfig.TagList = null;
                            }
                            isSuccess = true;
                        }
                    }
                    if (!isSuccess)
                    {
                        return null;
                    }
                    // The total sleep matches the GSM reader: at least 14000 ms per full read.
                    Thread.Sleep(3000);
                }

                return deviceConfig;
            }
            catch (Exception ex) { _logUtil.Error(MethodBase.GetCurrentMethod().Name, ex.Message); }
            return null;
        }

        /// <summary>
        /// 设置设备配置 RD06 LTE
        /// </summary>
        /// <param name="deviceConfig"></param>
        /// <returns></returns>
        public bool SetDeviceConfig_RD064G(DeviceConfig deviceConfig, bool isQuick)
        {
            if (_Device == null)
            {
                return false;
            }
            try
            {
                // Quick mode here sends the full five-field APN command, including APNType and
                // APNAuthType, unlike the three-field quick command of the GSM writer. No other
                // setting, no save command and no tag is sent.
                if (isQuick)
                {
                    bool isSuccess = false;
                    string cmdType = "CMD";
                    // The command takes the form
                    // "*<Password>,011,<APN>,<APNName>,<APNPassword>,<APNType>,<APNAuthType>#".
                    var result = Helper.TryExecutCMD(cmdType, string.Format("*{0},011,{1},{2},{3},{4},{5}#", Password,
                       deviceConfig.APN, deviceConfig.APNName, deviceConfig.APNPassword, deviceConfig.APNType, deviceConfig.APNAuthType));
                    if (!string.IsNullOrEmpty(result))
                    {
                        string[] status = null;
                        Dictionary<string, string> keyValues = null;
                        if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                        {
                            isSuccess = true;
                        }
                    }
                    if (!isSuccess)
                    {
                        return false;
                    }
                    Thread.Sleep(WaitTime);
                }
                else
                {
                    bool isSuccess = false;
                    //APN
                    {
                        isSuccess = false;
                        string cmdType = "CMD";
                        // The full path sends the same APN command as quick mode; every later step
                        // matches SetDeviceConfig_RD06 command for command.
                        var result = Helper.TryExecutCMD(cmdType, string.Format("*{0},011,{1},{2},{3},{4},{5}#", Password,
                        deviceConfig.APN, deviceConfig.APNName, deviceConfig.APNPassword, deviceConfig.APNType, deviceConfig.APNAuthType));
                        if (!string.IsNullOrEmpty(result))
                        {
                            string[] status = null;
                            Dictionary<string, string> keyValues = null;
                            if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                            {
                                isSuccess = true;
                            }
                        }
                        if (!isSuccess)
                        {
                            return false;
                        }
                        Thread.Sleep(WaitTime);
                    }
                    //服务器数据
                    {
                        isSuccess = false;
                        string cmdType = "CMD";
                        string result;
                        // The address flag is chosen as in the GSM writer: 0 for a dotted quad
                        // with every part between 0 and 255, 1 for anything else.
                        if (!string.IsNullOrEmpty(deviceConfig.IP) && System.Text.RegularExpressions.Regex.IsMatch(deviceConfig.IP, @"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$"))
                        {
                            result = Helper.TryExecutCMD(cmdType, string.Format("*{0},015,{1},{2},{3}#", Password,
                         0, deviceConfig.IP, deviceConfig.Port));
                        }
                        else
                        {
                            result = Helper.TryExecutCMD(cmdType, string.Format("*{0},015,{1},{2},{3}#", Password,
                         1, deviceConfig.IP, deviceConfig.Port));
                        }
                        if (!string.IsNullOrEmpty(result))
                        {
                            string[] status = null;
                            Dictionary<string, string> keyValues = null;
                            if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                            {
                                isSuccess = true;
                            }
                        }
                        if (!isSuccess)
                        {
                            return false;
                        }
                        Thread.Sleep(WaitTime);
                    }
                    //数据类型 心跳
                    {
                        isSuccess = false;
                        string cmdType = "CMD";
                        var result = Helper.TryExecutCMD(cmdType, string.Format("*{0},018,{1}#", Password,
                         deviceConfig.Interval));
                        if (!string.IsNullOrEmpty(result))
                        {
                            string[] status = null;
                            Dictionary<string, string> keyValues = null;
                            if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                            {
                                isSuccess = true;
                            }
                        }
                        if (!isSuccess)
                        {
                            return false;
                        }
                        Thread.Sleep(WaitTime);
                    }
                    //数据类型
                    {
                        isSuccess = false;
                        string cmdType = "CMD";
                        var result = Helper.TryExecutCMD(cmdType, string.Format("*{0},019,{1}#", Password,
                        deviceConfig.TcpUdp));
                        if (!string.IsNullOrEmpty(result))
                        {
                            string[] status = null;
                            Dictionary<string, string> keyValues = null;
                            if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                            {
                                isSuccess = true;
                            }
                        }
                        if (!isSuccess)
                        {
                            return false;
                        }
                        Thread.Sleep(WaitTime);
                    }
                    //RS232参数
                    {
                        isSuccess = false;
                        string cmdType = "CMD";
                        var result = Helper.TryExecutCMD(cmdType, string.Format("*{0},040,{1},{2},{3},{4}#", Password,
                            deviceConfig.BandRate, deviceConfig.DataBits, deviceConfig.NumberOfStopBits, deviceConfig.Paritybit));
                        if (!string.IsNullOrEmpty(result))
                        {
                            string[] status = null;
                            Dictionary<string, string> keyValues = null;
                            if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                            {
                                isSuccess = true;
                            }
                        }
                        if (!isSuccess)
                        {
                            return false;
                        }
                        Thread.Sleep(WaitTime);
                    }
                    //RS485模式
                    {
                        isSuccess = false;
                        string cmdType = "CMD";
                        var result = Helper.TryExecutCMD(cmdType, string.Format("*{0},041,{1}#", Password,
                       deviceConfig.RS485_WorkingMode));
                        if (!string.IsNullOrEmpty(result))
                        {
                            string[] status = null;
                            Dictionary<string, string> keyValues = null;
                            if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                            {
                                isSuccess = true;
                            }
                        }
                        if (!isSuccess)
                        {
                            return false;
                        }
                        Thread.Sleep(WaitTime);
                    }
                    //RS485地址
                    {
                        isSuccess = false;
                        string cmdType = "CMD";
                        // Same two-character padding as the GSM writer; a null address ends the
                        // method with false through the outer catch.
                        var result = Helper.TryExecutCMD(cmdType, string.Format("*{0},042,{1}#", Password,
                       deviceConfig.RS485_Address.PadLeft(2, '0')));
                        if (!string.IsNullOrEmpty(result))
                        {
                            string[] status = null;
                            Dictionary<string, string> keyValues = null;
                            if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                            {
                                isSuccess = true;
                            }
                        }
                        if (!isSuccess)
                        {
                            return false;
                        }
                        Thread.Sleep(WaitTime);
                    }
                    //数据重读间隔
                    {
                        isSuccess = false;
                        string cmdType = "CMD";
                        var result = Helper.TryExecutCMD(cmdType, string.Format("*{0},043,{1}#", Password,
                        deviceConfig.RereadTime));
                        if (!string.IsNullOrEmpty(result))
                        {
                            string[] status = null;
                            Dictionary<string, string> keyValues = null;
                            if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                            {
                                isSuccess = true;
                            }
                        }
                        if (!isSuccess)
                        {
                            return false;
                        }
                        Thread.Sleep(WaitTime);
                    }
                    //标签存活时间
                    {
                        isSuccess = false;
                        string cmdType = "CMD";
                        var result = Helper.TryExecutCMD(cmdType, string.Format("*{0},044,{1}#", Password,
                       deviceConfig.TagAliveTime));
                        if (!string.IsNullOrEmpty(result))
                        {
                            string[] status = null;
                            Dictionary<string, string> keyValues = null;
                            if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                            {
                                isSuccess = true;
                            }
                        }
                        if (!isSuccess)
                        {
                            return false;
                        }
                        Thread.Sleep(WaitTime);
                    }
                    //HTTPS 打开/关闭标志
                    {
                        isSuccess = false;
                        string cmdType = "CMD";
                        var result = Helper.TryExecutCMD(cmdType, string.Format("*{0},200,{1}#", Password,
                       deviceConfig.IsHttp ? 1 : 0));
                        if (!string.IsNullOrEmpty(result))
                        {
                            string[] status = null;
                            Dictionary<string, string> keyValues = null;
                            if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                            {
                                isSuccess = true;
                            }
                        }
                        if (!isSuccess)
                        {
                            return false;
                        }
                        Thread.Sleep(WaitTime);
                    }
                    //代理服务器
                    {
                        isSuccess = false;
                        string cmdType = "CMD";
                        // A non-empty ProxyIP alone sets the enable flag to 1.
                        var result = Helper.TryExecutCMD(cmdType, string.Format("*{0},201,{1},{2},{3}#", Password,
                          !(string.IsNullOrEmpty(deviceConfig.ProxyIP)) ? 1 : 0, deviceConfig.ProxyIP, deviceConfig.ProxyPort));
                        if (!string.IsNullOrEmpty(result))
                        {
                            string[] status = null;
                            Dictionary<string, string> keyValues = null;
                            if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                            {
                                isSuccess = true;
                            }
                        }
                        if (!isSuccess)
                        {
                            return false;
                        }
                        Thread.Sleep(WaitTime);
                    }
                    //保存配置
                    {
                        isSuccess = false;
                        string cmdType = "CMD";
                        // The save command follows all settings and is followed by a 3000 ms
                        // pause.
                        var result = Helper.TryExecutCMD(cmdType, string.Format("*{0},146,1#", Password));
                        if (!string.IsNullOrEmpty(result))
                        {
                            string[] status = null;
                            Dictionary<string, string> keyValues = null;
                            if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                            {
                                isSuccess = true;
                            }
                        }
                        if (!isSuccess)
                        {
                            return false;
                        }
                        Thread.Sleep(3000);
                    }
                    //添加标签
                    {
                        // Tags are added after the save, with the same three attempts per tag and
                        // the same 3000 ms pause after each tag.
                        isSuccess = true;
                        string cmdType = "CMD";
                        if (deviceConfig.TagList != null && deviceConfig.TagList.Count > 0)
                        {
                            foreach (var item in deviceConfig.TagList)
                            {
                                var isSuccessItem = false;
                                for (int i = 0; i < 3; i++)
                                {
                                    // Tags are sent through ExecutCMD with true, like the GSM
                                    // writer, not through TryExecutCMD.
                                    var result = Helper.ExecutCMD(cmdType, string.Format("*{0},144,{1},{2},{3}#", Password,
                                     item.Type, item.Channel, item.TagID), true);
                                    if (!string.IsNullOrEmpty(result))
                                    {
                                        string[] status = null;
                                        Dictionary<string, string> keyValues = null;
                                        if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                                        {
                                            isSuccessItem = true;
                                            break;
                                        }
                                    }
                                }
                                Thread.Sleep(3000);
                                if (!isSuccessItem)
                                {
                                    isSuccess = false;
                                    break;
                                }
                            }
                        }
                        if (!isSuccess)
                        {
                            return false;
                        }
                        Thread.Sleep(WaitTime);
                    }
                }
                // Reached only when every step succeeded; any exception ends in false below
                // without being logged.
                return true;
            }
            catch (Exception) { }
            return false;
        }
        #endregion

        #region RD07 GSM
        /// <summary>
        /// 获取设备配置 RD07 GSM
        /// </summary>
        /// <returns></returns>
        public DeviceConfig GetDeviceConfig_RD07()
        {
            // RD07 GSM uses the RD06 GSM command set unchanged, including the shared _Device
            // result.
            return GetDeviceConfig_RD06();
        }

        /// <summary>
        /// 设置设备配置 RD07 GSM
        /// </summary>
        /// <param name="deviceConfig"></param>
        /// <returns></returns>
        public bool SetDeviceConfig_RD07(DeviceConfig deviceConfig, bool isQuick)
        {
            // Writes go through the RD06 GSM routine with the same quick-mode behaviour.
            return SetDeviceConfig_RD06(deviceConfig, isQuick);
        }

        #endregion

        #region RD07 LTE 

        /// <summary>
        /// 获取设备配置 RD07 LTE
        /// </summary>
        /// <returns></returns>
        public DeviceConfig GetDeviceConfig_RD074G()
        {
            // RD07 LTE reads through the RD06 LTE routine.
            return GetDeviceConfig_RD064G();
        }
        /// <summary>
        /// 设置设备配置 RD07 LTE
        /// </summary>
        /// <param name="deviceConfig"></param>
        /// <returns></returns>
        public bool SetDeviceConfig_RD074G(DeviceConfig deviceConfig, bool isQuick)
        {
            // RD07 LTE writes through the RD06 LTE routine.
            return SetDeviceConfig_RD064G(deviceConfig, isQuick);
        }
        #endregion

        #region RD06 WiFi
        /// <summary>
        /// 获取设备配置 RD06 WiFi
        /// </summary>
        /// <returns></returns>
        public DeviceConfig GetDeviceConfig_RD06WiFi()
        {
            if (_Device == null)
            {
                return null;
            }
            try
            {
                // Wi-Fi reader. It reads the IMEI, the Wi-Fi/LAN choice with its credentials, the
                // server, the interval and the TCP setting, HTTPS only from firmware 3.18, and the
                // tag list. It has no APN, serial, RS485, reread, tag-alive or proxy blocks.
                // Counting sleeps, it takes at most 7 × 1000 + 3000 = 10000 ms.
                DeviceConfig deviceConfig = (DeviceConfig)_Device;
                bool isSuccess = false;
                //IMEI
                {
                    isSuccess = false;
                    string cmdType = "CMD";
                    // The IMEI query uses code 002, which also serves as the write code for the
                    // same value in full mode.
                    var result = Helper.TryExecutCMD(cmdType, string.Format("#D5{0}", "002"));
                    if (!string.IsNullOrEmpty(result))
                    {
                        string[] status = null;
                        Dictionary<string, string> keyValues = null;
                        if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                        {
                            if (keyValues.ContainsKey("IMEI"))
                            {
                                // Stored in DeviceID_N, not DeviceID, so CheckEquipment keeps
                                // comparing against the IMEI reported by SystemInfo.
                                deviceConfig.DeviceID_N = keyValues["IMEI"].ToString();
                            }
                            isSuccess = true;
                        }
                    }
                    if (!isSuccess)
                    {
                        return null;
                    }
                    Thread.Sleep(WaitTime);
                }
                //Wi-Fi/LAN
                {
                    isSuccess = false;
                    string cmdType = "CMD";
                    var result = Helper.TryExecutCMD(cmdType, string.Format("#D5{0}", "005"));
                    if (!string.IsNullOrEmpty(result))
                    {
                        string[] status = null;
                        Dictionary<string, string> keyValues = null;
                        if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                        {
                            if (keyValues.ContainsKey("Type"))
                            {
                                // Any Type other than exactly "LAN" counts as Wi-Fi, including an
                                // unexpected value. When the key is missing, IsWiFi keeps its
                                // previous value, which still decides whether the credentials
                                // query runs.
                                deviceConfig.IsWiFi = keyValues["Type"].ToString() != "LAN" ? true : false;
                            }
                            isSuccess = true;
                        }
                    }
                    if (!isSuccess)
                    {
                        return null;
                    }
                    Thread.Sleep(WaitTime);
                    // Credentials are queried only in Wi-Fi mode; in LAN mode WiFiName and
                    // WiFiPassword keep their earlier values. The query reuses this block's
                    // cmdType and result variables.
                    if (deviceConfig.IsWiFi)
                    {
                        isSuccess = false;
                        cmdType = "CMD";
                        result = Helper.TryExecutCMD(cmdType, string.Format("#D5{0}", "050"));
                        if (!string.IsNullOrEmpty(result))
                        {
                            string[] status = null;
                            Dictionary<string, string> keyValues = null;
                            if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                            {
                                if (keyValues.ContainsKey("Name"))
                                {
                                    deviceConfig.WiFiName = keyValues["Name"].ToString();
                                }
                                if (keyValues.ContainsKey("Password"))
                                {
                                    deviceConfig.WiFiPassword = keyValues["Password"].ToString();
                                }
                                isSuccess = true;
                            }
                        }
                        if (!isSuccess)
                        {
                            return null;
                        }
                        Thread.Sleep(WaitTime);
                    }
                }
                //服务器数据
                {
                    isSuccess = false;
                    string cmdType = "CMD";
                    // Server address and port are read as in the cellular readers; an unparsable
                    // Port is ignored and the step still succeeds.
                    var result = Helper.TryExecutCMD(cmdType, string.Format("#D5{0}", "015"));
                    if (!string.IsNullOrEmpty(result))
                    {
                        string[] status = null;
                        Dictionary<string, string> keyValues = null;
                        if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                        {
                            if (keyValues.ContainsKey("IP/Domain Name"))
                            {
                                deviceConfig.IP = keyValues["IP/Domain Name"].ToString();
                            }
                            try
                            {
                                if (keyValues.ContainsKey("Port"))
                                {
                                    deviceConfig.Port = Convert.ToInt32(keyValues["Port"].ToString());
                                }
                            }
                            catch (Exception) { }
                            isSuccess = true;
                        }
                    }
                    if (!isSuccess)
                    {
                        return null;
                    }
                    Thread.Sleep(WaitTime);
                }
                //数据包类型
                {
                    isSuccess = false;
                    string cmdType = "CMD";
                    var result = Helper.TryExecutCMD(cmdType, string.Format("#D5{0}", "018"));
                    if (!string.IsNullOrEmpty(result))
                    {
                        string[] status = null;
                        Dictionary<string, string> keyValues = null;
                        if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                        {
                            try
                            {
                                if (keyValues.ContainsKey("timeinterval"))
                                {
                                    deviceConfig.Interval = Convert.ToInt32(keyValues["timeinterval"].ToString());
                                }
                            }
                            catch (Exception) { }
                            isSuccess = true;
                        }
                    }
                    if (!isSuccess)
                    {
                        return null;
                    }
                    Thread.Sleep(WaitTime);
                }
                //数据包类型
                {
                    isSuccess = false;
                    string cmdType = "CMD";
                    var result = Helper.TryExecutCMD(cmdType, string.Format("#D5{0}", "019"));
                    if (!string.IsNullOrEmpty(result))
                    {
                        string[] status = null;
                        Dictionary<string, string> keyValues = null;
                        if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                        {
                            try
                            {
                                if (keyValues.ContainsKey("TCP"))
                                {
                                    deviceConfig.TcpUdp = Convert.ToInt32(keyValues["TCP"].ToString());
                                }
                            }
                            catch (Exception) { }
                            isSuccess = true;
                        }
                    }
                    if (!isSuccess)
                    {
                        return null;
                    }
                    Thread.Sleep(WaitTime);
                }
                // System.Version compares part by part as integers. "3.9" has minor 9 and ranks
                // below 3.18 with minor 18, while "3.18.2" ranks above it. A null FirmwareVersion,
                // or one such as "V3.18", throws, and the outer catch logs it and returns null.
                // Below 3.18, IsHttp is neither read nor changed.
                if (new Version(_Device.FirmwareVersion) >= new Version("3.18"))
                {
                    //HTTPS 打开/关闭标志
                    {
                        isSuccess = false;
                        string cmdType = "CMD";
                        var result = Helper.TryExecutCMD(cmdType, string.Format("#D5{0}", "200"));
                        if (!string.IsNullOrEmpty(result))
                        {
                            string[] status = null;
                            Dictionary<string, string> keyValues = null;
                            if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                            {
                                if (keyValues.ContainsKey("state"))
                                {
                                    deviceConfig.IsHttp = keyValues["state"].ToString() == "01" ? true : false;
                                }
                                isSuccess = true;
                            }
                        }
                        if (!isSuccess)
                        {
                            return null;
                        }
                        Thread.Sleep(WaitTime);
                    }
                }
                //标签列表
                {
                    isSuccess = false;
                    string cmdType = "CMD";
                    var result = Helper.TryExecutCMD(cmdType, string.Format("#D5{0}", "147"));
                    if (!string.IsNullOrEmpty(result))
                    {
                        string[] status = null;
                        Dictionary<string, string> keyValues = null;
                        if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                        {
                            List<TAG> tagList = new List<TAG>();
                            try
                            {
                                // Tag rows are parsed as in the cellular readers.
                                string[] tags = result.Replace("：", ":").Split(Environment.NewLine.ToArray());
                                foreach (var tag in tags)
                                {
                                    if (!string.IsNullOrEmpty(tag) && tag.Contains(":"))
                                    {
                                        int _index = tag.IndexOf(":");
                                        if (_index > 0 && tag.Substring(0, _index).Trim().ToUpper() == "Type".ToUpper())
                                        {
                                            try
                                            {
                                                TAG _TAG = new TAG();
                                                _TAG.ID = tagList.Count + 1;
                                                _TAG.Type = Convert.ToInt32(tag.Substring(tag.IndexOf("Type:") + 5, 2).Trim());
                                                _TAG.Channel = tag.Substring(tag.IndexOf("Channel:") + 8, 2).Trim();
                                                _TAG.TagID = tag.Substring(tag.IndexOf("Tag ID:") + 7, 8).Trim();
                                                tagList.Add(_TAG);
                                            }
                                            catch (Exception) { }
                                        }
                                    }
                                }
                            }
                            catch (Exception) { }
                            if (tagList.Count > 0)
                            {
                                deviceConfig.TagList = tagList;
                            }
                            else
                            {
                                deviceConfig.TagList = null;
                            }
                            isSuccess = true;
                        }
                    }
                    if (!isSuccess)
                    {
                        return null;
                    }
                    // The 3000 ms pause follows the tag list here too.
                    Thread.Sleep(3000);
                }
                // The same shared instance as _Device, now holding the Wi-Fi fields.
                return deviceConfig;
            }
            catch (Exception ex) { _logUtil.Error(MethodBase.GetCurrentMethod().Name, ex.Message); }
            return null;
        }
        /// <summary>
        /// 设置设备配置 RD06 WiFi
        /// </summary>
        /// <param name="deviceConfig"></param>
        /// <returns></returns>
        public bool SetDeviceConfig_RD06WiFi(DeviceConfig deviceConfig, bool isQuick)
        {
            // Returns false without sending anything when no device has been read.
            if (_Device == null)
            {
                return false;
            }
            try
            {
                if (isQuick)
                {
                    bool isSuccess = false;
                    //Wi-Fi/LAN
                    {
                        isSuccess = false;
                        string cmdType = "CMD";
                        // Quick mode sends only the Wi-Fi/LAN choice and, for Wi-Fi, the network
                        // name and password; it sends no save command and no tags. The flag is
                        // inverted: IsWiFi true sends 0 and false sends 1.
                        var result = Helper.TryExecutCMD(cmdType, string.Format("*{0},005,{1}#", Password, !deviceConfig.IsWiFi ? 1 : 0));
                        if (!string.IsNullOrEmpty(result))
                        {
                            string[] status = null;
                            Dictionary<string, string> keyValues = null;
                            if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                            {
                                isSuccess = true;
                            }
                        }
                        if (!isSuccess)
                        {
                            return false;
                        }
                        Thread.Sleep(WaitTime);
                        // Name and password go in one command,
                        // "*<Password>,050,<WiFiName>,<WiFiPassword>#". In LAN mode no credential
                        // command is sent.
                        if (deviceConfig.IsWiFi)
                        {
                            isSuccess = false;
                            cmdType = "CMD";
                            result = Helper.TryExecutCMD(cmdType, string.Format("*{0},050,{1},{2}#", Password, deviceConfig.WiFiName,
                                deviceConfig.WiFiPassword));
                            if (!string.IsNullOrEmpty(result))
                            {
                                string[] status = null;
                                Dictionary<string, string> keyValues = null;
                                if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                                {
                                    isSuccess = true;
                                }
                            }
                            if (!isSuccess)
                            {
                                return false;
                            }
                            Thread.Sleep(WaitTime);
                        }
                    }
                }
                else
                {
                    bool isSuccess = false;
                    //IMEI
                    {
                        isSuccess = false;
                        string cmdType = "CMD";
                        // Full mode first writes DeviceID_N back with code 002. Whatever that
                        // property holds is sent, and a null value gives an empty field.
                        var result = Helper.TryExecutCMD(cmdType, string.Format("*{0},002,{1}#", Password, deviceConfig.DeviceID_N));
                        if (!string.IsNullOrEmpty(result))
                        {
                            string[] status = null;
                            Dictionary<string, string> keyValues = null;
                            if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                            {
                                isSuccess = true;
                            }
                        }
                        if (!isSuccess)
                        {
                            return false;
                        }
                        Thread.Sleep(WaitTime);
                    }
                    //Wi-Fi/LAN
                    {
                        isSuccess = false;
                        string cmdType = "CMD";
                        // Repeats the quick-mode Wi-Fi/LAN step, including the inverted flag and
                        // the credentials for Wi-Fi.
                        var result = Helper.TryExecutCMD(cmdType, string.Format("*{0},005,{1}#", Password, !deviceConfig.IsWiFi ? 1 : 0));
                        if (!string.IsNullOrEmpty(result))
                        {
                            string[] status = null;
                            Dictionary<string, string> keyValues = null;
                            if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                            {
                                isSuccess = true;
                            }
                        }
                        if (!isSuccess)
                        {
                            return false;
                        }
                        Thread.Sleep(WaitTime);
                        if (deviceConfig.IsWiFi)
                        {
                            isSuccess = false;
                            cmdType = "CMD";
                            result = Helper.TryExecutCMD(cmdType, string.Format("*{0},050,{1},{2}#", Password, deviceConfig.WiFiName,
                                deviceConfig.WiFiPassword));
                            if (!string.IsNullOrEmpty(result))
                            {
                                string[] status = null;
                                Dictionary<string, string> keyValues = null;
                                if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                                {
                                    isSuccess = true;
                                }
                            }
                            if (!isSuccess)
                            {
                                return false;
                            }
                            Thread.Sleep(WaitTime);
                        }
                    }
                    //服务器数据
                    {
                        isSuccess = false;
                        string cmdType = "CMD";
                        string result;
                        // The address flag is chosen as in the cellular writers: 0 for a valid
                        // dotted quad, 1 otherwise.
                        if (!string.IsNullOrEmpty(deviceConfig.IP) && System.Text.RegularExpressions.Regex.IsMatch(deviceConfig.IP, @"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$"))
                        {
                            result = Helper.TryExecutCMD(cmdType, string.Format("*{0},015,{1},{2},{3}#", Password,
                         0, deviceConfig.IP, deviceConfig.Port));
                        }
                        else
                        {
                            result = Helper.TryExecutCMD(cmdType, string.Format("*{0},015,{1},{2},{3}#", Password,
                         1, deviceConfig.IP, deviceConfig.Port));
                        }
                        if (!string.IsNullOrEmpty(result))
                        {
                            string[] status = null;
                            Dictionary<string, string> keyValues = null;
                            if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                            {
                                isSuccess = true;
                            }
                        }
                        if (!isSuccess)
                        {
                            return false;
                        }
                        Thread.Sleep(WaitTime);
                    }
                    //数据类型 心跳
                    {
                        isSuccess = false;
                        string cmdType = "CMD";
                        var result = Helper.TryExecutCMD(cmdType, string.Format("*{0},018,{1}#", Password,
                         deviceConfig.Interval));
                        if (!string.IsNullOrEmpty(result))
                        {
                            string[] status = null;
                            Dictionary<string, string> keyValues = null;
                            if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                            {
                                isSuccess = true;
                            }
                        }
                        if (!isSuccess)
                        {
                            return false;
                        }
                        Thread.Sleep(WaitTime);
                    }
                    //数据类型
                    {
                        isSuccess = false;
                        string cmdType = "CMD";
                        var result = Helper.TryExecutCMD(cmdType, string.Format("*{0},019,{1}#", Password,
                       deviceConfig.TcpUdp));
                        if (!string.IsNullOrEmpty(result))
                        {
                            string[] status = null;
                            Dictionary<string, string> keyValues = null;
                            if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                            {
                                isSuccess = true;
                            }
                        }
                        if (!isSuccess)
                        {
                            return false;
                        }
                        Thread.Sleep(WaitTime);
                    }
                    // Same firmware gate as the reader: the HTTPS command is sent only from 3.18
                    // on. A version string that System.Version cannot parse makes the method
                    // return false through the outer catch.
                    if (new Version(_Device.FirmwareVersion) >= new Version("3.18"))
                    {
                        //HTTPS 打开/关闭标志
                        {
                            isSuccess = false;
                            string cmdType = "CMD";
                            var result = Helper.TryExecutCMD(cmdType, string.Format("*{0},200,{1}#", Password,
                              deviceConfig.IsHttp ? 1 : 0));
                            if (!string.IsNullOrEmpty(result))
                            {
                                string[] status = null;
                                Dictionary<string, string> keyValues = null;
                                if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                                {
                                    isSuccess = true;
                                }
                            }
                            if (!isSuccess)
                            {
                                return false;
                            }
                            Thread.Sleep(WaitTime);
                        }
                    }
                    //保存配置
                    {
                        isSuccess = false;
                        string cmdType = "CMD";
                        // The save command comes after all settings and before the tags, and it is
                        // followed by 3000 ms.
                        var result = Helper.TryExecutCMD(cmdType, string.Format("*{0},146,1#", Password));
                        if (!string.IsNullOrEmpty(result))
                        {
                            string[] status = null;
                            Dictionary<string, string> keyValues = null;
                            if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                            {
                                isSuccess = true;
                            }
                        }
                        if (!isSuccess)
                        {
                            return false;
                        }
                        Thread.Sleep(3000);
                    }
                    //添加标签
                    {
                        // Tag addition works as in the cellular writers: three attempts per tag,
                        // 3000 ms after each tag, and a stop at the first tag that keeps failing.
                        isSuccess = true;
                        string cmdType = "CMD";
                        if (deviceConfig.TagList != null && deviceConfig.TagList.Count > 0)
                        {
                            foreach (var item in deviceConfig.TagList)
                            {
                                var isSuccessItem = false;
                                for (int i = 0; i < 3; i++)
                                {
                                    var result = Helper.ExecutCMD(cmdType, string.Format("*{0},144,{1},{2},{3}#", Password,
                                     item.Type, item.Channel, item.TagID), true);
                                    if (!string.IsNullOrEmpty(result))
                                    {
                                        string[] status = null;
                                        Dictionary<string, string> keyValues = null;
                                        if (Helper.GetCMDStatus(cmdType, result, out status, out keyValues))
                                        {
                                            isSuccessItem = true;
                                            break;
                                        }
                                    }
                                }
                                Thread.Sleep(3000);
                                if (!isSuccessItem)
                                {
                                    isSuccess = false;
                                    break;
                                }
                            }
                        }
                        if (!isSuccess)
                        {
                            return false;
                        }
                        Thread.Sleep(WaitTime);
                    }
                }
                // Reached only when every step of the chosen mode succeeded.
                return true;
            }
            catch (Exception) { }
            // Exceptions are not logged here; a caller sees only false.
            return false;
        }
        #endregion

        #region RD07 WiFi
        /// <summary>
        /// 获取设备配置 RD07 WiFi
        /// </summary>
        /// <returns></returns>
        public DeviceConfig GetDeviceConfig_RD07WiFi()
        {
            // RD07 Wi-Fi reads through the RD06 Wi-Fi routine, including its firmware gate.
            return GetDeviceConfig_RD06WiFi();
        }

        /// <summary>
        /// 设置设备配置 RD07 WiFi
        /// </summary>
        /// <param name="deviceConfig"></param>
        /// <returns></returns>
        public bool SetDeviceConfig_RD07WiFi(DeviceConfig deviceConfig, bool isQuick)
        {
            // RD07 Wi-Fi writes through the RD06 Wi-Fi routine.
            return SetDeviceConfig_RD06WiFi(deviceConfig, isQuick);
        }
        #endregion

        /// <summary>
        /// DeviceService declares no interfaces, so callers invoke Dispose directly rather than
        /// through a using statement.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // ExitConfiguration catches its own exceptions, so Helper.Dispose still runs when
                // leaving configuration mode fails. Disposing always spends at least WaitTime, one
                // second, inside ExitConfiguration before the helper is released.
                ExitConfiguration();
                Helper.Dispose();
            }
            catch (Exception ex) { _logUtil.Error(MethodBase.GetCurrentMethod().Name, ex.Message); }

        }
    }
}
