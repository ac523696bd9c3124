namespace Selnevio.SystemAuthorization.Entities
{
    /// <summary>
    /// 应用类型
    /// </summary>
    public enum ApplicationType
    {
        ERP = 1,
    }
}
