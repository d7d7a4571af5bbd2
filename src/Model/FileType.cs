namespace PritaLia.Model
{
    /// <summary>
    /// 打包文件类型
    /// </summary>
    public enum FileType
    {
        /// <summary>
        /// Package headers store the member name, so renaming breaks existing packages.
        /// </summary>
        Firmware = 0,   //固件（.fw）
        Conf = 1,       //配置文件（.conf）
    }
}
