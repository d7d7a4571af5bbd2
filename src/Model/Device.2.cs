using System;
using System.Collections.Generic;

namespace PritaLia.Model
{
    /// <summary>
    /// Plain state holder; nothing here validates values.
    /// </summary>
    public class Device
    {
        /// <summary>
        /// 设备编号
        /// </summary>
        public string DeviceID { get; set; }

        /// <summary>
        /// 设备类型
        /// </summary>
        public DeviceType DType { get; set; }

        /// <summary>
        /// 固件版本
        /// </summary>
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// 设备状态
        /// </summary>
        public DeviceStatus Status { get; set; }

        /// <summary>
        /// 设备工作开关
        /// </summary>
        public DeviceMode Mode { get; set; }

        /// <summary>
        /// 设备锁定
        /// </summary>
        public bool IsLocked { get; set; }

        /// <summary>
        /// 是否调试模式
        /// </summary>
        public bool Debugging { get; set; }

        /// <summary>
        /// New instances are Unknown, ON, Working, locked and not in debug mode.
        /// </summary>
        public Device()
        {
            DType = DeviceType.Unknown;
            Status = DeviceStatus.ON;
            Mode = DeviceMode.Working;
            Debugging = false;
            IsLocked = true;
        }

        public string GetDeviceType()
        {
            if (DType == DeviceType.Unknown) return "--";
            if (DType == DeviceType.RD06_4G) return "RD06(4G)";
            if (DType == DeviceType.RD06_WiFi) return "RD06(WiFi)";
            if (DType == DeviceType.RD07_4G) return "RD07(4G)";
            if (DType == DeviceType.RD07_WiFi) return "RD07(WiFi)";

            // Enum values without a fixed label fall back to their enum name.
            return DType.ToString();
        }
    }

    /// <summary>
    /// Editable settings on top of Device. DeviceID_N holds the requested new ID next to the
    /// inherited DeviceID. TagList stays null until assigned.
    /// </summary>
    public class DeviceConfig : Device
    {

        /// <summary>
        /// 设备新编号
        /// </summary>
        public string DeviceID_N { get; set; }

        /// <summary>
        /// APN类型
        /// </summary>
        public int APNType { get; set; }
        /// <summary>
        /// APN认证类型
        /// </summary>
        public int APNAuthType { get; set; }
        /// <summary>
        /// APN链接
        /// </summary>
        public string APN { get; set; }
        /// <summary>
        /// APN账户
        /// </summary>
        public string APNName { get; set; }
        /// <summary>
        /// APN密码
        /// </summary>
        public string APNPassword { get; set; }
        /// <summary>
        /// 使用WiFi
        /// </summary>
        public bool IsWiFi { get; set; }
        /// <summary>
        /// WiFi名称
        /// </summary>
        public string WiFiName { get; set; }
        /// <summary>
        /// WiFi密码
        /// </summary>
        public string WiFiPassword { get; set; }
        /// <summary>
        /// 使用HTTP
        /// </summary>
        public bool IsHttp { get; set; }
        /// <summary>
        /// 服务器IP
        /// </summary>
        public string IP { get; set; }
        /// <summary>
        /// 服务器端口
        /// </summary>
        public int Port { get; set; }
        /// <summary>
        /// 服务器时间
        /// </summary>
        public int Interval { get; set; }
        /// <summary>
        /// 服务器协议
        /// </summary>
        public int TcpUdp { get; set; }
        /// <summary>
        /// 串口波特率
        /// </summary>
        public int BandRate { get; set; }
        /// <summary>
        /// 串口数据位
        /// </summary>
        public int DataBits { get; set; }
        /// <summary>
        /// 串口停止位
        /// </summary>
        public int NumberOfStopBits { get; set; }
        /// <summary>
        /// 串口奇偶校验位
        /// </summary>
        public int Paritybit { get; set; }
        /// <summary>
        /// RS485工作模式
        /// </summary>
        public int RS485_WorkingMode { get; set; }
        /// <summary>
        /// RS485滑动条址
        /// </summary>
        public string RS485_Address { get; set; }

        /// <summary>
        /// 标签识别间隔时间（重读时间）
        /// 单位：秒
        /// 0意味着不进行重复上报
        /// </summary>
        public int RereadTime { get; set; }

        /// <summary>
        /// 标签生存时间
        /// 单位：SECOND
        /// </summary>
        public int TagAliveTime { get; set; }

        /// <summary>
        /// 代理服务器IP
        /// </summary>
        public string ProxyIP { get; set; }

        /// <summary>
        /// 代理服务器端口
        /// </summary>
        public int ProxyPort { get; set; }

        /// <summary>
        /// TAG列表
        /// </summary>
        public List<TAG> TagList { get; set; }
    }

    /// <summary>
    /// Ranges such as ID 2~9 and the Channel format are documented only; nothing enforces them.
    /// </summary>
    public class TAG
    {
        /// <summary>
        /// 下标ID
        /// 范围：2~9
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// 类型
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// 端口号
        /// n-0~3 A~D
        /// m-0 RFID
        /// m-1 UHF
        /// </summary>
        public string Channel { set; get; }

        /// <summary>
        /// Leaves ID and Type at 0 and the strings at null.
        /// </summary>
        public TAG()
        {
        }

        /// <summary>
        /// 标签ID
        /// </summary>
        public string TagID { set; get; }
    }
}
