/*
 * Drives a device over a serial port with text commands of two shapes: queries starting with # and
 * set commands shaped *password,code,values#. For each command, the helper's GetCMDStatus checks
 * the reply and parses it into a key/value dictionary. GetDeviceBaseInfo must run first, because
 * it creates and caches the _Device record whose DType later selects the per-model read and write
 * routines. GetDeviceConfig and SetDeviceConfig re-query SystemInfo through CheckEquipment before
 * dispatching, so they act only on the same identified device. Readers fill the cached object step
 * by step and writers send one setting per step, with a WaitTime pause (1000 ms) after most
 * confirmed steps. Raw received text is re-published through OnRevData, and Dispose leaves
 * configuration mode before releasing the port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;

namespace PritaLia.Engine
{
    /// <summary>
    /// Holds one serial connection and the device record learned from it. Every public operation
    /// runs on the calling thread and sleeps between commands, so a full configuration read or
    /// write blocks that thread for many seconds.
    /// </summary>
    public class DeviceService
    {
        /// <summary>
        /// Serial transport, built and started in the constructor. Every command in the class goes
        /// through it, and Dispose releases it.
        /// </summary>
        private PritaLia.SerialPortUtility.SerialPortHelper Helper;
        /// <summary>
        /// Cached device record, null until GetDeviceBaseInfo parses a SystemInfo reply. It is
        /// created as a DeviceConfig, which is what lets the per-model readers cast it back; those
        /// readers then write their results into this same object.
        /// </summary>
        private PritaLia.Model.Device _Device;

        #region //Event
        /// <summary>
        /// Carries each raw string the helper reports, re-published unchanged so callers can watch
        /// traffic without holding the helper.
        /// </summary>
        public event Action<string> OnRevData;
        #endregion

        /// <summary>
        /// Logger used by the methods that report exceptions; most configuration readers and
        /// writers return their failure result without writing to it.
        /// </summary>
        private PritaLia.Common.LogUtil _logUtil = new PritaLia.Common.LogUtil(typeof(DeviceService));

        /// <summary>
        /// 等待时间
        /// </summary>
        private readonly int WaitTime = 1000;

        /// <summary>
        /// 设备密码
        /// </summary>
        public string Password = "000000";


        /// <summary>
        /// Opens the connection at construction time: it builds the helper from the port name and
        /// baud rate, attaches the forwarding handler, then starts the helper.
        /// </summary>
        public DeviceService(string portName, int baudRate)
        {
            Helper = new SerialPortUtility.SerialPortHelper(portName, baudRate);
            // The lambda reads OnRevData each time it fires, so subscribers added after
            // construction still receive data. With no subscriber attached, the null-conditional
            // call does nothing.
            Helper.OnRevData += (data) => { OnRevData?.Invoke(data); };

            // Start runs last, so the forwarding handler is already attached when the helper
            // begins.
            Helper.Start();
        }

        /// <summary>
        /// Moves the device into configuration mode in two confirmed steps: first leave debug, then
        /// enter configuration. The result is true only when both replies are non-empty and pass
        /// GetCMDStatus. A failed first step returns false without sending the second command, and
        /// any exception also gives false.
        /// </summary>
        public bool InConfiguration()
        {
            try
            {
                // hasData records whether the current step's reply was confirmed. It is reset
                // before each step, so one step's success never carries over to the next.
                bool hasData = false;

                #region //DEBUG
                string partType = "Debug";
                // Uses ExecutCMD with its third argument set to true rather than TryExecutCMD. The
                // returned text is the only thing inspected.
                string resData = Helper.ExecutCMD(partType, "#Debug,Exit", true);
                if (!string.IsNullOrEmpty(resData))
                {
                    string[] items;
                    Dictionary<string, string> dataDic;
                    // items and dataDic are required by the call but are not read here; only the
                    // boolean status decides the step.
                    if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                    {
                        hasData = true;
                    }
                }

                // An unconfirmed debug exit stops here, so configuration is never requested while
                // the first step is in doubt.
                if (!hasData)
                {
                    return false;
                }
                #endregion

                #region //CONFIGURATION
                hasData = false;
                partType = "Configuration";
                // Entering configuration is attempted only after the debug exit has been confirmed
                // above.
                resData = Helper.ExecutCMD(partType, "#Configuration", true);
                if (!string.IsNullOrEmpty(resData))
                {
                    string[] items;
                    Dictionary<string, string> dataDic;
                    if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                    {
                        hasData = true;
                    }
                }

                if (!hasData)
                {
                    return false;
                }
                #endregion

                // Reached only when both steps were confirmed in order.
                return true;
            }
            catch (Exception) { }
            // Reached after any exception; the exception is dropped without logging and the caller
            // sees plain false.
            return false;
        }

        /// <summary>
        /// Reverses InConfiguration in the opposite order: leave configuration, pause WaitTime,
        /// then send #Debug. Neither reply is read, so true only means no exception was thrown
        /// while sending.
        /// </summary>
        public bool ExitConfiguration()
        {
            try
            {
                #region //CONFIGURATION
                string partType = "Configuration";
                // Called without the third argument used in InConfiguration; whatever comes back
                // is discarded.
                Helper.ExecutCMD(partType, "#Configuration,Exit");
                // Separates the two mode commands by one second, so #Debug is not sent while the
                // configuration exit is still being handled.
                Thread.Sleep(WaitTime);
                #endregion

                #region //DEBUG
                partType = "Debug";
                // Re-enters debug mode, undoing the #Debug,Exit sent by InConfiguration.
                Helper.ExecutCMD(partType, "#Debug");
                #endregion

                // True regardless of what the device answered, since no reply was checked.
                return true;
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Queries SystemInfo and fills the cached _Device with model, firmware version, IMEI, lock
        /// state, mode and debugging flag. It returns that cached object on success. It returns
        /// null when the reply is empty, fails GetCMDStatus, has no dictionary, or an exception
        /// occurs (logged). Call it before any configuration read or write, since those refuse to
        /// run while _Device is null.
        /// </summary>
        public PritaLia.Model.Device GetDeviceBaseInfo()
        {
            try
            {
                #region //CMD(GET)
                string partType = "SystemInfo";
                // The reply must be non-empty and pass GetCMDStatus before any field is touched,
                // so a failed query leaves _Device as it was.
                string resData = Helper.TryExecutCMD(partType, "#SystemInfo");
                if (!string.IsNullOrEmpty(resData))
                {
                    string[] items;
                    Dictionary<string, string> dataDic;
                    if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                    {
                        // A confirmed status without a dictionary still returns null, so callers
                        // cannot tell it apart from a failed query.
                        if (dataDic != null)
                        {
                            if (_Device == null)
                            {
                                // Created only once. Later calls update the same object, so any
                                // key missing from a new reply keeps the value from an earlier
                                // call.
                                _Device = new PritaLia.Model.DeviceConfig();
                            }
                            if (dataDic.ContainsKey("Type"))
                            {
                                // Type is split on underscores and each part is compared whole.
                                // For example, RD06_4G gives {RD06, 4G}, which selects RD06_4G,
                                // and RD07_WIFI/LAN gives {RD07, WIFI/LAN}, which selects
                                // RD07_WiFi.
                                string[] type = dataDic["Type"].Split('_');

                                // A model part found without GSM, 4G or WIFI/LAN as a separate
                                // part leaves DType unchanged: its default on a fresh object, or
                                // the previous value on later calls.
                                if (type.Contains<string>("RD06"))
                                {
                                    if (type.Contains<string>("GSM"))
                                    {
                                        _Device.DType = Model.DeviceType.RD06;
                                    }
                                    else if (type.Contains<string>("4G"))
                                    {
                                        _Device.DType = Model.DeviceType.RD06_4G;
                                    }
                                    else if (type.Contains<string>("WIFI/LAN"))
                                    {
                                        _Device.DType = Model.DeviceType.RD06_WiFi;
                                    }
                                }
                                else if (type.Contains<string>("RD07"))
                                {
                                    // RD07 is tested only when RD06 is absent, so a type
                                    // containing both parts is treated as RD06.
                                    if (type.Contains<string>("GSM"))
                                    {
                                        _Device.DType = Model.DeviceType.RD07;
                                    }
                                    else if (type.Contains<string>("4G"))
                                    {
                                        _Device.DType = Model.DeviceType.RD07_4G;
                                    }
                                    else if (type.Contains<string>("WIFI/LAN"))
                                    {
                                        _Device.DType = Model.DeviceType.RD07_WiFi;
                                    }
                                }
                                else
                                {
                                    // Only a type naming neither RD06 nor RD07 becomes Unknown.
                                    // CheckEquipment then fails, and every configuration read and
                                    // write stops before sending anything.
                                    _Device.DType = Model.DeviceType.Unknown;
                                }
                            }
                            if (dataDic.ContainsKey("Ver"))
                            {
                                // The firmware version is stored as text and is not parsed or
                                // compared anywhere in this class.
                                _Device.FirmwareVersion = dataDic["Ver"].ToString();
                            }
                            if (dataDic.ContainsKey("IMEI"))
                            {
                                // The IMEI becomes DeviceID, the identity CheckEquipment compares
                                // on every later configuration call.
                                _Device.DeviceID = dataDic["IMEI"].ToString();
                            }
                            if (dataDic.ContainsKey("Password"))
                            {
                                // Only the exact text Enable counts; any other value, including a
                                // different letter case, gives false.
                                _Device.IsLocked = dataDic["Password"].ToString() == "Enable" ? true : false;
                            }
                            if (dataDic.ContainsKey("Mode"))
                            {
                                // Mode is matched against three exact strings. Every other value,
                                // including an empty one, is treated as Working.
                                if (dataDic["Mode"].ToString() == "Sleep")
                                {
                                    _Device.Mode = Model.DeviceMode.Sleep;
                                }
                                else if (dataDic["Mode"].ToString() == "Configuration")
                                {
                                    _Device.Mode = Model.DeviceMode.Configuration;
                                }
                                else if (dataDic["Mode"].ToString() == "OTA")
                                {
                                    _Device.Mode = Model.DeviceMode.OTA;
                                }
                                else
                                {
                                    _Device.Mode = Model.DeviceMode.Working;
                                }
                            }
                            if (dataDic.ContainsKey("Debugging"))
                            {
                                // Same exact-Enable rule as the lock flag. CheckEquipment refuses
                                // to continue while the device reports debugging enabled.
                                _Device.Debugging = dataDic["Debugging"].ToString() == "Enable" ? true : false;
                            }

                            // Returns the cached object itself, not a copy, so callers share state
                            // with the later configuration readers.
                            return _Device;
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // The failure is logged with the method name and message, then null is returned
                // below.
                _logUtil.Error(MethodBase.GetCurrentMethod().Name, ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Sends the candidate password in a #Password query and returns true when the reply passes
        /// GetCMDStatus. The Password field used by all set commands is not changed here, so later
        /// writes keep using whatever that field holds until a caller assigns it.
        /// </summary>
        public bool VerifyPassword(string password)
        {
            try
            {
                #region //VerifyPassword
                string partType = "Password";
                // The password is inserted verbatim after a comma; for example, 123456 is sent as
                // #Password,123456.
                string resData = Helper.TryExecutCMD(partType, string.Format("#Password,{0}", password));
                if (!string.IsNullOrEmpty(resData))
                {
                    string[] items;
                    Dictionary<string, string> dataDic;
                    if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                    {
                        // Only the status matters; the parsed items and dictionary are not read.
                        return true;
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                _logUtil.Error(MethodBase.GetCurrentMethod().Name, ex.Message);
            }
            // Empty reply, failed status or a logged exception all end here with false.
            return false;
        }

        /// <summary>
        /// 清空FLASH
        /// </summary>
        public bool ClearFlash()
        {
            // Clears flash by sending code 500 with the stored password through ExecutLongCMD,
            // which is given 60000 as its last argument. After a confirmed reply the method sleeps
            // another 30 000 ms before returning true, so the calling thread is held for at least
            // 30 seconds on success.
            try
            {
                #region //CMD(SET)
                string partType = "CMD";
                // With Password 000000 the command text is *000000,500#.
                string resData = Helper.ExecutLongCMD(partType, string.Format("*{0},500#", Password), 60000);
                if (!string.IsNullOrEmpty(resData))
                {
                    string[] items;
                    Dictionary<string, string> dataDic;
                    if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                    {
                        // The 30-second pause happens only after a confirmed reply; an empty or
                        // unconfirmed reply returns false at once.
                        Thread.Sleep(30000);
                        return true;
                    }
                }
                #endregion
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
        public bool Reset()
        {
            // Resets the device with the same pattern as ClearFlash: a long command with 60000 as
            // its last argument, then a 30 000 ms pause after a confirmed reply. Exceptions are
            // logged and give false.
            try
            {
                #region //CMD(SET)
                string partType = "CMD";
                // With Password 000000 the command text is *000000,990,099#.
                string resData = Helper.ExecutLongCMD(partType, string.Format("*{0},990,099#", Password), 60000);
                if (!string.IsNullOrEmpty(resData))
                {
                    string[] items;
                    Dictionary<string, string> dataDic;
                    if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                    {
                        // As in ClearFlash, the wait runs only on success, so a false result comes
                        // back without the delay.
                        Thread.Sleep(30000);
                        return true;
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                _logUtil.Error(MethodBase.GetCurrentMethod().Name, ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Sends #DU through CMD, which discards the reply and logs its own exceptions without
        /// rethrowing. True here therefore means only that sending was attempted.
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

        /// <summary>
        /// Guard run before every configuration read or write. It requires a recognised model,
        /// re-queries SystemInfo, and confirms that the device on the port is still the one cached
        /// and is not in debugging. True only when the fresh reply parsed and neither condition
        /// failed.
        /// </summary>
        private bool CheckEquipment()
        {
            // Without GetDeviceBaseInfo having recognised a model, the check fails before any
            // command is sent.
            if (_Device == null || _Device.DType == Model.DeviceType.Unknown)
            {
                return false;
            }

            // Starts false, so every path that does not reach the final assignment (empty reply,
            // failed status, null dictionary, exception) returns false.
            bool hasData = false;
            try
            {
                #region //CMD(GET)
                string partType = "SystemInfo";
                // A fresh query rather than the cached values, because the device on the port may
                // have been swapped since _Device was filled.
                string resData = Helper.TryExecutCMD(partType, "#SystemInfo");
                if (!string.IsNullOrEmpty(resData))
                {
                    string[] items;
                    Dictionary<string, string> dataDic;
                    if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                    {
                        if (dataDic != null)
                        {
                            if (dataDic.ContainsKey("IMEI"))
                            {
                                string _ReplacementDevice = dataDic["IMEI"].ToString();
                                // A mismatch fails only when an IMEI was cached. A blank cached
                                // DeviceID, or a reply without an IMEI key, lets any device pass
                                // this part. Example: cached 111 against reply 222 fails, while
                                // cached blank against reply 222 passes.
                                if (!string.IsNullOrWhiteSpace(_Device.DeviceID) && _Device.DeviceID != _ReplacementDevice)
                                {
                                    return false;
                                }
                            }

                            if (dataDic.ContainsKey("Debugging"))
                            {
                                bool _Debugging = dataDic["Debugging"].ToString() == "Enable" ? true : false;
                                // Debugging set to Enable fails the check, so configuration cannot
                                // be read or written while the device reports debugging.
                                if (_Debugging)
                                {
                                    return false;
                                }
                            }

                            // Set only after both identity and debugging checks passed on a parsed
                            // reply.
                            hasData = true;
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Exceptions are logged, and hasData, still false, is returned.
                _logUtil.Error(MethodBase.GetCurrentMethod().Name, ex.Message);
            }
            return hasData;
        }

        /// <summary>
        /// 获取设备配置
        /// </summary>
        public Model.ErrorCode GetDeviceConfig(out Model.DeviceConfig deviceConfig)
        {
            // Assigned before any return, so the out parameter is null on every failure path.
            deviceConfig = null;

            // NoConnection here means only that GetDeviceBaseInfo has not produced a record yet;
            // no command has been sent.
            if (_Device == null)
            {
                return Model.ErrorCode.NoConnection;
            }

            // Every CheckEquipment failure maps to UserReplacementDevice, not only a changed IMEI.
            // That includes an Unknown model, debugging enabled, no reply, or an exception inside
            // the check.
            if (!CheckEquipment())
            {
                return Model.ErrorCode.UserReplacementDevice;
            }

            #region//机型
            // DType picks the per-model reader. The RD07 variants delegate to the RD06 readers of
            // the same radio kind. A DType matching none of the six branches leaves deviceConfig
            // null, which becomes Error below.
            if (_Device.DType == Model.DeviceType.RD06)
            {
                deviceConfig = GetDeviceConfig_RD06();
            }
            else if (_Device.DType == Model.DeviceType.RD06_4G)
            {
                deviceConfig = GetDeviceConfig_RD064G();
            }
            else if (_Device.DType == Model.DeviceType.RD07)
            {
                deviceConfig = GetDeviceConfig_RD07();
            }
            else if (_Device.DType == Model.DeviceType.RD07_4G)
            {
                deviceConfig = GetDeviceConfig_RD074G();
            }
            else if (_Device.DType == Model.DeviceType.RD06_WiFi)
            {
                deviceConfig = GetDeviceConfig_RD06WiFi();
            }
            else if (_Device.DType == Model.DeviceType.RD07_WiFi)
            {
                deviceConfig = GetDeviceConfig_RD07WiFi();
            }
            #endregion

            // OK depends only on the reader returning an object. That object is the cached _Device
            // itself, so the caller holds a shared reference that later reads will keep changing.
            if (deviceConfig != null)
            {
                return Model.ErrorCode.OK;
            }

            // Covers both a reader that failed partway and a DType with no branch.
            return Model.ErrorCode.Error;
        }

        /// <summary>
        /// Same guards and model dispatch as GetDeviceConfig, followed by the matching writer.
        /// isQuick is passed through unchanged, and each writer decides what a quick write covers.
        /// Returns OK only when the writer reports every command confirmed; deviceConfig is not
        /// checked for null here, so a null reaches the writer.
        /// </summary>
        public Model.ErrorCode SetDeviceConfig(Model.DeviceConfig deviceConfig, bool isQuick)
        {
            if (_Device == null)
            {
                return Model.ErrorCode.NoConnection;
            }

            // Identity is re-confirmed before writing, so settings are not pushed to a device
            // other than the one read earlier.
            if (!CheckEquipment())
            {
                return Model.ErrorCode.UserReplacementDevice;
            }

            // Stays false when DType matches no branch, which gives Error.
            bool hasData = false;
            #region//机型
            if (_Device.DType == Model.DeviceType.RD06)
            {
                hasData = SetDeviceConfig_RD06(deviceConfig, isQuick);
            }
            else if (_Device.DType == Model.DeviceType.RD06_4G)
            {
                hasData = SetDeviceConfig_RD064G(deviceConfig, isQuick);
            }
            else if (_Device.DType == Model.DeviceType.RD07)
            {
                hasData = SetDeviceConfig_RD07(deviceConfig, isQuick);
            }
            else if (_Device.DType == Model.DeviceType.RD07_4G)
            {
                hasData = SetDeviceConfig_RD074G(deviceConfig, isQuick);
            }
            else if (_Device.DType == Model.DeviceType.RD06_WiFi)
            {
                hasData = SetDeviceConfig_RD06WiFi(deviceConfig, isQuick);
            }
            else if (_Device.DType == Model.DeviceType.RD07_WiFi)
            {
                hasData = SetDeviceConfig_RD07WiFi(deviceConfig, isQuick);
            }
            #endregion

            if (hasData)
            {
                return Model.ErrorCode.OK;
            }
            return Model.ErrorCode.Error;
        }

        #region //
        /// <summary>
        /// Reads the cellular model's settings with a fixed sequence of queries, each a three-digit
        /// code appended to #D5 (for example, #D5015). A step succeeds when its reply is non-empty
        /// and passes GetCMDStatus, and the first failed step returns null. Values are written into
        /// the cached object as each step succeeds, so a failure partway leaves the earlier fields
        /// already changed. Twelve steps mean the pauses alone add 11 × 1000 ms + 3000 ms = 14 s.
        /// </summary>
        public Model.DeviceConfig GetDeviceConfig_RD06()
        {
            if (_Device == null)
            {
                return null;
            }

            try
            {
                // A reference cast, not a copy: devConfig and _Device are the same object. If
                // _Device was not created as a DeviceConfig, the cast throws and the outer catch
                // returns null.
                Model.DeviceConfig devConfig = (Model.DeviceConfig)_Device;

                bool hasData = false;

                #region //APN
                // Reset at the start of every step, so each reply is judged on its own.
                hasData = false;
                string partType = "CMD";
                // Query 011 fills APN, user name and password as text, so this step needs no inner
                // try. A key absent from the reply leaves the previous value.
                string resData = Helper.TryExecutCMD(partType, string.Format("#D5{0}", "011"));
                if (!string.IsNullOrEmpty(resData))
                {
                    string[] items;
                    Dictionary<string, string> dataDic;
                    if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                    {
                        if (dataDic.ContainsKey("APNnumber"))
                        {
                            devConfig.APN = dataDic["APNnumber"].ToString();
                        }
                        if (dataDic.ContainsKey("Username"))
                        {
                            devConfig.APNName = dataDic["Username"].ToString();
                        }
                        if (dataDic.ContainsKey("Password"))
                        {
                            devConfig.APNPassword = dataDic["Password"].ToString();
                        }

                        hasData = true;
                    }
                }

                // An unconfirmed step returns null immediately; the remaining queries are not
                // sent.
                if (!hasData)
                {
                    return null;
                }
                // The pause follows each confirmed step before the next query goes out.
                Thread.Sleep(WaitTime);
                #endregion

                #region //IP/PORT
                hasData = false;
                partType = "CMD";
                // Query 015 gives the server address and port. The address is stored whether it is
                // an IP or a domain name.
                resData = Helper.TryExecutCMD(partType, string.Format("#D5{0}", "015"));
                if (!string.IsNullOrEmpty(resData))
                {
                    string[] items;
                    Dictionary<string, string> dataDic;
                    if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                    {
                        if (dataDic.ContainsKey("IP/Domain Name"))
                        {
                            devConfig.IP = dataDic["IP/Domain Name"].ToString();
                        }
                        // The inner try makes a non-numeric port harmless: Port keeps its earlier
                        // value and the step still counts as successful. Convert.ToInt32 throws on
                        // empty or non-numeric text.
                        try
                        {
                            if (dataDic.ContainsKey("Port"))
                            {
                                devConfig.Port = Convert.ToInt32(dataDic["Port"].ToString());
                            }
                        }
                        catch (Exception) { }

                        hasData = true;
                    }
                }

                if (!hasData)
                {
                    return null;
                }
                Thread.Sleep(WaitTime);
                #endregion

                #region //TimeInterval
                hasData = false;
                partType = "CMD";
                // Query 018 fills Interval from the lower-case key timeinterval. A bad number
                // leaves Interval unchanged without failing the step, as with the port.
                resData = Helper.TryExecutCMD(partType, string.Format("#D5{0}", "018"));
                if (!string.IsNullOrEmpty(resData))
                {
                    string[] items;
                    Dictionary<string, string> dataDic;
                    if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                    {
                        try
                        {
                            if (dataDic.ContainsKey("timeinterval"))
                            {
                                devConfig.Interval = Convert.ToInt32(dataDic["timeinterval"].ToString());
                            }
                        }
                        catch (Exception) { }

                        hasData = true;
                    }
                }

                if (!hasData)
                {
                    return null;
                }
                Thread.Sleep(WaitTime);
                #endregion

                #region //TcpUdp
                hasData = false;
                partType = "CMD";
                // Query 019 stores the integer under the TCP key as given; this class does not map
                // it to a protocol name.
                resData = Helper.TryExecutCMD(partType, string.Format("#D5{0}", "019"));
                if (!string.IsNullOrEmpty(resData))
                {
                    string[] items;
                    Dictionary<string, string> dataDic;
                    if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                    {
                        try
                        {
                            if (dataDic.ContainsKey("TCP"))
                            {
                                devConfig.TcpUdp = Convert.ToInt32(dataDic["TCP"].ToString());
                            }
                        }
                        catch (Exception) { }

                        hasData = true;
                    }
                }

                if (!hasData)
                {
                    return null;
                }
                Thread.Sleep(WaitTime);
                #endregion

                #region SerialPort
                hasData = false;
                partType = "CMD";
                // Query 040 supplies the four serial values used by the 040 set command.
                resData = Helper.TryExecutCMD(partType, string.Format("#D5{0}", "040"));
                if (!string.IsNullOrEmpty(resData))
                {
                    string[] items;
                    Dictionary<string, string> dataDic;
                    if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                    {
                        try
                        {
                            if (dataDic.ContainsKey("BaudRate"))
                            {
                                // All four conversions share one try, so a bad value stops the
                                // ones after it. For example, if WordLength is not numeric,
                                // BaudRate is updated but DataBits, NumberOfStopBits and Paritybit
                                // keep their old values.
                                devConfig.BandRate = Convert.ToInt32(dataDic["BaudRate"].ToString());
                            }
                            if (dataDic.ContainsKey("WordLength"))
                            {
                                devConfig.DataBits = Convert.ToInt32(dataDic["WordLength"].ToString());
                            }
                            if (dataDic.ContainsKey("StopBits"))
                            {
                                devConfig.NumberOfStopBits = Convert.ToInt32(dataDic["StopBits"].ToString());
                            }
                            if (dataDic.ContainsKey("Parity"))
                            {
                                devConfig.Paritybit = Convert.ToInt32(dataDic["Parity"].ToString());
                            }
                        }
                        catch (Exception) { }

                        hasData = true;
                    }
                }

                if (!hasData)
                {
                    return null;
                }
                Thread.Sleep(WaitTime);
                #endregion

                #region //RS485
                hasData = false;
                partType = "CMD";
                // Query 041 fills RS485_WorkingMode from the state key, with the same
                // keep-old-value rule on bad numbers.
                resData = Helper.TryExecutCMD(partType, string.Format("#D5{0}", "041"));
                if (!string.IsNullOrEmpty(resData))
                {
                    string[] items;
                    Dictionary<string, string> dataDic;
                    if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                    {
                        try
                        {
                            if (dataDic.ContainsKey("state"))
                            {
                                devConfig.RS485_WorkingMode = Convert.ToInt32(dataDic["state"].ToString());
                            }
                        }
                        catch (Exception) { }
                        hasData = true;
                    }
                }

                if (!hasData)
                {
                    return null;
                }
                Thread.Sleep(WaitTime);
                #endregion

                #region //RS485
                hasData = false;
                partType = "CMD";
                // The RS485 address is kept as text, so leading zeros in the reply are preserved,
                // unlike the integer fields.
                resData = Helper.TryExecutCMD(partType, string.Format("#D5{0}", "042"));
                if (!string.IsNullOrEmpty(resData))
                {
                    string[] items;
                    Dictionary<string, string> dataDic;
                    if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                    {
                        if (dataDic.ContainsKey("Add"))
                        {
                            devConfig.RS485_Address = dataDic["Add"].ToString();
                        }
                        hasData = true;
                    }
                }

                if (!hasData)
                {
                    return null;
                }
                Thread.Sleep(WaitTime);
                #endregion

                #region //RS485
                hasData = false;
                partType = "CMD";
                // Queries 043 and 044 both reply with a key named time. The step, not the key,
                // decides whether the value becomes RereadTime or TagAliveTime.
                resData = Helper.TryExecutCMD(partType, string.Format("#D5{0}", "043"));
                if (!string.IsNullOrEmpty(resData))
                {
                    string[] items;
                    Dictionary<string, string> dataDic;
                    if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                    {
                        try
                        {
                            if (dataDic.ContainsKey("time"))
                            {
                                devConfig.RereadTime = Convert.ToInt32(dataDic["time"].ToString());
                            }
                        }
                        catch (Exception) { }
                        hasData = true;
                    }
                }

                if (!hasData)
                {
                    return null;
                }
                Thread.Sleep(WaitTime);
                #endregion

                #region //RS485
                hasData = false;
                partType = "CMD";
                resData = Helper.TryExecutCMD(partType, string.Format("#D5{0}", "044"));
                if (!string.IsNullOrEmpty(resData))
                {
                    string[] items;
                    Dictionary<string, string> dataDic;
                    if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                    {
                        try
                        {
                            if (dataDic.ContainsKey("time"))
                            {
                                devConfig.TagAliveTime = Convert.ToInt32(dataDic["time"].ToString());
                            }
                        }
                        catch (Exception) { }
                        hasData = true;
                    }
                }

                if (!hasData)
                {
                    return null;
                }
                Thread.Sleep(WaitTime);
                #endregion

                #region //HTTP
                hasData = false;
                partType = "CMD";
                // Query 200 sets the HTTP flag from its state key.
                resData = Helper.TryExecutCMD(partType, string.Format("#D5{0}", "200"));
                if (!string.IsNullOrEmpty(resData))
                {
                    string[] items;
                    Dictionary<string, string> dataDic;
                    if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                    {
                        if (dataDic.ContainsKey("state"))
                        {
                            // Only the exact text 01 means enabled; any other state reads as
                            // false.
                            devConfig.IsHttp = dataDic["state"].ToString() == "01" ? true : false;
                        }
                        hasData = true;
                    }
                }

                if (!hasData)
                {
                    return null;
                }
                Thread.Sleep(WaitTime);
                #endregion

                #region //Proxy
                hasData = false;
                partType = "CMD";
                // Query 201 reports the proxy state, address and port in one reply.
                resData = Helper.TryExecutCMD(partType, string.Format("#D5{0}", "201"));
                if (!string.IsNullOrEmpty(resData))
                {
                    string[] items;
                    Dictionary<string, string> dataDic;
                    if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                    {
                        // Proxy address and port are read only when state is 01. Otherwise ProxyIP
                        // and ProxyPort keep whatever they held before, even when the device
                        // reports the proxy off.
                        if (dataDic.ContainsKey("state") && dataDic["state"].ToString() == "01")
                        {
                            if (dataDic.ContainsKey("IP/Domain Name"))
                            {
                                devConfig.ProxyIP = dataDic["IP/Domain Name"].ToString();
                            }
                            try
                            {
                                if (dataDic.ContainsKey("Port"))
                                {
                                    devConfig.ProxyPort = Convert.ToInt32(dataDic["Port"].ToString());
                                }
                            }
                            catch (Exception) { }
                        }
                        hasData = true;
                    }
                }

                if (!hasData)
                {
                    return null;
                }
                Thread.Sleep(WaitTime);
                #endregion

                #region //TagList
                hasData = false;
                partType = "CMD";
                // Query 147 returns one line per tag, so the list is parsed from the raw reply
                // text rather than from dataDic.
                resData = Helper.TryExecutCMD(partType, string.Format("#D5{0}", "147"));
                if (!string.IsNullOrEmpty(resData))
                {
                    string[] items;
                    Dictionary<string, string> dataDic;
                    if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                    {
                        List<Model.TAG> TagList = new List<Model.TAG>();
                        try
                        {
                            // Full-width colons are normalised to ASCII first. Splitting on each
                            // character of Environment.NewLine turns a \r\n pair into two
                            // separators, and the empty entries this produces are skipped by the
                            // next check.
                            foreach (var line in resData.Replace("：", ":").Split(Environment.NewLine.ToCharArray()))
                            {
                                if (!string.IsNullOrEmpty(line) && line.Contains(":"))
                                {
                                    int _ic = line.IndexOf(":");
                                    // A line counts as a tag when the text before its first colon,
                                    // trimmed, equals Type ignoring case.
                                    if (_ic > 0 && line.Substring(0, _ic).Trim().ToUpper() == "Type".ToUpper())
                                    {
                                        try
                                        {
                                            Model.TAG _TAG = new Model.TAG();
                                            // IDs are numbered 1, 2, 3 in parse order; they are
                                            // not taken from the device.
                                            _TAG.ID = TagList.Count + 1;
                                            // Fields are cut at fixed widths after their labels.
                                            // For Type:01,Channel:02,Tag ID:12345678, Type: sits
                                            // at 0, so two characters from 5 give 01, converted to
                                            // 1. Channel: sits at 8, so characters 16 and 17 give
                                            // 02. Tag ID: sits at 19, so eight characters from 26
                                            // give 12345678. A line too short for any cut throws,
                                            // and the inner catch drops only that tag.
                                            _TAG.Type = Convert.ToInt32(line.Substring(line.IndexOf("Type:") + 5, 2).Trim());
                                            _TAG.Channel = line.Substring(line.IndexOf("Channel:") + 8, 2).Trim();
                                            _TAG.TagID = line.Substring(line.IndexOf("Tag ID:") + 7, 8).Trim();
                                            TagList.Add(_TAG);
                                        }
                                        catch (Exception) { }
                                    }
                                }
                            }
                        }
                        catch (Exception) { }

                        // Stores the parsed list only when at least one tag survived parsing.
                        if (TagList.Count > 0)
                        {
                            devConfig.TagList = TagList;
                        }
                        else
                        {
                            // An empty result is stored as null rather than an empty list. The
                            // writers treat null and empty alike and send no tags.
                            devConfig.TagList = null;
                        }

                        hasData = true;
                    }
                }

                if (!hasData)
                {
                    return null;
                }
                // A 3000 ms pause, longer than the usual WaitTime, ends the last step.
                Thread.Sleep(3000);
                #endregion

                // Returns the cached object, now updated by every step.
                return devConfig;
            }
            catch (Exception ex)
            {
            }
            // Reached on any exception from the cast or from a parse outside the inner tries;
            // nothing is logged.
            return null;
        }

        /// <summary>
        /// Writes settings as set commands shaped *password,code,values#. A quick write sends only
        /// the three-field APN command. A full write sends APN with type and auth, then address,
        /// interval, transport, serial, four RS485 settings, HTTP, proxy, the 146 command, and
        /// finally each tag. Each step must be confirmed or the method returns false at once, and
        /// commands already sent are not undone. Any exception, for example from a null
        /// deviceConfig or a null RS485_Address, returns false without logging.
        /// </summary>
        public bool SetDeviceConfig_RD06(Model.DeviceConfig deviceConfig, bool isQuick)
        {
            if (_Device == null)
            {
                return false;
            }

            try
            {
                // Quick mode covers only the APN step; neither the 146 command nor the tags are
                // sent in that branch.
                if (isQuick)
                {
                    bool hasData = false;

                    #region //APN & auth
                    hasData = false;
                    string partType = "CMD";
                    // Sends APN, user name and password only. With Password 000000, APN internet
                    // and empty name and password, the text is *000000,011,internet,,#.
                    string resData = Helper.TryExecutCMD(partType, string.Format("*{0},{1},{2},{3},{4}#", Password, "011", deviceConfig.APN, deviceConfig.APNName, deviceConfig.APNPassword));
                    if (!string.IsNullOrEmpty(resData))
                    {
                        string[] items;
                        Dictionary<string, string> dataDic;
                        if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                        {
                            hasData = true;
                        }
                    }

                    if (!hasData)
                    {
                        return false;
                    }
                    Thread.Sleep(WaitTime);
                    #endregion
                }
                else
                {
                    // Full mode runs every step below in a fixed order, each confirmed before the
                    // next.
                    bool hasData = false;

                    #region //APN & auth
                    hasData = false;
                    string partType = "CMD";
                    // Adds APNType and APNAuthType as the sixth and seventh fields.
                    string resData = Helper.TryExecutCMD(partType, string.Format("*{0},{1},{2},{3},{4},{5},{6}#", Password, "011", deviceConfig.APN, deviceConfig.APNName, deviceConfig.APNPassword, deviceConfig.APNType, deviceConfig.APNAuthType));
                    if (!string.IsNullOrEmpty(resData))
                    {
                        string[] items;
                        Dictionary<string, string> dataDic;
                        if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                        {
                            hasData = true;
                        }
                    }

                    if (!hasData)
                    {
                        return false;
                    }
                    Thread.Sleep(WaitTime);
                    #endregion

                    #region //IP/PORT
                    hasData = false;
                    partType = "CMD";
                    if (!string.IsNullOrEmpty(deviceConfig.IP)
                        && Regex.IsMatch(deviceConfig.IP, "^((2[0-4]\\d|25[0-5]|[01]?\\d\\d?)\\.){3}(2[0-4]\\d|25[0-5]|[01]?\\d\\d?)$"))
                        resData = Helper.TryExecutCMD(partType, string.Format("*{0},{1},{2},{3},{4}#", Password, "015", 0, deviceConfig.IP, deviceConfig.Port));
                    else
                        resData = Helper.TryExecutCMD(partType, string.Format("*{0},{1},{2},{3},{4}#", Password, "015", 1, deviceConfig.IP, deviceConfig.Port));

                    if (!string.IsNullOrEmpty(resData))
                    {
                        string[] items;
                        Dictionary<string, string> dataDic;
                        if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                        {
                            hasData = true;
                        }
                    }

                    if (!hasData)
                    {
                        return false;
                    }
                    Thread.Sleep(WaitTime);
                    #endregion

                    #region //TimeInterval
                    hasData = false;
                    partType = "CMD";
                    // Integers are inserted as plain digits; Interval 60 becomes *000000,018,60#.
                    resData = Helper.TryExecutCMD(partType, string.Format("*{0},{1},{2}#", Password, "018", deviceConfig.Interval));
                    if (!string.IsNullOrEmpty(resData))
                    {
                        string[] items;
                        Dictionary<string, string> dataDic;
                        if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                        {
                            hasData = true;
                        }
                    }

                    if (!hasData)
                    {
                        return false;
                    }
                    Thread.Sleep(WaitTime);
                    #endregion

                    #region //TransfType
                    hasData = false;
                    partType = "CMD";
                    // TcpUdp is sent as the same integer the reader stores from the TCP key.
                    resData = Helper.TryExecutCMD(partType, string.Format("*{0},{1},{2}#", Password, "019", deviceConfig.TcpUdp));
                    if (!string.IsNullOrEmpty(resData))
                    {
                        string[] items;
                        Dictionary<string, string> dataDic;
                        if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                        {
                            hasData = true;
                        }
                    }

                    if (!hasData)
                    {
                        return false;
                    }
                    Thread.Sleep(WaitTime);
                    #endregion

                    #region //SerialPort(BaudRate,WordLength,Parity,StopBits)
                    hasData = false;
                    partType = "CMD";
                    // Sends BandRate, DataBits, NumberOfStopBits, Paritybit in that order after
                    // code 040. Any new field must keep this order.
                    resData = Helper.TryExecutCMD(partType, string.Format("*{0},{1},{2},{3},{4},{5}#", Password, "040", deviceConfig.BandRate, deviceConfig.DataBits, deviceConfig.NumberOfStopBits, deviceConfig.Paritybit));
                    if (!string.IsNullOrEmpty(resData))
                    {
                        string[] items;
                        Dictionary<string, string> dataDic;
                        if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                        {
                            hasData = true;
                        }
                    }

                    if (!hasData)
                    {
                        return false;
                    }
                    Thread.Sleep(WaitTime);
                    #endregion

                    #region //RS485(WorkingMode)
                    hasData = false;
                    partType = "CMD";
                    // RS485_WorkingMode is sent as read, with no range check.
                    resData = Helper.TryExecutCMD(partType, string.Format("*{0},{1},{2}#", Password, "041", deviceConfig.RS485_WorkingMode));
                    if (!string.IsNullOrEmpty(resData))
                    {
                        string[] items;
                        Dictionary<string, string> dataDic;
                        if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                        {
                            hasData = true;
                        }
                    }

                    if (!hasData)
                    {
                        return false;
                    }
                    Thread.Sleep(WaitTime);
                    #endregion

                    #region //RS485(Add)
                    hasData = false;
                    partType = "CMD";
                    // The address is left-padded to two digits: 5 becomes 05, while 123 is sent
                    // unchanged. A null RS485_Address throws here and ends the write with false.
                    resData = Helper.TryExecutCMD(partType, string.Format("*{0},{1},{2}#", Password, "042", deviceConfig.RS485_Address.PadLeft(2, '0')));
                    if (!string.IsNullOrEmpty(resData))
                    {
                        string[] items;
                        Dictionary<string, string> dataDic;
                        if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                        {
                            hasData = true;
                        }
                    }

                    if (!hasData)
                    {
                        return false;
                    }
                    Thread.Sleep(WaitTime);
                    #endregion

                    #region //RS485(Interval)
                    hasData = false;
                    partType = "CMD";
                    // RereadTime and TagAliveTime go out under codes 043 and 044, matching the
                    // queries they were read from.
                    resData = Helper.TryExecutCMD(partType, string.Format("*{0},{1},{2}#", Password, "043", deviceConfig.RereadTime));
                    if (!string.IsNullOrEmpty(resData))
                    {
                        string[] items;
                        Dictionary<string, string> dataDic;
                        if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                        {
                            hasData = true;
                        }
                    }

                    if (!hasData)
                    {
                        return false;
                    }
                    Thread.Sleep(WaitTime);
                    #endregion

                    #region //RS485(Alive)
                    hasData = false;
                    partType = "CMD";
                    resData = Helper.TryExecutCMD(partType, string.Format("*{0},{1},{2}#", Password, "044", deviceConfig.TagAliveTime));
                    if (!string.IsNullOrEmpty(resData))
                    {
                        string[] items;
                        Dictionary<string, string> dataDic;
                        if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                        {
                            hasData = true;
                        }
                    }

                    if (!hasData)
                    {
                        return false;
                    }
                    Thread.Sleep(WaitTime);
                    #endregion

                    #region //HTTP
                    hasData = false;
                    partType = "CMD";
                    // The boolean is sent as 1 or 0, while the reader treats only the text 01 as
                    // enabled.
                    resData = Helper.TryExecutCMD(partType, string.Format("*{0},{1},{2}#", Password, "200", deviceConfig.IsHttp ? 1 : 0));
                    if (!string.IsNullOrEmpty(resData))
                    {
                        string[] items;
                        Dictionary<string, string> dataDic;
                        if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                        {
                            hasData = true;
                        }
                    }

                    if (!hasData)
                    {
                        return false;
                    }
                    Thread.Sleep(WaitTime);
                    #endregion

                    #region //Proxy
                    hasData = false;
                    partType = "CMD";
                    // The proxy flag depends on ProxyIP alone. When ProxyIP is null or empty, flag
                    // 0 is sent with the remaining fields still appended, for example
                    // *000000,201,0,,0# when ProxyPort is 0.
                    resData = Helper.TryExecutCMD(partType, string.Format("*{0},{1},{2},{3},{4}#", Password, "201", string.IsNullOrEmpty(deviceConfig.ProxyIP) ? 0 : 1, deviceConfig.ProxyIP, deviceConfig.ProxyPort));
                    if (!string.IsNullOrEmpty(resData))
                    {
                        string[] items;
                        Dictionary<string, string> dataDic;
                        if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                        {
                            hasData = true;
                        }
                    }

                    if (!hasData)
                    {
                        return false;
                    }
                    Thread.Sleep(WaitTime);
                    #endregion

                    #region //Save
                    hasData = false;
                    partType = "CMD";
                    // Sent after all settings and before the tags, with value 1; a 3000 ms pause
                    // follows it.
                    resData = Helper.TryExecutCMD(partType, string.Format("*{0},{1},{2}#", Password, "146", 1));
                    if (!string.IsNullOrEmpty(resData))
                    {
                        string[] items;
                        Dictionary<string, string> dataDic;
                        if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                        {
                            hasData = true;
                        }
                    }

                    if (!hasData)
                    {
                        return false;
                    }
                    Thread.Sleep(3000);
                    #endregion

                    #region //TagList
                    // Starts true because a null or empty tag list is a success with nothing to
                    // send.
                    hasData = true;
                    partType = "CMD";

                    // The tag step runs only in full mode and only when at least one tag exists.
                    if (deviceConfig.TagList != null && deviceConfig.TagList.Count > 0)
                    {
                        foreach (var _TAG in deviceConfig.TagList)
                        {
                            bool _success = false;
                            // Each tag gets up to three attempts, and the first confirmed reply
                            // ends its retries. Example: with two tags, where the first is
                            // confirmed on attempt two and the second fails all three, five
                            // commands are sent and the method returns false.
                            for (int i = 0; i < 3; i++)
                            {
                                // Tag commands use ExecutCMD with its third argument set to true
                                // rather than TryExecutCMD. A tag of type 1, channel 02 and ID
                                // 12345678 gives *000000,144,1,02,12345678#.
                                resData = Helper.ExecutCMD(partType, string.Format("*{0},{1},{2},{3},{4}#", Password, "144", _TAG.Type, _TAG.Channel, _TAG.TagID), true);
                                if (!string.IsNullOrEmpty(resData))
                                {
                                    string[] items;
                                    Dictionary<string, string> dataDic;
                                    if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                                    {
                                        _success = true;
                                        break;
                                    }
                                }
                            }
                            // This pause follows every tag, confirmed or not, so n tags add at
                            // least 3n seconds.
                            Thread.Sleep(3000);
                            // The first tag that fails all attempts stops the loop, and later tags
                            // are not sent.
                            if (!_success)
                            {
                                hasData = false;
                                break;
                            }
                        }
                    }

                    if (!hasData)
                    {
                        return false;
                    }
                    Thread.Sleep(WaitTime);
                    #endregion
                }

                // Quick writes reach here right after the single APN step.
                return true;
            }
            catch (Exception ex)
            {
            }
            // Any exception ends here with false and no log entry.
            return false;
        }

        /// <summary>
        /// Runs the same query sequence and step rules as the RD06 reader, with two extra APN
        /// fields and a port check that skips blank values.
        /// </summary>
        public Model.DeviceConfig GetDeviceConfig_RD064G()
        {
            if (_Device == null)
            {
                return null;
            }

            try
            {
                // Same reference cast as the RD06 reader, so results land in the cached _Device.
                Model.DeviceConfig devConfig = (Model.DeviceConfig)_Device;

                bool hasData = false;

                #region //APN
                hasData = false;
                string partType = "CMD";
                string resData = Helper.TryExecutCMD(partType, string.Format("#D5{0}", "011"));
                if (!string.IsNullOrEmpty(resData))
                {
                    string[] items;
                    Dictionary<string, string> dataDic;
                    if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                    {
                        if (dataDic.ContainsKey("APNnumber"))
                        {
                            devConfig.APN = dataDic["APNnumber"].ToString();
                        }
                        if (dataDic.ContainsKey("Username"))
                        {
                            devConfig.APNName = dataDic["Username"].ToString();
                        }
                        if (dataDic.ContainsKey("Password"))
                        {
                            devConfig.APNPassword = dataDic["Password"].ToString();
                        }
                        // APN Type and Auth Type are converted outside any inner try. A
                        // non-numeric value throws to the outer catch, and the whole read returns
                        // null, unlike the later numeric fields.
                        if (dataDic.ContainsKey("APN Type"))
                        {
                            devConfig.APNType = Convert.ToInt32(dataDic["APN Type"].ToString());
                        }
                        if (dataDic.ContainsKey("Auth Type"))
                        {
                            devConfig.APNAuthType = Convert.ToInt32(dataDic["Auth Type"].ToString());
                        }

                        hasData = true;
                    }
                }

                if (!hasData)
                {
                    return null;
                }
                Thread.Sleep(WaitTime);
                #endregion

                #region //IP/PORT
                hasData = false;
                partType = "CMD";
                resData = Helper.TryExecutCMD(partType, string.Format("#D5{0}", "015"));
                if (!string.IsNullOrEmpty(resData))
                {
                    string[] items;
                    Dictionary<string, string> dataDic;
                    if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                    {
                        if (dataDic.ContainsKey("IP/Domain Name"))
                        {
                            devConfig.IP = dataDic["IP/Domain Name"].ToString();
                        }
                        try
                        {
                            // A blank or whitespace port leaves Port unchanged instead of reaching
                            // Convert.ToInt32.
                            if (dataDic.ContainsKey("Port") && !string.IsNullOrWhiteSpace(dataDic["Port"].ToString()))
                            {
                                devConfig.Port = Convert.ToInt32(dataDic["Port"].ToString());
                            }
                        }
                        catch (Exception) { }

                        hasData = true;
                    }
                }

                if (!hasData)
                {
                    return null;
                }
                Thread.Sleep(WaitTime);
                #endregion

                #region //TimeInterval
                hasData = false;
                partType = "CMD";
                resData = Helper.TryExecutCMD(partType, string.Format("#D5{0}", "018"));
                if (!string.IsNullOrEmpty(resData))
                {
                    string[] items;
                    Dictionary<string, string> dataDic;
                    if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                    {
                        try
                        {
                            if (dataDic.ContainsKey("timeinterval"))
                            {
                                devConfig.Interval = Convert.ToInt32(dataDic["timeinterval"].ToString());
                            }
                        }
                        catch (Exception) { }

                        hasData = true;
                    }
                }

                if (!hasData)
                {
                    return null;
                }
                Thread.Sleep(WaitTime);
                #endregion

                #region //TcpUdp
                hasData = false;
                partType = "CMD";
                resData = Helper.TryExecutCMD(partType, string.Format("#D5{0}", "019"));
                if (!string.IsNullOrEmpty(resData))
                {
                    string[] items;
                    Dictionary<string, string> dataDic;
                    if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                    {
                        try
                        {
                            if (dataDic.ContainsKey("TCP"))
                            {
                                devConfig.TcpUdp = Convert.ToInt32(dataDic["TCP"].ToString());
                            }
                        }
                        catch (Exception) { }

                        hasData = true;
                    }
                }

                if (!hasData)
                {
                    return null;
                }
                Thread.Sleep(WaitTime);
                #endregion

                #region SerialPort
                hasData = false;
                partType = "CMD";
                resData = Helper.TryExecutCMD(partType, string.Format("#D5{0}", "040"));
                if (!string.IsNullOrEmpty(resData))
                {
                    string[] items;
                    Dictionary<string, string> dataDic;
                    if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                    {
                        try
                        {
                            if (dataDic.ContainsKey("BaudRate"))
                            {
                                devConfig.BandRate = Convert.ToInt32(dataDic["BaudRate"].ToString());
                            }
                            if (dataDic.ContainsKey("WordLength"))
                            {
                                devConfig.DataBits = Convert.ToInt32(dataDic["WordLength"].ToString());
                            }
                            if (dataDic.ContainsKey("StopBits"))
                            {
                                devConfig.NumberOfStopBits = Convert.ToInt32(dataDic["StopBits"].ToString());
                            }
                            if (dataDic.ContainsKey("Parity"))
                            {
                                devConfig.Paritybit = Convert.ToInt32(dataDic["Parity"].ToString());
                            }
                        }
                        catch (Exception) { }

                        hasData = true;
                    }
                }

                if (!hasData)
                {
                    return null;
                }
                Thread.Sleep(WaitTime);
                #endregion

                #region //RS485
                hasData = false;
                partType = "CMD";
                resData = Helper.TryExecutCMD(partType, string.Format("#D5{0}", "041"));
                if (!string.IsNullOrEmpty(resData))
                {
                    string[] items;
                    Dictionary<string, string> dataDic;
                    if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                    {
                        try
                        {
                            if (dataDic.ContainsKey("state"))
                            {
                                devConfig.RS485_WorkingMode = Convert.ToInt32(dataDic["state"].ToString());
                            }
                        }
                        catch (Exception) { }
                        hasData = true;
                    }
                }

                if (!hasData)
                {
                    return null;
                }
                Thread.Sleep(WaitTime);
                #endregion

                #region //RS485
                hasData = false;
                partType = "CMD";
                resData = Helper.TryExecutCMD(partType, string.Format("#D5{0}", "042"));
                if (!string.IsNullOrEmpty(resData))
                {
                    string[] items;
                    Dictionary<string, string> dataDic;
                    if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                    {
                        if (dataDic.ContainsKey("Add"))
                        {
                            devConfig.RS485_Address = dataDic["Add"].ToString();
                        }
                        hasData = true;
                    }
                }

                if (!hasData)
                {
                    return null;
                }
                Thread.Sleep(WaitTime);
                #endregion

                #region //RS485
                hasData = false;
                partType = "CMD";
                resData = Helper.TryExecutCMD(partType, string.Format("#D5{0}", "043"));
                if (!string.IsNullOrEmpty(resData))
                {
                    string[] items;
                    Dictionary<string, string> dataDic;
                    if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                    {
                        try
                        {
                            if (dataDic.ContainsKey("time"))
                            {
                                devConfig.RereadTime = Convert.ToInt32(dataDic["time"].ToString());
                            }
                        }
                        catch (Exception) { }
                        hasData = true;
                    }
                }

                if (!hasData)
                {
                    return null;
                }
                Thread.Sleep(WaitTime);
                #endregion

                #region //RS485
                hasData = false;
                partType = "CMD";
                resData = Helper.TryExecutCMD(partType, string.Format("#D5{0}", "044"));
                if (!string.IsNullOrEmpty(resData))
                {
                    string[] items;
                    Dictionary<string, string> dataDic;
                    if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                    {
                        try
                        {
                            if (dataDic.ContainsKey("time"))
                            {
                                devConfig.TagAliveTime = Convert.ToInt32(dataDic["time"].ToString());
                            }
                        }
                        catch (Exception) { }
                        hasData = true;
                    }
                }

                if (!hasData)
                {
                    return null;
                }
                Thread.Sleep(WaitTime);
                #endregion

                #region //HTTP
                hasData = false;
                partType = "CMD";
                resData = Helper.TryExecutCMD(partType, string.Format("#D5{0}", "200"));
                if (!string.IsNullOrEmpty(resData))
                {
                    string[] items;
                    Dictionary<string, string> dataDic;
                    if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                    {
                        if (dataDic.ContainsKey("state"))
                        {
                            devConfig.IsHttp = dataDic["state"].ToString() == "01" ? true : false;
                        }
                        hasData = true;
                    }
                }

                if (!hasData)
                {
                    return null;
                }
                Thread.Sleep(WaitTime);
                #endregion

                #region //Proxy
                hasData = false;
                partType = "CMD";
                resData = Helper.TryExecutCMD(partType, string.Format("#D5{0}", "201"));
                if (!string.IsNullOrEmpty(resData))
                {
                    string[] items;
                    Dictionary<string, string> dataDic;
                    if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                    {
                        // As in the RD06 reader, a state other than 01 leaves the stored proxy
                        // values untouched.
                        if (dataDic.ContainsKey("state") && dataDic["state"].ToString() == "01")
                        {
                            if (dataDic.ContainsKey("IP/Domain Name"))
                            {
                                devConfig.ProxyIP = dataDic["IP/Domain Name"].ToString();
                            }
                            try
                            {
                                if (dataDic.ContainsKey("Port"))
                                {
                                    devConfig.ProxyPort = Convert.ToInt32(dataDic["Port"].ToString());
                                }
                            }
                            catch (Exception) { }
                        }
                        hasData = true;
                    }
                }

                if (!hasData)
                {
                    return null;
                }
                Thread.Sleep(WaitTime);
                #endregion

                #region //TagList
                hasData = false;
                partType = "CMD";
                resData = Helper.TryExecutCMD(partType, string.Format("#D5{0}", "147"));
                if (!string.IsNullOrEmpty(resData))
                {
                    string[] items;
                    Dictionary<string, string> dataDic;
                    if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                    {
                        List<Model.TAG> TagList = new List<Model.TAG>();
                        try
                        {
                            // Same fixed-width tag parsing as the RD06 reader; see the worked
                            // example there.
                            foreach (var line in resData.Replace("：", ":").Split(Environment.NewLine.ToCharArray()))
                            {
                                if (!string.IsNullOrEmpty(line) && line.Contains(":"))
                                {
                                    int _ic = line.IndexOf(":");
                                    if (_ic > 0 && line.Substring(0, _ic).Trim().ToUpper() == "Type".ToUpper())
                                    {
                                        try
                                        {
                                            Model.TAG _TAG = new Model.TAG();
                                            _TAG.ID = TagList.Count + 1;
                                            _TAG.Type = Convert.ToInt32(line.Substring(line.IndexOf("Type:") + 5, 2).Trim());
                                            _TAG.Channel = line.Substring(line.IndexOf("Channel:") + 8, 2).Trim();
                                            _TAG.TagID = line.Substring(line.IndexOf("Tag ID:") + 7, 8).Trim();
                                            TagList.Add(_TAG);
                                        }
                                        catch (Exception) { }
                                    }
                                }
                            }
                        }
                        catch (Exception) { }

                        if (TagList.Count > 0)
                        {
                            devConfig.TagList = TagList;
                        }
                        else
                        {
                            devConfig.TagList = null;
                        }

                        hasData = true;
                    }
                }

                if (!hasData)
                {
                    return null;
                }
                Thread.Sleep(3000);
                #endregion

                // The 4G reader ends the same way, returning the shared cached object.
                return devConfig;
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Runs the same steps as the RD06 writer, except that both quick and full modes send the
        /// seven-field APN command with APNType and APNAuthType.
        /// </summary>
        public bool SetDeviceConfig_RD064G(Model.DeviceConfig deviceConfig, bool isQuick)
        {
            if (_Device == null)
            {
                return false;
            }

            try
            {
                // For this model, quick mode differs from full mode only in stopping after the APN
                // step.
                if (isQuick)
                {
                    bool hasData = false;

                    #region //APN & auth
                    hasData = false;
                    string partType = "CMD";
                    // Text identical to the full-mode APN command below.
                    string resData = Helper.TryExecutCMD(partType, string.Format("*{0},{1},{2},{3},{4},{5},{6}#", Password, "011", deviceConfig.APN, deviceConfig.APNName, deviceConfig.APNPassword, deviceConfig.APNType, deviceConfig.APNAuthType));
                    if (!string.IsNullOrEmpty(resData))
                    {
                        string[] items;
                        Dictionary<string, string> dataDic;
                        if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                        {
                            hasData = true;
                        }
                    }

                    if (!hasData)
                    {
                        return false;
                    }
                    Thread.Sleep(WaitTime);
                    #endregion
                }
                else
                {
                    bool hasData = false;

                    #region //APN & auth
                    hasData = false;
                    string partType = "CMD";
                    string resData = Helper.TryExecutCMD(partType, string.Format("*{0},{1},{2},{3},{4},{5},{6}#", Password, "011", deviceConfig.APN, deviceConfig.APNName, deviceConfig.APNPassword, deviceConfig.APNType, deviceConfig.APNAuthType));
                    if (!string.IsNullOrEmpty(resData))
                    {
                        string[] items;
                        Dictionary<string, string> dataDic;
                        if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                        {
                            hasData = true;
                        }
                    }

                    if (!hasData)
                    {
                        return false;
                    }
                    Thread.Sleep(WaitTime);
                    #endregion

                    #region //IP/PORT
                    hasData = false;
                    partType = "CMD";
                    // Same IPv4 test as the RD06 writer; host names and empty addresses get flag
                    // 1.
                    if (!string.IsNullOrEmpty(deviceConfig.IP)
                        && Regex.IsMatch(deviceConfig.IP, "^((2[0-4]\\d|25[0-5]|[01]?\\d\\d?)\\.){3}(2[0-4]\\d|25[0-5]|[01]?\\d\\d?)$"))
                        resData = Helper.TryExecutCMD(partType, string.Format("*{0},{1},{2},{3},{4}#", Password, "015", 0, deviceConfig.IP, deviceConfig.Port));
                    else
                        resData = Helper.TryExecutCMD(partType, string.Format("*{0},{1},{2},{3},{4}#", Password, "015", 1, deviceConfig.IP, deviceConfig.Port));

                    if (!string.IsNullOrEmpty(resData))
                    {
                        string[] items;
                        Dictionary<string, string> dataDic;
                        if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                        {
                            hasData = true;
                        }
                    }

                    if (!hasData)
                    {
                        return false;
                    }
                    Thread.Sleep(WaitTime);
                    #endregion

                    #region //TimeInterval
                    hasData = false;
                    partType = "CMD";
                    resData = Helper.TryExecutCMD(partType, string.Format("*{0},{1},{2}#", Password, "018", deviceConfig.Interval));
                    if (!string.IsNullOrEmpty(resData))
                    {
                        string[] items;
                        Dictionary<string, string> dataDic;
                        if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                        {
                            hasData = true;
                        }
                    }

                    if (!hasData)
                    {
                        return false;
                    }
                    Thread.Sleep(WaitTime);
                    #endregion

                    #region //TransfType
                    hasData = false;
                    partType = "CMD";
                    resData = Helper.TryExecutCMD(partType, string.Format("*{0},{1},{2}#", Password, "019", deviceConfig.TcpUdp));
                    if (!string.IsNullOrEmpty(resData))
                    {
                        string[] items;
                        Dictionary<string, string> dataDic;
                        if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                        {
                            hasData = true;
                        }
                    }

                    if (!hasData)
                    {
                        return false;
                    }
                    Thread.Sleep(WaitTime);
                    #endregion

                    #region //SerialPort(BaudRate,WordLength,Parity,StopBits)
                    hasData = false;
                    partType = "CMD";
                    resData = Helper.TryExecutCMD(partType, string.Format("*{0},{1},{2},{3},{4},{5}#", Password, "040", deviceConfig.BandRate, deviceConfig.DataBits, deviceConfig.NumberOfStopBits, deviceConfig.Paritybit));
                    if (!string.IsNullOrEmpty(resData))
                    {
                        string[] items;
                        Dictionary<string, string> dataDic;
                        if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                        {
                            hasData = true;
                        }
                    }

                    if (!hasData)
                    {
                        return false;
                    }
                    Thread.Sleep(WaitTime);
                    #endregion

                    #region //RS485(WorkingMode)
                    hasData = false;
                    partType = "CMD";
                    resData = Helper.TryExecutCMD(partType, string.Format("*{0},{1},{2}#", Password, "041", deviceConfig.RS485_WorkingMode));
                    if (!string.IsNullOrEmpty(resData))
                    {
                        string[] items;
                        Dictionary<string, string> dataDic;
                        if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                        {
                            hasData = true;
                        }
                    }

                    if (!hasData)
                    {
                        return false;
                    }
                    Thread.Sleep(WaitTime);
                    #endregion

                    #region //RS485(Add)
                    hasData = false;
                    partType = "CMD";
                    // Same two-digit padding as the RD06 writer; a null address ends the write
                    // with false.
                    resData = Helper.TryExecutCMD(partType, string.Format("*{0},{1},{2}#", Password, "042", deviceConfig.RS485_Address.PadLeft(2, '0')));
                    if (!string.IsNullOrEmpty(resData))
                    {
                        string[] items;
                        Dictionary<string, string> dataDic;
                        if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                        {
                            hasData = true;
                        }
                    }

                    if (!hasData)
                    {
                        return false;
                    }
                    Thread.Sleep(WaitTime);
                    #endregion

                    #region //RS485(Interval)
                    hasData = false;
                    partType = "CMD";
                    resData = Helper.TryExecutCMD(partType, string.Format("*{0},{1},{2}#", Password, "043", deviceConfig.RereadTime));
                    if (!string.IsNullOrEmpty(resData))
                    {
                        string[] items;
                        Dictionary<string, string> dataDic;
                        if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                        {
                            hasData = true;
                        }
                    }

                    if (!hasData)
                    {
                        return false;
                    }
                    Thread.Sleep(WaitTime);
                    #endregion

                    #region //RS485(Alive)
                    hasData = false;
                    partType = "CMD";
                    resData = Helper.TryExecutCMD(partType, string.Format("*{0},{1},{2}#", Password, "044", deviceConfig.TagAliveTime));
                    if (!string.IsNullOrEmpty(resData))
                    {
                        string[] items;
                        Dictionary<string, string> dataDic;
                        if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                        {
                            hasData = true;
                        }
                    }

                    if (!hasData)
                    {
                        return false;
                    }
                    Thread.Sleep(WaitTime);
                    #endregion

                    #region //HTTP
                    hasData = false;
                    partType = "CMD";
                    resData = Helper.TryExecutCMD(partType, string.Format("*{0},{1},{2}#", Password, "200", deviceConfig.IsHttp ? 1 : 0));
                    if (!string.IsNullOrEmpty(resData))
                    {
                        string[] items;
                        Dictionary<string, string> dataDic;
                        if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                        {
                            hasData = true;
                        }
                    }

                    if (!hasData)
                    {
                        return false;
                    }
                    Thread.Sleep(WaitTime);
                    #endregion

                    #region //Proxy
                    hasData = false;
                    partType = "CMD";
                    resData = Helper.TryExecutCMD(partType, string.Format("*{0},{1},{2},{3},{4}#", Password, "201", string.IsNullOrEmpty(deviceConfig.ProxyIP) ? 0 : 1, deviceConfig.ProxyIP, deviceConfig.ProxyPort));
                    if (!string.IsNullOrEmpty(resData))
                    {
                        string[] items;
                        Dictionary<string, string> dataDic;
                        if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                        {
                            hasData = true;
                        }
                    }

                    if (!hasData)
                    {
                        return false;
                    }
                    Thread.Sleep(WaitTime);
                    #endregion

                    #region //Save
                    hasData = false;
                    partType = "CMD";
                    // Same 146 command with value 1, followed by a 3000 ms pause, before any tag
                    // is sent.
                    resData = Helper.TryExecutCMD(partType, string.Format("*{0},{1},{2}#", Password, "146", 1));
                    if (!string.IsNullOrEmpty(resData))
                    {
                        string[] items;
                        Dictionary<string, string> dataDic;
                        if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                        {
                            hasData = true;
                        }
                    }

                    if (!hasData)
                    {
                        return false;
                    }
                    Thread.Sleep(3000);
                    #endregion

                    #region //TagList
                    // An empty or null tag list counts as success here too.
                    hasData = true;
                    partType = "CMD";

                    if (deviceConfig.TagList != null && deviceConfig.TagList.Count > 0)
                    {
                        foreach (var _TAG in deviceConfig.TagList)
                        {
                            bool _success = false;
                            // Up to three attempts per tag, a 3000 ms pause after each tag, and a
                            // stop at the first tag that never confirms.
                            for (int i = 0; i < 3; i++)
                            {
                                resData = Helper.ExecutCMD(partType, string.Format("*{0},{1},{2},{3},{4}#", Password, "144", _TAG.Type, _TAG.Channel, _TAG.TagID), true);
                                if (!string.IsNullOrEmpty(resData))
                                {
                                    string[] items;
                                    Dictionary<string, string> dataDic;
                                    if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                                    {
                                        _success = true;
                                        break;
                                    }
                                }
                            }
                            Thread.Sleep(3000);
                            if (!_success)
                            {
                                hasData = false;
                                break;
                            }
                        }
                    }

                    if (!hasData)
                    {
                        return false;
                    }
                    Thread.Sleep(WaitTime);
                    #endregion
                }

                return true;
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        /// <summary>
        /// RD07 reads reuse the RD06 cellular sequence unchanged.
        /// </summary>
        public Model.DeviceConfig GetDeviceConfig_RD07()
        {
            return GetDeviceConfig_RD06();
        }

        /// <summary>
        /// RD07 writes reuse the RD06 writer, including its quick-mode rule of sending only the
        /// three-field APN.
        /// </summary>
        public bool SetDeviceConfig_RD07(Model.DeviceConfig deviceConfig, bool isQuick)
        {
            return SetDeviceConfig_RD06(deviceConfig, isQuick);
        }

        /// <summary>
        /// RD07 4G reads reuse the RD06 4G sequence, including its APN type and auth parsing.
        /// </summary>
        public Model.DeviceConfig GetDeviceConfig_RD074G()
        {
            return GetDeviceConfig_RD064G();
        }

        /// <summary>
        /// RD07 4G writes reuse the RD06 4G writer, which sends the seven-field APN in both modes.
        /// </summary>
        public bool SetDeviceConfig_RD074G(Model.DeviceConfig deviceConfig, bool isQuick)
        {
            return SetDeviceConfig_RD064G(deviceConfig, isQuick);
        }
        #endregion

        #region//WiFi
        /// <summary>
        /// Reads the WiFi/LAN model in order: identifier, link type, WiFi credentials when the link
        /// is WiFi, then address, interval, transport and tag list. There are no APN, serial,
        /// RS485, HTTP or proxy steps. Step confirmation, early null return and writes into the
        /// cached object follow the cellular readers.
        /// </summary>
        public Model.DeviceConfig GetDeviceConfig_RD06WiFi()
        {
            if (_Device == null)
            {
                return null;
            }

            try
            {
                // Same reference cast into the cached _Device as the cellular readers.
                Model.DeviceConfig devConfig = (Model.DeviceConfig)_Device;

                bool hasData = false;

                #region//IMEI
                hasData = false;
                string partType = "CMD";
                // Query 002 starts this sequence; the cellular readers have no such step.
                string resData = Helper.TryExecutCMD(partType, string.Format("#D5{0}", "002"));
                if (!string.IsNullOrEmpty(resData))
                {
                    string[] items;
                    Dictionary<string, string> dataDic;
                    if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                    {
                        if (dataDic.ContainsKey("IMEI"))
                        {
                            // The IMEI from query 002 goes into DeviceID_N. This is separate from
                            // DeviceID, which CheckEquipment compares.
                            devConfig.DeviceID_N = dataDic["IMEI"].ToString();
                        }

                        hasData = true;
                    }
                }

                if (!hasData)
                {
                    return null;
                }
                Thread.Sleep(WaitTime);
                #endregion

                #region//Type
                hasData = false;
                partType = "CMD";
                // Query 005 decides whether the WiFi credential step runs below.
                resData = Helper.TryExecutCMD(partType, string.Format("#D5{0}", "005"));
                if (!string.IsNullOrEmpty(resData))
                {
                    string[] items;
                    Dictionary<string, string> dataDic;
                    if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                    {
                        if (dataDic.ContainsKey("Type"))
                        {
                            // Only the exact text LAN means wired; any other reported type,
                            // including an empty one, sets IsWiFi.
                            devConfig.IsWiFi = dataDic["Type"].ToString() == "LAN" ? false : true;
                        }

                        hasData = true;
                    }
                }

                if (!hasData)
                {
                    return null;
                }
                Thread.Sleep(WaitTime);
                #endregion

                #region//WiFi
                // Skipped for LAN, so WiFiName and WiFiPassword keep their earlier values. When
                // the 005 reply had no Type key, the previous IsWiFi decides.
                if (devConfig.IsWiFi)
                {
                    hasData = false;
                    partType = "CMD";
                    // Query 050 supplies the network name and password as text, so no conversion
                    // can fail in this step.
                    resData = Helper.TryExecutCMD(partType, string.Format("#D5{0}", "050"));
                    if (!string.IsNullOrEmpty(resData))
                    {
                        string[] items;
                        Dictionary<string, string> dataDic;
                        if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                        {
                            if (dataDic.ContainsKey("Name"))
                            {
                                devConfig.WiFiName = dataDic["Name"].ToString();
                            }
                            if (dataDic.ContainsKey("Password"))
                            {
                                devConfig.WiFiPassword = dataDic["Password"].ToString();
                            }

                            hasData = true;
                        }
                    }

                    if (!hasData)
                    {
                        return null;
                    }
                    Thread.Sleep(WaitTime);
                }
                #endregion

                #region //IP/PORT
                hasData = false;
                partType = "CMD";
                // The address, interval and transport steps below match the cellular readers,
                // including their keep-old-value rule on bad numbers.
                resData = Helper.TryExecutCMD(partType, string.Format("#D5{0}", "015"));
                if (!string.IsNullOrEmpty(resData))
                {
                    string[] items;
                    Dictionary<string, string> dataDic;
                    if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                    {
                        if (dataDic.ContainsKey("IP/Domain Name"))
                        {
                            devConfig.IP = dataDic["IP/Domain Name"].ToString();
                        }
                        try
                        {
                            if (dataDic.ContainsKey("Port"))
                            {
                                devConfig.Port = Convert.ToInt32(dataDic["Port"].ToString());
                            }
                        }
                        catch (Exception) { }

                        hasData = true;
                    }
                }

                if (!hasData)
                {
                    return null;
                }
                Thread.Sleep(WaitTime);
                #endregion

                #region //TimeInterval
                hasData = false;
                partType = "CMD";
                resData = Helper.TryExecutCMD(partType, string.Format("#D5{0}", "018"));
                if (!string.IsNullOrEmpty(resData))
                {
                    string[] items;
                    Dictionary<string, string> dataDic;
                    if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                    {
                        try
                        {
                            if (dataDic.ContainsKey("timeinterval"))
                            {
                                devConfig.Interval = Convert.ToInt32(dataDic["timeinterval"].ToString());
                            }
                        }
                        catch (Exception) { }

                        hasData = true;
                    }
                }

                if (!hasData)
                {
                    return null;
                }
                Thread.Sleep(WaitTime);
                #endregion

                #region //TcpUdp
                hasData = false;
                partType = "CMD";
                resData = Helper.TryExecutCMD(partType, string.Format("#D5{0}", "019"));
                if (!string.IsNullOrEmpty(resData))
                {
                    string[] items;
                    Dictionary<string, string> dataDic;
                    if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                    {
                        try
                        {
                            if (dataDic.ContainsKey("TCP"))
                            {
                                devConfig.TcpUdp = Convert.ToInt32(dataDic["TCP"].ToString());
                            }
                        }
                        catch (Exception) { }

                        hasData = true;
                    }
                }

                if (!hasData)
                {
                    return null;
                }
                Thread.Sleep(WaitTime);
                #endregion

                #region //TagList
                hasData = false;
                partType = "CMD";
                // Same fixed-width tag parsing and null-for-empty rule as the cellular readers.
                resData = Helper.TryExecutCMD(partType, string.Format("#D5{0}", "147"));
                if (!string.IsNullOrEmpty(resData))
                {
                    string[] items;
                    Dictionary<string, string> dataDic;
                    if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                    {
                        List<Model.TAG> TagList = new List<Model.TAG>();
                        try
                        {
                            foreach (var line in resData.Replace("：", ":").Split(Environment.NewLine.ToCharArray()))
                            {
                                if (!string.IsNullOrEmpty(line) && line.Contains(":"))
                                {
                                    int _ic = line.IndexOf(":");
                                    if (_ic > 0 && line.Substring(0, _ic).Trim().ToUpper() == "Type".ToUpper())
                                    {
                                        try
                                        {
                                            Model.TAG _TAG = new Model.TAG();
                                            _TAG.ID = TagList.Count + 1;
                                            _TAG.Type = Convert.ToInt32(line.Substring(line.IndexOf("Type:") + 5, 2).Trim());
                                            _TAG.Channel = line.Substring(line.IndexOf("Channel:") + 8, 2).Trim();
                                            _TAG.TagID = line.Substring(line.IndexOf("Tag ID:") + 7, 8).Trim();
                                            TagList.Add(_TAG);
                                        }
                                        catch (Exception) { }
                                    }
                                }
                            }
                        }
                        catch (Exception) { }

                        if (TagList.Count > 0)
                        {
                            devConfig.TagList = TagList;
                        }
                        else
                        {
                            devConfig.TagList = null;
                        }

                        hasData = true;
                    }
                }

                if (!hasData)
                {
                    return null;
                }
                Thread.Sleep(3000);
                #endregion

                // Returns the cached object updated by the WiFi steps.
                return devConfig;
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Quick mode sends the link type and, for WiFi, the credentials. Full mode first writes
        /// DeviceID_N with code 002, then type, credentials, address, interval, transport, the 146
        /// command and tags. It uses the same confirm-or-return-false rule and tag retries as the
        /// cellular writers. Any exception returns false without logging.
        /// </summary>
        public bool SetDeviceConfig_RD06WiFi(Model.DeviceConfig deviceConfig, bool isQuick)
        {
            if (_Device == null)
            {
                return false;
            }

            try
            {
                // Quick mode here covers the link type and WiFi credentials, not the APN used by
                // the cellular quick writes.
                if (isQuick)
                {
                    bool hasData = false;

                    #region//Type
                    hasData = false;
                    string partType = "CMD";
                    // The link type is encoded as 0 for WiFi and 1 for LAN. The reader instead
                    // compares the text LAN, so the two directions use different forms.
                    string resData = Helper.TryExecutCMD(partType, string.Format("*{0},{1},{2}#", Password, "005", deviceConfig.IsWiFi ? 0 : 1));
                    if (!string.IsNullOrEmpty(resData))
                    {
                        string[] items;
                        Dictionary<string, string> dataDic;
                        if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                        {
                            hasData = true;
                        }
                    }

                    if (!hasData)
                    {
                        return false;
                    }
                    Thread.Sleep(WaitTime);

                    #region//WiFi
                    // Sent only when IsWiFi is true; for LAN this step and its pause are skipped.
                    if (deviceConfig.IsWiFi)
                    {
                        hasData = false;
                        partType = "CMD";
                        // The name and password follow code 050 as two comma-separated fields in
                        // that order.
                        resData = Helper.TryExecutCMD(partType, string.Format("*{0},{1},{2},{3}#", Password, "050", deviceConfig.WiFiName, deviceConfig.WiFiPassword));
                        if (!string.IsNullOrEmpty(resData))
                        {
                            string[] items;
                            Dictionary<string, string> dataDic;
                            if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                            {
                                hasData = true;
                            }
                        }

                        if (!hasData)
                        {
                            return false;
                        }
                        Thread.Sleep(WaitTime);
                    }
                    #endregion
                    #endregion
                }
                else
                {
                    // Full mode adds the identifier, network, save and tag steps around the shared
                    // type and WiFi steps.
                    bool hasData = false;

                    #region//IMEI
                    hasData = false;
                    string partType = "CMD";
                    // Writes DeviceID_N back with code 002, the value the reader fills from the
                    // IMEI key.
                    string resData = Helper.TryExecutCMD(partType, string.Format("*{0},{1},{2}#", Password, "002", deviceConfig.DeviceID_N));
                    if (!string.IsNullOrEmpty(resData))
                    {
                        string[] items;
                        Dictionary<string, string> dataDic;
                        if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                        {
                            hasData = true;
                        }
                    }

                    if (!hasData)
                    {
                        return false;
                    }
                    Thread.Sleep(WaitTime);
                    #endregion
                    #region//Type
                    hasData = false;
                    partType = "CMD";
                    // Same 0-for-WiFi, 1-for-LAN encoding as in quick mode.
                    resData = Helper.TryExecutCMD(partType, string.Format("*{0},{1},{2}#", Password, "005", deviceConfig.IsWiFi ? 0 : 1));
                    if (!string.IsNullOrEmpty(resData))
                    {
                        string[] items;
                        Dictionary<string, string> dataDic;
                        if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                        {
                            hasData = true;
                        }
                    }

                    if (!hasData)
                    {
                        return false;
                    }
                    Thread.Sleep(WaitTime);

                    #region//WiFi
                    if (deviceConfig.IsWiFi)
                    {
                        hasData = false;
                        partType = "CMD";
                        // Credentials are sent only for WiFi, exactly as in quick mode.
                        resData = Helper.TryExecutCMD(partType, string.Format("*{0},{1},{2},{3}#", Password, "050", deviceConfig.WiFiName, deviceConfig.WiFiPassword));
                        if (!string.IsNullOrEmpty(resData))
                        {
                            string[] items;
                            Dictionary<string, string> dataDic;
                            if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                            {
                                hasData = true;
                            }
                        }

                        if (!hasData)
                        {
                            return false;
                        }
                        Thread.Sleep(WaitTime);
                    }
                    #endregion
                    #endregion

                    #region //IP/PORT
                    hasData = false;
                    partType = "CMD";
                    // Same IPv4 test as the cellular writers: flag 0 for a dotted IPv4 address, 1
                    // otherwise.
                    if (!string.IsNullOrEmpty(deviceConfig.IP)
                        && Regex.IsMatch(deviceConfig.IP, "^((2[0-4]\\d|25[0-5]|[01]?\\d\\d?)\\.){3}(2[0-4]\\d|25[0-5]|[01]?\\d\\d?)$"))
                        resData = Helper.TryExecutCMD(partType, string.Format("*{0},{1},{2},{3},{4}#", Password, "015", 0, deviceConfig.IP, deviceConfig.Port));
                    else
                        resData = Helper.TryExecutCMD(partType, string.Format("*{0},{1},{2},{3},{4}#", Password, "015", 1, deviceConfig.IP, deviceConfig.Port));

                    if (!string.IsNullOrEmpty(resData))
                    {
                        string[] items;
                        Dictionary<string, string> dataDic;
                        if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                        {
                            hasData = true;
                        }
                    }

                    if (!hasData)
                    {
                        return false;
                    }
                    Thread.Sleep(WaitTime);
                    #endregion

                    #region //TimeInterval
                    hasData = false;
                    partType = "CMD";
                    resData = Helper.TryExecutCMD(partType, string.Format("*{0},{1},{2}#", Password, "018", deviceConfig.Interval));
                    if (!string.IsNullOrEmpty(resData))
                    {
                        string[] items;
                        Dictionary<string, string> dataDic;
                        if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                        {
                            hasData = true;
                        }
                    }

                    if (!hasData)
                    {
                        return false;
                    }
                    Thread.Sleep(WaitTime);
                    #endregion

                    #region //TransfType
                    hasData = false;
                    partType = "CMD";
                    resData = Helper.TryExecutCMD(partType, string.Format("*{0},{1},{2}#", Password, "019", deviceConfig.TcpUdp));
                    if (!string.IsNullOrEmpty(resData))
                    {
                        string[] items;
                        Dictionary<string, string> dataDic;
                        if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                        {
                            hasData = true;
                        }
                    }

                    if (!hasData)
                    {
                        return false;
                    }
                    Thread.Sleep(WaitTime);
                    #endregion

                    #region //Save
                    hasData = false;
                    partType = "CMD";
                    // The 146 command with value 1 follows the settings and precedes the tags,
                    // then a 3000 ms pause.
                    resData = Helper.TryExecutCMD(partType, string.Format("*{0},{1},{2}#", Password, "146", 1));
                    if (!string.IsNullOrEmpty(resData))
                    {
                        string[] items;
                        Dictionary<string, string> dataDic;
                        if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                        {
                            hasData = true;
                        }
                    }

                    if (!hasData)
                    {
                        return false;
                    }
                    Thread.Sleep(3000);
                    #endregion

                    #region //TagList
                    // Starts true so an empty or null tag list counts as success.
                    hasData = true;
                    partType = "CMD";

                    if (deviceConfig.TagList != null && deviceConfig.TagList.Count > 0)
                    {
                        foreach (var _TAG in deviceConfig.TagList)
                        {
                            bool _success = false;
                            // Up to three attempts per tag, a 3000 ms pause after each, and the
                            // loop stops at the first tag that never confirms.
                            for (int i = 0; i < 3; i++)
                            {
                                resData = Helper.ExecutCMD(partType, string.Format("*{0},{1},{2},{3},{4}#", Password, "144", _TAG.Type, _TAG.Channel, _TAG.TagID), true);
                                if (!string.IsNullOrEmpty(resData))
                                {
                                    string[] items;
                                    Dictionary<string, string> dataDic;
                                    if (Helper.GetCMDStatus(partType, resData, out items, out dataDic))
                                    {
                                        _success = true;
                                        break;
                                    }
                                }
                            }
                            Thread.Sleep(3000);
                            if (!_success)
                            {
                                hasData = false;
                                break;
                            }
                        }
                    }

                    if (!hasData)
                    {
                        return false;
                    }
                    Thread.Sleep(WaitTime);
                    #endregion
                }

                // Reached after every step of the chosen mode was confirmed.
                return true;
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        /// <summary>
        /// RD07 WiFi reads reuse the RD06 WiFi sequence unchanged.
        /// </summary>
        public Model.DeviceConfig GetDeviceConfig_RD07WiFi()
        {
            return GetDeviceConfig_RD06WiFi();
        }

        /// <summary>
        /// RD07 WiFi writes reuse the RD06 WiFi writer unchanged.
        /// </summary>
        public bool SetDeviceConfig_RD07WiFi(Model.DeviceConfig deviceConfig, bool isQuick)
        {
            return SetDeviceConfig_RD06WiFi(deviceConfig, isQuick);
        }

        #endregion

        /// <summary>
        /// Sends a raw command with an empty part type and discards any reply. Exceptions are
        /// logged and not rethrown, so callers cannot tell whether it arrived.
        /// </summary>
        public void CMD(string cmd)
        {
            try
            {
                // The empty first argument is the part type that other methods set to names such
                // as CMD or SystemInfo.
                Helper.ExecutCMD("", cmd);
            }
            catch (Exception ex)
            {
                _logUtil.Error(MethodBase.GetCurrentMethod().Name, ex.Message);
            }
        }

        /// <summary>
        /// Leaves configuration mode, then releases the helper.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // ExitConfiguration catches its own exceptions, so Helper.Dispose is still reached
                // when leaving configuration fails. Its WaitTime pause delays disposal by about a
                // second.
                ExitConfiguration();

                // Releases the helper last, after the mode commands have been sent through it.
                Helper.Dispose();
            }
            catch (Exception ex)
            {
                _logUtil.Error(MethodBase.GetCurrentMethod().Name, ex.Message.ToString());
            }

        }
    }
}
