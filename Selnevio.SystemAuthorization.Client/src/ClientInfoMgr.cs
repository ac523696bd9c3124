using LiteDB;
using Selnevio.Common.Api.Client;
using Selnevio.Common.Basics.Compute;
using Selnevio.Common.Resources;
using Selnevio.Controls.Ex;
using Selnevio.SystemAuthorization.Api;
using Selnevio.SystemAuthorization.Client.Entities;
using LogEx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Selnevio.SystemAuthorization.Entities;

namespace Selnevio.SystemAuthorization.Client
{
    /// <summary>
    /// 连接信息管理
    /// </summary>
    public class ClientInfoMgr
    {
        private enum ClientInofType
        {
            Normal = 1,
            Test = 100
        }

        private static LiteDatabase LiteDb
        {
            get
            {
                var dataBaseFolde = EnvironmentPath.LocalDataPath;
                if (!System.IO.Directory.Exists(dataBaseFolde))
                {
                    System.IO.Directory.CreateDirectory(dataBaseFolde);
                }
                return new LiteDatabase(new ConnectionString() { Filename = System.IO.Path.Combine(dataBaseFolde, "ClientInfo"), Password = "YOUR_DB_PASSWORD" });
            }
        }

        public const string PublicAuthCode = "public";
        public const string TestAuthCode = "试用";

        /// <summary>
        /// 当前授权码
        /// </summary>
        public static string AuthCode { get; private set; }

        /// <summary>
        /// 当前单位编号
        /// </summary>
        public static int DepNo { get; private set; }

        /// <summary>
        /// 当前登录账号
        /// </summary>
        public static string LoginAccount { get; private set; }

        /// <summary>
        /// 登录成功（把连接信息发到Task中）
        /// </summary>
        public static event EventHandler<EventArgs> LoginSuccessed;

        /// <summary>
        /// 获取一个连接信息实体
        /// </summary>
        /// <param name="clientInofType"></param>
        /// <returns></returns>
        static ClientInfo Get(ClientInofType clientInofType = ClientInofType.Normal)
        {
            ClientInfo rlt = null;
            int id = (int)clientInofType;
            using (var db = LiteDb)
            {
                rlt = db.GetCollection<ClientInfo>().FindOne(o => o.Id == id);
                db.Dispose();
            }
            return rlt;
        }

        public static Dictionary<string, string> GetOldLoginInfo()
        {
            Dictionary<string, string> rlt = new Dictionary<string, string>();
            try
            {
                var clientInfo = Get(ClientInofType.Normal);
                rlt.Add("AuthCode", clientInfo.AuthCode);
                rlt.Add("DepNo", clientInfo.DepNo.ToString());
                rlt.Add("UserAccount", clientInfo.UserAccount);
            }
            catch
            {
            }

            return rlt;
        }

        /// <summary>
        /// 更新或新增 登录信息
        /// </summary>
        /// <param name="clientInfo"></param>
        /// <param name="clientInofType"></param>
        static void UpdateOrAdd(ClientInfo clientInfo, ClientInofType clientInofType = ClientInofType.Normal)
        {
            int id = (int)clientInofType;
            clientInfo.Id = id;
            using (var db = LiteDb)
            {
                var colct = db.GetCollection<ClientInfo>();
                clientInfo.UpdateTime = DateTime.Now;
                if (db.GetCollection<ClientInfo>().FindOne(o => o.Id == id) == null)
                {
                    colct.Insert(clientInfo);
                }
                else
                {
                    colct.Update(clientInfo);
                }
                db.Dispose();
            }
        }

        /// <summary>
        /// 是否需要重新验证授权
        /// </summary>
        /// <param name="rlt"></param>
        /// <returns></returns>
        static bool NeetAuthorization(ClientInfo rlt)
        {
            if (rlt == null) return true;
            if (string.IsNullOrWhiteSpace(rlt.AuthCode) || (rlt.RootUris?.Count ?? 0) == 0) return true;
            return false;
        }

