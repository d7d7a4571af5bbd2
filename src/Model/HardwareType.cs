namespace PritaLia.Model
{
    /// <summary>
    /// 硬件类型
    /// </summary>
    public enum HardwareType
    {
        /// <summary>
        /// Unknown is zero, so an unassigned value reads as Unknown.
        /// </summary>
        Unknown = 0,    //未知
        GSM = 1,        //GSM
        LTE = 2,        //4G
        WiFi = 3,       //WiFi/LAN
    }
}
