namespace PritaLia.Model
{
    /// <summary>
    /// 工作模式
    /// </summary>
    public enum DeviceMode
    {
        /// <summary>
        /// Values follow declaration order, from Working = 0 to Debugging = 4.
        /// </summary>
        Working,        //工作模式 
        Sleep,          //睡眠模式
        Configuration,    //配置模式
        OTA,      //OTA升级模式
        Debugging   //调试模式
    }
}
