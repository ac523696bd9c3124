using FreeSql.DataAnnotations;
using System.Collections.Generic;
using System.Linq;

namespace Selnevio.SystemAuthorization.Entities
{
	/// <summary>
	/// 客户端
	/// </summary>
	public class AppClient
	{
		/// <summary>
		/// 客户端类型
		/// </summary>
		[Column(IsPrimary = true)]
		public ClientType ClientType { get; set; }
		/// <summary>
		/// 客户端名称
		/// </summary>
		public string Name { get; set; }

        /// <summary>
        /// 获取所有客户端
        /// </summary>
        /// <returns></returns>
        public static List<AppClient> GetAll(IFreeSql freeSql)
        {
            // Loads every row with no filter. The table holds one row per client kind that has
            // been migrated.
            return freeSql.Select<AppClient>().ToList();
        }
    }
	
}
