namespace Selnevio.SystemAuthorization.Entities
{
    /// <summary>
    /// 客户端类型
    /// </summary>
    public enum ClientType
    {
        /// <summary>
        /// winform客户端
        /// </summary>
        WinForm = 1,
        /// <summary>
        /// app客户端
        /// </summary>
        App = 2,
        /// <summary>
        /// 微信打卡客户端
        /// </summary>
        WxDkXcx = 5,
        /// <summary>
        /// 基础数据交换（授权窗口）
        /// </summary>
        BasisExchange = 6,
    }
}
