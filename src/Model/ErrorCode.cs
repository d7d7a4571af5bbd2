/*
 * Request result codes from 0 to 3, where 0 means success.
 */
namespace PritaLia.Model
{
    public enum ErrorCode
    {
        OK = 0,             //请求成功
        Error = 1,            //请求错误
        NoConnection = 2,      //连接失败
        UserReplacementDevice = 3  //设备被其他用户登录
    }
}
