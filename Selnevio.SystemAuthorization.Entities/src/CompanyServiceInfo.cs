using FreeSql.DataAnnotations;
using Selnevio.Common.Api.Client;
using System;

namespace Selnevio.SystemAuthorization.Entities
{
    /// <summary>
    /// One row grants one service to one company. Enable and EndUpdateTime decide whether the grant
    /// is in force.
    /// </summary>
    [Index("un_CompanyServiceInfo_CompanyId", nameof(CompanyId))]
    /// <summary>
    /// 企业服务信息
    /// </summary>
    public class CompanyServiceInfo
    {

        /// <summary>
        /// Database-assigned. Callers set only CompanyId before inserting.
        /// </summary>
        [Column(IsIdentity =true)]
        public int Id { get; set; }
        /// <summary>
        /// 所属公司编号
        /// </summary>
        public int CompanyId { get; set; }

        /// <summary>
        /// Navigation to the owning company. Matching it to CompanyId depends on FreeSql's naming
        /// conventions.
        /// </summary>
        public CompanyBaseInfo Company { get; set; }

        /// <summary>
        ///服务类型
        /// </summary>
        public ServiceType ServiceType { get; set; }
        /// <summary>
        /// 服务名称
        /// </summary>
        public string ServiceName => ServiceType.ServiceName();
        /// <summary>
        /// 根路径
        /// </summary>
        [Column(StringLength = 50)]
        public string RootUri { get; set; }
        /// <summary>
        /// 版本
        /// </summary>
        [Column(StringLength = 50)]
        public string LastVersion { get; set; }
        /// <summary>
        /// 升级规则
        /// </summary>
        [Column(StringLength = 200)]
        public string UpdateRules { get; set; }
        /// <summary>
        /// 最后的更新检查时间
        /// </summary>
        public DateTime? LastUpdateTime { get; set; }

        /// <summary>
        /// 启用
        /// </summary>
        public bool Enable { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        [Column(StringLength = 400)]
        public string Remark { get; set; }
        /// <summary>
        /// 有效期
        /// </summary>
        public DateTime? EndUpdateTime { get; set; }
    }
}