        /// <summary>
        /// 软件启动时的初始化程序：根据本地配置，连接授权服务器，进行授权并获取授权码，将获取的授权码域请求的Url保存到本机
        /// </summary>
        /// <returns>是否执行成功</returns>
        public static bool InitClient()
        {
            var basicsUriRoot = GenerateTool.ConstConfigMgr.GetConst(GenerateTool.ConstName.BasicServiceRoot);
            ServiceChannelEx.SetRootUri(ServiceType.Basics, basicsUriRoot);
            var rlt = Get(ClientInofType.Normal);
            if (rlt == null || rlt.BasicsUriRoot != basicsUriRoot)
            {
                rlt = new ClientInfo() { BasicsUriRoot = basicsUriRoot };
            }
            if (string.IsNullOrWhiteSpace(rlt?.AuthCode))
            {
                rlt.AuthCode = PublicAuthCode;
            }
            if (rlt.RootUris?.Count > 0)
            {
                setRootUri(null);
                if (rlt.UpdateTime.AddDays(1) > DateTime.Now)
                {
                    Task.Factory.StartNew(() =>
                      {
                          try
                          {
                              getAndCheckCmpInfoByDeviceId(rlt);
                          }
                          catch
                          {

                          }
                      });
                }
                return true;
            }
            else
            {
                rlt.BasicsUriRoot = basicsUriRoot;

                return getAndCheckCmpInfoByDeviceId(rlt);
            }
        }

        /// <summary>
        /// 通过设备id 获取单位信息，获取不到时使用公共授权码
        /// </summary>
        /// <param name="rlt"></param>
        /// <returns></returns>
        static bool getAndCheckCmpInfoByDeviceId(ClientInfo rlt)
        {
            CompanyBaseInfo cmpInfo = getCmpInfoByDeviceId();
            if (string.IsNullOrWhiteSpace(cmpInfo?.AuthCode) || (cmpInfo.CompanyServices?.Count ?? 0) == 0)
            {
                var rootUris = getAndVerifyAuthCode(PublicAuthCode);
                if (rootUris == null || rootUris.Count == 0)
                {
                    return false;
                }
                cmpInfo = new CompanyDepInfo()
                {
                    AuthCode = PublicAuthCode,
                    DepNo = rlt?.DepNo ?? 0,
                    CompanyServices = rootUris.Select(t => new CompanyServiceInfo() { ServiceType = (ServiceType)t.Key, RootUri = t.Value }).ToList()
                };
            }
            return setAuthAndRoots(rlt, cmpInfo);
        }

        /// <summary>
        /// 通过设备id 获取单位信息
        /// </summary>
        /// <returns></returns>
        static CompanyBaseInfo getCmpInfoByDeviceId()
        {
            CompanyBaseInfo rlt = null;
            try
            {
                string deviceId = getDeviceId();
                IAuthorization vapi = ServiceChannelEx.GetApi<IAuthorization>(ServiceType.Basics);
                using (vapi as IDisposable)
                {
                    rlt = vapi.GetAppClientAuthInfo(deviceId, ClientType.App);
                }
            }
            catch
            {
            }
            return rlt;
        }

        public static string getDeviceId()
        {
            var info = ComputerInfo.Instance();
            return info.CpuID + "_" + info.MacAddress;
        }

        /// <summary>
        /// 修改授权码方法
        /// </summary>
        /// <returns>成功则返回 true，否则返回 false</returns>
        public static bool ChangeAuthCode()
        {
            return ChangeAuthCode(null);
        }

        /// <summary>
        /// 切换至试用状态
        /// </summary>
        /// <returns></returns>
        public static bool ChangeAuthToTest()
        {
            IAuthorization vapi = ServiceChannelEx.GetApi<IAuthorization>(ServiceType.Basics);
            Dictionary<int, string> rlt = null;
            string authCode;
            using (vapi as IDisposable)
            {
                try
                {
                    var tRlt = vapi.VerifyAuthTest(ClientType.App);
                    authCode = tRlt.Key;
                    rlt = tRlt.Value;
                }
                catch (Exception ex)
                {
                    authCode = TestAuthCode;
                    try
                    {
                        // 使用老方法再试一次
                        rlt = vapi.VerifyAuthCode(authCode, ClientType.App);
                        try
                        {
                            LogMgr.Get().Error(ex); Console.WriteLine(ex);
                        }
                        catch { }
                    }
                    catch { }
                }
                ServiceChannelEx.Close(vapi);
            }
            if (rlt == null || rlt.Count == 0)
            {
                return false;
            }
            UpdateOrAdd(new ClientInfo()
            {
                AuthCode = authCode,
                RootUris = rlt
            });
            return setRootUri();
        }

        /// <summary>
        /// 获取用户授权注册网页地址
        /// 2020-02-26 配置改到 txt文件中
        /// </summary>
        /// <returns></returns>
        public static string GetRegistUrl()
        {
            string url = "";
            try
            {
                url = GetStaticConfigStr("RegistUrl");
            }
            catch
            {
            }

            if (url == null)
            {
                url = "http://203.0.113.10:6663/#/register";
            }
            return url;
        }

