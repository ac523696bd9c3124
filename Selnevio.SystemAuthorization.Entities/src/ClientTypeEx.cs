/*
 * Extension methods on ClientType that give its display name and read the service types linked to
 * it in the ClientService table.
 */
using Selnevio.Common.Api.Client;
using System.Collections.Generic;
using System.Linq;

namespace Selnevio.SystemAuthorization.Entities
{
	public static class ClientTypeEx
	{
        /// <summary>
        /// 客户端名称（中文）
        /// </summary>
        /// <param name="clientType"></param>
        /// <returns></returns>
        public static string ClientName(this ClientType clientType)
        {
            switch (clientType)
            {
                case ClientType.WinForm:
                    return "WinForm客户端";
                case ClientType.App:
                    return "App客户端";
                case ClientType.WxDkXcx:
                    return "微信打卡";
                default:
                    // Members without a case, such as BasisExchange, fall through here, giving the
                    // prefix plus the enum name, e.g. 未知客户端BasisExchange.
                    return "未知客户端" + clientType.ToString();
            }
        }

        public static List<ServiceType> GetAllServiceTypes(this ClientType clientType , IFreeSql freeSql)
        {
            // Returns only the service type column of the matching rows; a client with no linked
            // rows gives an empty list.
            return freeSql.Select<ClientService>()
                        .Where(o => o.ClientType == clientType)
                        .ToList(o => o.ServiceType);
        }
    }
}
