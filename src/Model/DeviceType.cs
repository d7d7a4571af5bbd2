namespace PritaLia.Model
{
    public enum DeviceType
    {
        /// <summary>
        /// Values are set explicitly, so reordering members keeps each code.
        /// </summary>
        Unknown = 0,    //未知
        RD06 = 1,       //RD06
        RD07 = 2,       //RD07
        RD06_WiFi = 3,   //RD06+WiFi
        RD07_WiFi = 4,   //RD07+WiFi
        RD06_4G = 5,   //RD06+4G
        RD07_4G = 6,   //RD07+4G
    }
}
