/*
 * Maps a client type to a service type it supports; the unique index keeps each client-service
 * pair stored at most once.
 */
using FreeSql.DataAnnotations;
using System;

namespace Selnevio.SystemAuthorization.Entities
{
	[Index("index_ClientService_un", nameof(ClientType) + "," + nameof(ServiceType), IsUnique = true)]
	/// <summary>
	/// 客户端支持的服务器
	/// </summary>
	public class ClientService
	{
		public ClientType ClientType { get; set; }
		/// <summary>
		/// 安桥服务器类型
		/// </summary>
		public Common.Api.Client.ServiceType ServiceType { get; set; }
	}
}
