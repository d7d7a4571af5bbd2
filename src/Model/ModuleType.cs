namespace PritaLia.Model
{
    /// <summary>
    /// 模块类型（WiFi硬件）
    /// </summary>
    public enum ModuleType
    {
        /// <summary>
        /// Unknown is zero, the value an unassigned field holds by default.
        /// </summary>
        Unknown = 0,    //未知
        RM04 = 1,       //RM04
        BW16 = 2,       //BW16
        ESP07 = 3,      //ESP-07S
    }
}
