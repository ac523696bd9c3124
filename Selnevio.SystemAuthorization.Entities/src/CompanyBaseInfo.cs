using FreeSql.DataAnnotations;
using System;
using System.Collections.Generic;

namespace Selnevio.SystemAuthorization.Entities
{
	/// <summary>
	/// Name, TelNum and AuthCode are each unique across companies. An insert or update that repeats
	/// any one of them is rejected by the database.
	/// </summary>
	[Index("un_CompanyBaseInfo_Name", nameof(Name), true)]
    [Index("un_CompanyBaseInfo_TelNum", nameof(TelNum), true)]
    [Index("un_CompanyBaseInfo_AuthCode", nameof(AuthCode), true)]
	/// <summary>
	/// 企业基础信息
	/// </summary>
	public class CompanyBaseInfo
	{
		/// <summary>
		/// The database assigns the Id, so leave it unset on insert and read it back after the
		/// insert.
		/// </summary>
		[Column(IsIdentity = true)]
		public int Id { get; set; }
		/// <summary>
		/// 企业名称
		/// </summary>
		[Column(StringLength = 200, IsNullable =false)]
		public string Name { get; set; }
        /// <summary>
        /// 电话号码
        /// </summary>
        [Column(StringLength = 20, IsNullable = false)]
        public string TelNum { get; set; }
        /// <summary>
        /// 授权码
        /// </summary>
        [Column(StringLength = 20, IsNullable = false)]
		public string AuthCode { get; set; }
		/// <summary>
		/// 地址
		/// </summary>
		[Column(StringLength = 200)]
		public string Address { get; set; }
		/// <summary>
		/// 法人
		/// </summary>
		[Column(StringLength = 100)]
		public string LegalPerson { get; set; }
		/// <summary>
		/// 禁止更新
		/// </summary>
		[Column]
		public bool DisableUpdate { get; set; }
        /// <summary>
        /// 安桥本地数据库连接字符串
        /// </summary>
        public string SqlConStr { get; set; }

        /// <summary>
        /// 最后一次人员同步时间
        /// </summary>
        public DateTime? SyschUserTime { get; set; }

        /// <summary>
        /// 启用，强制停用时设为否
        /// </summary>
        [Column]
        public bool Enable { get; set; }
        /// <summary>
        /// 该企业拥有的服务
        /// </summary>
        public List<CompanyServiceInfo> CompanyServices { get; set; }
    }
}