        /// <summary>
        /// 一站式服务登录窗体
        /// </summary>
        /// <returns></returns>
        static bool ChangeAuthCode(ClientInfo clientInfo)
        {
            if (clientInfo == null) { clientInfo = Get(); }
            if (clientInfo == null) { clientInfo = new ClientInfo(); }
            if (string.IsNullOrWhiteSpace(clientInfo.AuthCode))
            {
                clientInfo.AuthCode = PublicAuthCode;
            }
            DialogResult dialogResult = DialogResult.None;
            Win32Window.TryInvokeThroughMainForm((iwin) =>
            {
                var form = new FrmSystemAuthorization(Pictures.Icon)
                {
                    ClientInfo = clientInfo,
                    VerifyAuthCode = getAndVerifyAuthCode
                };
                dialogResult = form.ShowDialog(iwin);
            });

            if (dialogResult == DialogResult.OK)
            {
                UpdateOrAdd(clientInfo);
                return setRootUri();
            }
            return false;
        }

        /// <summary>
        /// 设置 TargetIp
        /// </summary>
        /// <param name="rlt"></param>
        /// <returns></returns>
        static bool setRootUri(ClientInfo rlt = null)
        {
            if (rlt == null) { rlt = Get(ClientInofType.Normal); }
            if (rlt != null) AuthCode = rlt.AuthCode;
            if (rlt == null || rlt.RootUris == null || rlt.RootUris.Count == 0) return false;
            ServiceChannelEx.ClearRootUris();
            foreach (var item in rlt.RootUris)
            {
                ServiceChannelEx.SetRootUri((ServiceType)item.Key, item.Value);
            }
            return true;
        }

        /// <summary>
        /// 获取授权码
        /// </summary>
        /// <returns></returns>
        static Dictionary<int, string> getAndVerifyAuthCode(string authCode)
        {

            IAuthorization vapi = ServiceChannelEx.GetApi<IAuthorization>(ServiceType.Basics);
            Dictionary<int, string> rlt = null;
            using (vapi as IDisposable)
            {
                try
                {
                    rlt = vapi.VerifyAuthCode(authCode, ClientType.App);
                }
                catch (System.ServiceModel.EndpointNotFoundException ex)
                {
                    try { LogMgr.Get().Error(ex); } catch { }
#if DEBUG
                    rlt = new Dictionary<int, string>()
                    {
                        {1, "http://127.0.0.1/Spp" },
                        {2, "http://127.0.0.1/Wps" },
                        {100, "http://127.0.0.1/Wps" }
                    };
#else
                    return null;
#endif
                }
                catch (Exception ex)
                {
                    try { LogMgr.Get().Error(ex); } catch { }
                    return null;
                }
                ServiceChannelEx.Close(vapi);
            }
            if (rlt == null || rlt.Count == 0)
            {
                return null;
            }
            return rlt;
        }

        /// <summary>
        /// 上传用户信息
        /// </summary>
        /// <param name="loginAccount"></param>
        [Obsolete("请传入单位编码参数depNo")]
        public static void UpLoadUserInfo(string loginAccount)
        {
            UpLoadUserInfo(loginAccount, 0);
        }
        /// <summary>
        /// 上传用户信息
        /// </summary>
        /// <param name="loginAccount"></param>
        /// <param name="depNo"></param>
        public static void UpLoadUserInfo(string loginAccount, int depNo)
        {
            LoginAccount = loginAccount;
            DepNo = depNo;
            string deviceId = getDeviceId();
            var clientInfo = Get(ClientInofType.Normal);
            if (clientInfo != null) clientInfo.DepNo = depNo;
            try
            {
                LoginSuccessed?.Invoke(clientInfo, new EventArgs());
            }
            catch
            {
            }
            if (string.IsNullOrWhiteSpace(deviceId) || clientInfo == null || string.IsNullOrWhiteSpace(clientInfo.AuthCode))
            {
                return;
            }
            Task.Factory.StartNew(() =>
            {
                try
                {
                    IAuthorization vapi = ServiceChannelEx.GetApi<IAuthorization>(ServiceType.Basics);
                    using (vapi as IDisposable)
                    {
                        vapi.SetAppClientAuthInfo(deviceId, clientInfo.AuthCode, depNo, loginAccount, ClientType.App);
                    }
                }
                catch
                {
                }
            });
        }

