using FreeSql.DataAnnotations;

namespace Selnevio.SystemAuthorization.Entities
{
    /// <summary>
    /// 企业部门基础信息
    /// </summary>
    public class CompanyDepInfo : CompanyBaseInfo
    {
        /// <summary>
        /// CompanyId links the department to its company. Through inheritance, a department also
        /// carries every company column, including the unique ones.
        /// </summary>
        public int CompanyId { get; set; }

        /// <summary>
        /// 部门编号
        /// </summary>
        public int DepNo { get; set; }
        /// <summary>
        /// 部门名称
        /// </summary>
        public string DepName { get; set; }
        /// <summary>
        ///账套
        /// </summary>
        public string Account { get; set; }
    }
}
