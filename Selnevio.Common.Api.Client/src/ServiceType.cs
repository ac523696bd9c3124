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
        /// <summary>
        /// 更新服务的根（UpdateHelper）
        /// </summary>
        , PERMISSION
        , Server_App, Server_Task, Server_Pms_WebApi, AnqiaoDesktop
        , None = -1
        /// <summary>
        /// 基础服务：Basecs 的全名
        /// </summary>
        , Basics = Basecs
    }
}
