// Stand-in for the licence (authorisation) server, which can't be had here. It always refuses:
// every answer is null or empty and nothing is stored.
using System.Collections.Generic;
using System.ServiceModel;
using Selnevio.SystemAuthorization.Api;
using Selnevio.SystemAuthorization.Entities;

namespace StubServers
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class RefusingAuthorization : IAuthorization
    {
        public Dictionary<int, string> VerifyAuthCode(string authCode, ClientType clientType) => null;
        public KeyValuePair<string, Dictionary<int, string>> VerifyAuthTest(ClientType clientType) => default(KeyValuePair<string, Dictionary<int, string>>);
        public CompanyBaseInfo GetAppClientAuthInfo(string deviceId, ClientType clientType) => null;
        public void SetAppClientAuthInfo(string deviceId, string authCode, int depNo, string loginAccount, ClientType clientType) { }
        public List<CompanyDepInfo> GetUserCompanyInfo(string account, string deviceId, ClientType clientType, int applicationType) => null;
    }
}
