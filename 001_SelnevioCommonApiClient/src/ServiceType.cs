namespace Selnevio.Common.Api.Client
{
    /// <summary>
    /// 服务类型
    /// </summary>
    public enum ServiceType
    {
        Basecs,
        Business,
        App,
        /// <summary>
        /// WxDkService has no case in the name switches, so it gets their default text.
        /// </summary>
        AppUpdate, ResourceService
        , WxDkService
    }
}
