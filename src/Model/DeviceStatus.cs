namespace PritaLia.Model
{
    /// <summary>
    /// 开机状态
    /// </summary>
    public enum DeviceStatus
    {
        /// <summary>
        /// Values follow declaration order: OFF = 0, ON = 1, Restart = 2.
        /// </summary>
        OFF,        //关机
        ON,         //开机
        Restart     //重启
    }
}