        /// <summary>
        /// 通过账号设置请求的 WCF接口根路径
        /// </summary>
        /// <returns></returns>
        public static bool SetCompanysByAccount(string account, string deviceId)
        {
            ClientInfo old;
            try
            {
                old = Get();
                if (old == null)
                {
                    old = new ClientInfo();
                }
                if (old.UserAccount == account)
                {
                    if (old.RootUris?.Count > 0)
                    {
                        if (old.UpdateTime.AddDays(1) < DateTime.Now)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                try
                                {
                                    updateCmpByAccount(old, account, deviceId, false);
                                }
                                catch
                                {

                                }

                            });
                        }
                        return setRootUri();
                    }
                }
                updateCmpByAccount(old, account, deviceId);
            }
            catch (Exception ex)
            {
                try
                {
                    LogMgr.Get().Warn(ex);
                }
                catch
                {

                }
                return false;
            }
            return true;
        }

        static bool updateCmpByAccount(ClientInfo old, string account, string deviceId, bool needSelectByHandle = true)
        {
            IAuthorization vapi = ServiceChannelEx.GetApi<IAuthorization>(ServiceType.Basics);
            List<CompanyDepInfo> rlt = null;
            using (vapi as IDisposable)
            {
                rlt = vapi.GetUserCompanyInfo(account, deviceId, ClientType.App, (int)ApplicationType.ERP);
            }
            if (rlt == null || rlt.Count == 0)
            {
                return false;
            }
            try
            {
                using (var db = LiteDb)
                {
                    var colct = db.GetCollection<CompanyDepInfo>();
                    colct.DeleteMany(t => true);
                    colct.Insert(rlt);
                    db.Dispose();
                }
            }
            catch
            {
            }
            if (rlt.Count == 1)
            {
                return setAuthAndRoots(old, rlt[0]);
            }
            else
            {
                var selected = rlt.Find(t => t.AuthCode == old.AuthCode);
                if (selected == null && needSelectByHandle)
                {
                    //弹窗选择公司
                    DialogResult dialogResult = DialogResult.None;
                    Win32Window.TryInvokeThroughMainForm((iwin) =>
                    {
                        var form = new FrmSelectCompany(null, rlt, old?.AuthCode, old?.DepNo ?? 0);
                        dialogResult = form.ShowDialog(iwin);
                        if (dialogResult == DialogResult.OK)
                        {
                            selected = form.SelectedCompany;
                        }
                    });
                }
                return selected != null && setAuthAndRoots(old, selected);
            }
        }

        /// <summary>
        /// 设置授权和复位设置
        /// </summary>
        /// <param name="_old"></param>
        /// <param name="selected"></param>
        /// <returns></returns>
        static bool setAuthAndRoots(ClientInfo _old, CompanyDepInfo selected)
        {
            _old.AuthCode = selected.AuthCode;
            _old.DepNo = selected.DepNo;
            _old.RootUris = selected.CompanyServices.ToDictionary(t => (int)t.ServiceType, t => t.RootUri);
            _old.UpdateTime = DateTime.Now;
            UpdateOrAdd(_old);
            return setRootUri();
        }
        static bool setAuthAndRoots(ClientInfo _old, CompanyBaseInfo selected)
        {
            _old.AuthCode = selected.AuthCode;
            _old.RootUris = selected.CompanyServices.ToDictionary(t => (int)t.ServiceType, t => t.RootUri);
            _old.UpdateTime = DateTime.Now;
            UpdateOrAdd(_old);
            return setRootUri();
        }
        static string homePageUrl;

        /// <summary>
        /// 软件下载页面Url
        /// 2020-02-26 配置改到 txt文件中
        /// </summary>
        public static string HomePageWebUrl
        {
            get
            {
                if (homePageUrl != null) return homePageUrl;
                try
                {
                    homePageUrl = GetStaticConfigStr("HomePageUrl");
                }
                catch
                {
                }

                if (homePageUrl == null)
                {
                    homePageUrl = "http://www.vendor.example/#/download";
                }
                return homePageUrl;

            }
        }

        /// <summary>
        /// 新版本下载Url
        /// </summary>
        public static string NewExeDownLoadWebUrl { get; set; }

        /// <summary>
        /// 获取静态配置
        /// 2020-02-26 日志
        /// </summary>
        /// <param name="key"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string GetStaticConfigStr(string key, string filePath = "staticConfig.txt")
        {
            if (string.IsNullOrWhiteSpace(key)) return null;
            if (string.IsNullOrWhiteSpace(filePath)) { filePath = "staticConfig.txt"; }

            try
            {
                if (System.IO.File.Exists(filePath))
                {
                    var tmps = System.IO.File.ReadAllLines(filePath);
                    var lineStr = tmps?.FirstOrDefault(t => t.StartsWith(key + ":"));
                    if (!string.IsNullOrWhiteSpace(lineStr))
                    {
                        return lineStr.Substring(key.Length + 1);
                    }
                }
            }
            catch
            {
            }
            return null;
        }

    }
}
