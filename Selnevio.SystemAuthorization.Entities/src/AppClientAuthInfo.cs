using FreeSql.DataAnnotations;
using System;

namespace Selnevio.SystemAuthorization.Entities
{
	/// <summary>
	/// 客户端已登录账号
	/// </summary>
	public class AppClientAuthInfo
	{
		/// <summary>
		/// 设备的机器码
		/// </summary>
		[Column(IsPrimary = true)]
		public string DeviceId { get; set; }
		/// <summary>
		/// 客户端类型
		/// </summary>
		[Column(IsPrimary = true)]
		public ClientType ClientType { get; set; }
		/// <summary>
		/// 安桥企业
		/// </summary>
		public int CompanyId { get; set; }
		/// <summary>
		/// 登录账号
		/// </summary>
		public string LoginAccount { get; set; }

		/// <summary>
		/// 最后登录时间
		/// </summary>
		public DateTime LastLoginTime { get; set; }
	}
}
