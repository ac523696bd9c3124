using FreeSql.DataAnnotations;
using System.Collections.Generic;
using System.Linq;

namespace Selnevio.SystemAuthorization.Entities
{
	/// <summary>
	/// 安桥后台服务器
	/// </summary>
	public class AppService
	{
		/// <summary>
		/// 服务器类型
		/// </summary>
		[Column(IsPrimary = true)]
		public Common.Api.Client.ServiceType ServiceType { get; set; }
		/// <summary>
		/// 服务器名称
		/// </summary>
		public string Name { get; set; }


        /// <summary>
        /// 获取所有服务器
        /// </summary>
        /// <returns></returns>
        public static List<AppService> GetAll(IFreeSql freeSql)
        {
            // Loads every row with no filter. The table holds one row per service type other than
            // None, filled at startup.
            return freeSql.Select<AppService>().ToList();
        }
    }
}
