namespace PritaLia.Model
{
    /// <summary>
    /// 协议类型
    /// </summary>
    public enum ProtocolType
    {
        /// <summary>
        /// Unknown is zero, so an unassigned value reads as Unknown.
        /// </summary>
        Unknown = 0,        //未知
        Transparent = 1,    //透传
    }
}
