/*
 * Describes a device and turns its identity into the text form used in firmware names. Device
 * keeps model, hardware, module and protocol as enums, and its constructor sets the defaults.
 * GetDeviceType turns those enums into a display label. DeviceConfig adds network, APN, Wi-Fi,
 * serial and tag settings to those fields. HWInfoModel holds the same identity as strings, built
 * from a Device or parsed from an underscore-separated name, and ToString rebuilds such a name.
 * IsFirmwareValid and IsConfigValid compare an old and a new HWInfoModel field by field to decide
 * whether new firmware or a new configuration fits the device.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PritaLia.Model
{
    /// <summary>
    /// 设备信息
    /// </summary>
    public class Device
    {
        /// <summary>
        /// 设备ID
        /// </summary>
        public string DeviceID { get; set; }

        /// <summary>
        /// 设备品牌
        /// </summary>
        public string BrandName { get; set; }

        /// <summary>
        /// 设备型号
        /// </summary>
        public DeviceType DeviceType { get; set; }

        /// <summary>
        /// 硬件类型（用于组成固件名称，如：RD06_GSM、RD06_WiFi）
        /// </summary>
        public HardwareType HardwareType { get; set; }

        /// <summary>
        /// 模块类型（用于组成固件名称，如：RD06_WiFi_RM04）
        /// </summary>
        public ModuleType ModuleType { get; set; }

        /// <summary>
        /// 协议类型（用于组成固件名称，如：RD06_GSM_Transparent、RD06_WiFi_RM04_Transparent）
        /// </summary>
        public ProtocolType ProtocolType { get; set; }

        /// <summary>
        /// 软件版本号
        /// </summary>
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// 状态（开/关）
        /// </summary>
        public DeviceStatus Status { get; set; }

        /// <summary>
        /// 工作模式
        /// </summary>
        public DeviceMode Mode { get; set; }

        /// <summary>
        /// 是否已锁定（设备信息未修改）
        /// </summary>
        public bool IsLocked { get; set; }

        /// <summary>
        /// 是否调试中
        /// </summary>
        public bool Debugging { get; set; }

        /// <summary>
        /// A new device starts as Unknown, on, working, not debugging and locked. HardwareType,
        /// ModuleType and ProtocolType keep their enum default of zero, and every string property
        /// stays null until it is set.
        /// </summary>
        public Device()
        {
            this.DeviceType = DeviceType.Unknown;
            this.Status = DeviceStatus.ON;
            this.Mode = DeviceMode.Working;
            this.Debugging = false;

            // Set last, so a fresh object reads as unmodified until something clears the flag.
            this.IsLocked = true;
        }

        /// <summary>
        /// Builds a display label. Unknown gives "--". RD06 and RD07 get "(4G)" for LTE hardware,
        /// "(WiFi)" for WiFi hardware and no suffix for any other hardware, so an RD07 with WiFi
        /// gives "RD07(WiFi)". Any other model gives its enum member name.
        /// </summary>
        public string GetDeviceType()
        {
            if(this.DeviceType == DeviceType.Unknown)
            {
                return "--";
            }
            else if(this.DeviceType == DeviceType.RD06)
            {
                string name = "RD06";
                if(this.HardwareType == HardwareType.LTE)
                {
                    name = name + "(4G)";
                }
                else if (this.HardwareType == HardwareType.WiFi)
                {
                    name = name + "(WiFi)";
                }
                return name;
            }
            else if (this.DeviceType == DeviceType.RD07)
            {
                string name = "RD07";
                if (this.HardwareType == HardwareType.LTE)
                {
                    name = name + "(4G)";
                }
                else if (this.HardwareType == HardwareType.WiFi)
                {
                    name = name + "(WiFi)";
                }
                return name;
            }
            else
            {
                // Other models get no hardware suffix, whatever their HardwareType.
                return this.DeviceType.ToString();
            }
        }
    }

    /// <summary>
    /// 设备配置信息
    /// </summary>
    public class DeviceConfig: Device
    {
        public string DeviceID_N { get; set; }

        /// <summary>
        /// APN 0:静态 1:动态 
        /// </summary>
        public int APNType { get; set; }

        /// <summary>
        /// APN 认证方式 0:无认证 1:PAP 2:CHAP 3:PAP or CHAP 
        /// </summary>
        public int APNAuthType { get; set; }

        /// <summary>
        /// APN
        /// </summary>
        public string APN { get; set; }

        /// <summary>
        /// 登陆名称
        /// </summary>
        public string APNName { get; set; }

        /// <summary>
        /// 登陆密码
        /// </summary>
        public string APNPassword { get; set; }

        /// <summary>
        /// 是否启用WIFI
        /// </summary>
        public bool IsWiFi { get; set; }

        /// <summary>
        /// WIFI名称
        /// </summary>
        public string WiFiName { get; set; }

        /// <summary>
        /// WIFI密码
        /// </summary>
        public string WiFiPassword { get; set; }

        public bool IsHttp { get; set; }

        public string IP { get; set; }

        public int Port { get; set; }

        public int Interval { get; set; }

        /// <summary>
        /// TCP-UDP 标记 0/TCP 1/UDP 2/UDP组播
        /// </summary>
        public int TcpUdp { get; set; }

        public int BandRate { get; set; }

        public int DataBits { get; set; }

        public int NumberOfStopBits { get; set; }

        public int Paritybit { get; set; }

        /// <summary>
        /// RS485 协议是数据包协议或者快速协议
        /// </summary>
        public int RS485_WorkingMode { get; set; }

        /// <summary>
        /// RS485 作为从机时模块的地址：1-255
        /// </summary>
        public string RS485_Address { get; set; }

        public int RereadTime { get; set; }

        public int TagAliveTime { get; set; }

        /// <summary>
        /// 代理IP
        /// </summary>
        public string ProxyIP { get; set; }

        /// <summary>
        /// 代理端口
        /// </summary>
        public int ProxyPort { get; set; }

        /// <summary>
        /// 标签
        /// </summary>
        public List<TAG> TagList { get; set; }
    }

    /// <summary>
    /// Plain record of four values; DeviceConfig keeps a list of them in TagList.
    /// </summary>
    public class TAG
    {
        public int ID { get; set; }
        public int Type { get; set; }
        public string Channel { get; set; }
        public string TagID { get; set; }
    }

    /// <summary>
    /// Every string property starts as "" except FirmwareVersion, which starts null. A value that
    /// is never recognized therefore stays empty, and empty values are still compared by the
    /// validity checks.
    /// </summary>
    public class HWInfoModel
    {
        /// <summary>
        /// Maps the Device enums to the spellings used in firmware names. A null device leaves
        /// every default in place. BrandName, ProtocolType and IsStaticIP are not read from the
        /// device, so they keep their defaults.
        /// </summary>
        public HWInfoModel(Device device)
        {
            if (device == null)
            {
                return;
            }

            // Any model other than RD06 or RD07 leaves DeviceType as "".
            if (device.DeviceType == PritaLia.Model.DeviceType.RD06)
            {
                this.DeviceType = "RD06";
            }
            else if (device.DeviceType == PritaLia.Model.DeviceType.RD07)
            {
                this.DeviceType = "RD07";
            }

            if (device.HardwareType == PritaLia.Model.HardwareType.LTE)
            {
                this.HardwareType = "4G";
            }
            else if (device.HardwareType == PritaLia.Model.HardwareType.WiFi)
            {
                this.HardwareType = "WIFI";
            }
            else
            {
                // Any hardware type other than LTE or WiFi is spelled "GSM", so this constructor
                // never leaves HardwareType empty.
                this.HardwareType = "GSM";
            }

            // The module is recorded only for WiFi hardware. For other hardware, or an unlisted
            // module, it stays "", and that empty value is what the validity checks then compare.
            if (device.HardwareType == PritaLia.Model.HardwareType.WiFi)
            {
                if (device.ModuleType == PritaLia.Model.ModuleType.BW16)
                {
                    this.ModuleType = "BW16";
                }
                else if (device.ModuleType == PritaLia.Model.ModuleType.RM04)
                {
                    this.ModuleType = "RM04";
                }
                else if (device.ModuleType == PritaLia.Model.ModuleType.ESP07)
                {
                    // The ESP07 member is written "ESP-07S", the same spelling the string
                    // constructor accepts.
                    this.ModuleType = "ESP-07S";
                }
            }

            // Copied as is, so it can be null. IsFirmwareValid parses it later.
            this.FirmwareVersion = device.FirmwareVersion;
        }

        /// <summary>
        /// 设备型号，如： RD06、RD07
        /// </summary>
        public string DeviceType { get; set; } = "";

        /// <summary>
        /// 设备品牌(对应`Config.ini`文件，如：MELVIVIK,Corporation,QUADELOR)
        /// </summary>
        public string BrandName { get; set; } = "";

        /// <summary>
        /// 硬件类型，如： 4G. GSM. WIFI
        /// </summary>
        public string HardwareType { get; set; } = "";

        /// <summary>
        /// 模块类型， 如：BW16
        /// </summary>
        public string ModuleType { get; set; } = "";

        /// <summary>
        /// 协议类型，如：Transparent
        /// </summary>
        public string ProtocolType { get; set; } = "";

        /// <summary>
        /// 是否静态IP
        /// </summary>
        public bool IsStaticIP { get; set; } = false;

        /// <summary>
        /// 软件版本号
        /// </summary>
        public string FirmwareVersion { get; set; }


        /// <summary>
        /// Parses a name in the layout that ToString produces, so a name given as text can be
        /// compared with a model built from a Device.
        /// </summary>
        public HWInfoModel(string hwInfo)
        {
            // Fields are read by position after splitting on '_'. In "RD07_QUADELOR_WIFI_V2.0.2",
            // field 3 "V2.0.2" is no known module, so ModuleType stays "". Unrecognized values
            // leave "". An RD06 or RD07 name needs at least three fields, four for WIFI, or
            // indexing throws, and a null string throws too.
            var arr = hwInfo.Split(new char[] { '_' });

            /*≥RD07_QUADELOR_WIFI_V2.0.2 */
            if (new string[] { "RD06", "RD07" }.Contains(arr[0].ToUpper()))
            {
                // The text is stored in its original case. The check above ignores case, but
                // IsFirmwareValid and IsConfigValid compare with ordinal equality, so "rd06" and
                // "RD06" differ there.
                this.DeviceType = arr[0];

                // Field 1 becomes BrandName only if, upper-cased, it matches one of nine listed
                // names; otherwise BrandName stays "".
                if (new string[] { "MELVIVIK".ToUpper(), "Corporation".ToUpper(), "Omicron".ToUpper(), "DRAVEMEX".ToUpper(), "BraneLor".ToUpper(), "QUADELOR".ToUpper(), "dordarex".ToUpper(), "KC".ToUpper(), "Standard".ToUpper() }.Contains(arr[1].ToUpper()))
                {
                    this.BrandName = arr[1];
                }

                if (new string[] { "4G", "GSM", "WIFI", "WIFI/LAN" }.Contains(arr[2].ToUpper()))
                {
                    // "WIFI/LAN" is folded into "WIFI", so both spellings compare equal later.
                    // "4G" and "GSM" keep their original casing.
                    if (new string[] { "WIFI", "WIFI/LAN" }.Contains(arr[2].ToUpper()))
                    {
                        this.HardwareType = "WIFI";
                    }
                    else
                    {
                        this.HardwareType = arr[2];
                    }
                }

                if (this.HardwareType == "WIFI")
                {
                    // Accepts only the three module spellings that the Device-based constructor
                    // can produce.
                    if (new string[] { "RM04", "BW16", "ESP-07S" }.Contains(arr[3].ToUpper()))
                    {
                        this.ModuleType = arr[3];
                    }

                    // StaticIP is searched for anywhere in the whole string, not at a fixed
                    // position, because ToString puts it after the optional module and protocol
                    // fields.
                    if (hwInfo.IndexOf("StaticIP", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        this.IsStaticIP = true;
                    }
                }

                // Like every field except the version, the protocol is set only when the first
                // field is RD06 or RD07.
                if (hwInfo.IndexOf("Transparent", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    this.ProtocolType = "Transparent";
                }
            }

            // The version comes from the last field for any model. That field must contain an
            // uppercase "V", and the text after its first character must parse as a Version.
            // "V2.0.2" gives "2.0.2", while "V2" does not parse and leaves FirmwareVersion null.
            if (arr[arr.Length - 1].IndexOf("V") >= 0 && Version.TryParse(arr[arr.Length - 1].Substring(1), out var ver))
            {
                this.FirmwareVersion = ver.ToString();
            }
        }

        /// <summary>
        /// Declared without override, so it runs only through an HWInfoModel reference, while
        /// concatenation and calls through object use object.ToString. RD07, QUADELOR, WIFI, BW16,
        /// 2.0.2 gives "RD07_QUADELOR_WIFI_BW16_V2.0.2".
        /// </summary>
        public string ToString()
        {
            // Model, brand and hardware are always joined, even when empty, so a model with no
            // brand gives two adjacent underscores, as in "RD06__GSM_V1.0".
            var name = this.DeviceType + "_" + this.BrandName + "_" + this.HardwareType;

            if (!string.IsNullOrWhiteSpace(this.ModuleType)) { name += "_" + this.ModuleType; }

            if (!string.IsNullOrWhiteSpace(this.ProtocolType)) { name += "_" + this.ProtocolType; }

            if (this.IsStaticIP) { name += "_StaticIP"; }

            // A null FirmwareVersion adds nothing after the "V", so the name ends in "_V".
            name += "_V" + this.FirmwareVersion;

            return name;
        }

        /// <summary>
        /// 判断固件是否有效
        /// </summary>
        /// <param name="oldHWInfo"></param>
        /// <param name="newHWInfo"></param>
        /// <returns></returns>
        public static bool IsFirmwareValid(HWInfoModel oldHWInfo, HWInfoModel newHWInfo)
        {
            // Model, hardware and module must match exactly and case-sensitively; brand, protocol
            // and the static-IP flag are not compared. The new version must then be equal to or
            // higher than the old one: old 2.0.1 against new 2.0.2 returns true, and equal
            // versions also return true.
            if (oldHWInfo.DeviceType != newHWInfo.DeviceType)
            {
                return false;
            }
            else if (oldHWInfo.HardwareType != newHWInfo.HardwareType)
            {
                return false;
            }
            else if (oldHWInfo.ModuleType != newHWInfo.ModuleType)
            {
                return false;
            }
            else if (System.Version.Parse(oldHWInfo.FirmwareVersion) > System.Version.Parse(newHWInfo.FirmwareVersion))
            {
                // Reached when the new version is lower, for example old 2.0.2 against new 2.0.1.
                // Version.Parse throws on a null or unparseable version, so both models need a
                // FirmwareVersion set.
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Runs the same three identity checks as IsFirmwareValid but leaves the version out, so a
        /// configuration matches across any firmware version.
        /// </summary>
        public static bool IsConfigValid(HWInfoModel oldHWInfo, HWInfoModel newHWInfo)
        {
            if (oldHWInfo.DeviceType != newHWInfo.DeviceType)
            {
                return false;
            }
            else if (oldHWInfo.HardwareType != newHWInfo.HardwareType)
            {
                return false;
            }
            else if (oldHWInfo.ModuleType != newHWInfo.ModuleType)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
