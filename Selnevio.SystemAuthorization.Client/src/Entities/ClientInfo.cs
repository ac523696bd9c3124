using System;
using System.Collections.Generic;

namespace Selnevio.SystemAuthorization.Client.Entities
{
    /// <summary>
    /// 客户端信息
    /// </summary>
    class ClientInfo
    {
        public int Id { get; set; }

        /// <summary>
        /// 基础数据交换服务
        /// </summary>
        public string BasicsUriRoot { get; set; }

        /// <summary>
        /// 授权码
        /// </summary>
        public string AuthCode { get; set; }
        

        // 预留【用户信息】
        /// <summary>
        /// 用户账号
        /// </summary>
        public string UserAccount { get; set; }
        /// <summary>
        /// 权限数字值
        /// </summary>
        public int DepNo { get; set; }

        /// <summary>
        /// Filled by the sign-in dialog with the service addresses it got back; after a successful
        /// sign-in it holds at least one entry, and AuthCode is "public" for the public service.
        /// </summary>
        public Dictionary<int, string> RootUris { get; set; }


        public DateTime UpdateTime { get;  set; }

        public bool IsTest { get; set; }
    }
}
