/*
 * WCF service contract for licensing. It covers checking a licence code or obtaining a trial, each
 * yielding a map from service type number to root address. It also reads and records which company
 * a device uses, and lists the companies an account belongs to.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Selnevio.SystemAuthorization.Entities;

namespace Selnevio.SystemAuthorization.Api
{
    /// <summary>
    /// 授权服务
    /// </summary>
    [ServiceContract]
    public interface IAuthorization
    {
        /// <summary>
        /// 验证授权码，返回 服务类型 -> 根路径；无效时为空
        /// </summary>
        [OperationContract]
        Dictionary<int, string> VerifyAuthCode(string authCode, ClientType clientType);

        /// <summary>
        /// 试用：授权码与 服务类型 -> 根路径
        /// </summary>
        [OperationContract]
        KeyValuePair<string, Dictionary<int, string>> VerifyAuthTest(ClientType clientType);

        [OperationContract]
        CompanyBaseInfo GetAppClientAuthInfo(string deviceId, ClientType clientType);

        /// <summary>
        /// Records the device's licence code, department and login account for the given client
        /// type; nothing is returned.
        /// </summary>
        [OperationContract]
        void SetAppClientAuthInfo(string deviceId, string authCode, int depNo, string loginAccount, ClientType clientType);

        [OperationContract]
        List<CompanyDepInfo> GetUserCompanyInfo(string account, string deviceId, ClientType clientType, int applicationType);
    }
}
