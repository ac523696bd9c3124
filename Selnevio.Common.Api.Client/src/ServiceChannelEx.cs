/*
 * Maps each ServiceType to a root URI and lazily creates one ChannelManager per type, which GetApi
 * then uses to hand out WCF proxies. SetRootUri must run for a type before its first GetApi.
 * Otherwise GetRootUri throws RootUriNotSetException while the manager is being built. A manager
 * keeps the root URI it was created with. ClearRootUris clears every other type's manager and URI
 * but keeps the Basecs entries.
 */
namespace Selnevio.Common.Api.Client
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;

    public class RootUriNotSetException : ApplicationException
    {
        /// <summary>
        /// The message is the caller's text, then the enum name, then a fixed suffix.
        /// </summary>
        public RootUriNotSetException(string msg, ServiceType apiType) : base($"{msg}{apiType} 根Uri没有设置！") { }
    }
    public static class ServiceChannelEx
    {
        private static ConcurrentDictionary<ServiceType, ChannelManager> channelManagers = new ConcurrentDictionary<ServiceType, ChannelManager>();
        private static Dictionary<ServiceType, string> rootUris = new Dictionary<ServiceType, string>();
        /// <summary>
        /// 设置服务类型对应的Uri
        /// </summary>
        public static void SetRootUri(this ServiceType serviceType, string rootUri)
        {
            if (string.IsNullOrWhiteSpace(rootUri)) throw new ArgumentNullException(nameof(rootUri), serviceType.ServiceName() + "不能空或空白！");
            var i = rootUri.IndexOf("://");
            if (i < 0 || rootUri.Substring(0, i).Contains("/"))
            {
                rootUri = "http://" + rootUri;
            }
            // The trailing slash matters because ChannelManager appends the contract name straight
            // onto this string.
            if (!rootUri.EndsWith("/")) rootUri = rootUri + "/";
            rootUris[serviceType] = rootUri;
        }
        /// <summary>
        /// 获取服务类型对应的uri
        /// </summary>
        public static string GetRootUri(this ServiceType serviceType)
        {
            // msg only labels the exception thrown when no URI is stored.
            string msg = null;
            switch (serviceType)
            {
                case ServiceType.Basecs: msg = "基础服务"; break;
                case ServiceType.Business: msg = "业务服务"; break;
                case ServiceType.AppUpdate: msg = "更新服务"; break;
                case ServiceType.ResourceService: msg = "资源服务"; break;
                case ServiceType.App: msg = "App服务"; break;
                default: msg = "服务"; break;
            }
            if (rootUris.ContainsKey(serviceType))
                return rootUris[serviceType];
            else throw new RootUriNotSetException(msg, serviceType);
        }

        private static ChannelManager GetChannelManager(this ServiceType serviceType)
        {
            if (channelManagers.TryGetValue(serviceType, out var channelManager))
                return channelManager;
            else
            {
                // Double-checked under the lock so only one manager is created per type.
                lock (channelManagers)
                {
                    if (!channelManagers.ContainsKey(serviceType))
                    {
                        // GetRootUri throws here if no URI is set, so no manager is stored in that
                        // case. Because the URI is read only once, a later SetRootUri does not
                        // change an existing manager.
                        channelManagers[serviceType] = new ChannelManager(serviceType.GetRootUri());
                    }
                }
                return channelManagers[serviceType];
            }
        }
        /// <summary>
        /// 获取服务类型 项 无实现类Api的 接口实例
        /// </summary>
        public static Api GetApi<Api>(this ServiceType serviceType)
            where Api : class
        {
            Type type = typeof(Api);
            // Non-interface types are rejected before any manager or factory is created.
            if (!type.IsInterface) throw new ArgumentException("Api 应该传入接口类型", nameof(Api));
            return serviceType.GetChannelManager().GetApi<Api>();
        }
        /// <summary>
        /// 获取基础服务的接口实例
        /// </summary>
        public static Api GetApi<Api>() where Api : class
        {
            // Basics has the same value as Basecs, so this uses the base service's root URI.
            return ServiceType.Basics.GetApi<Api>();
        }
        /// <summary>
        /// 关闭api实例
        /// </summary>
        public static void Close<Api>(this Api api) where Api : class
        {
            var cm = api as ICommunicationObject;
            // Proxies from ChannelFactory.CreateChannel implement ICommunicationObject; any other
            // object throws ArgumentException.
            if (cm == null) throw new ArgumentException("不是有效的WCF接口！", nameof(api));
            cm.Close();
        }

        /// <summary>
        /// 关闭并情况RootUris
        /// </summary>
        public static void ClearRootUris()
        {
            // The Basecs manager and URI are read before the lock, then put back after both
            // collections are cleared.
            ChannelManager manager = null;
            string baseUrl = null;
            if (channelManagers.ContainsKey(ServiceType.Basecs)) manager = channelManagers[ServiceType.Basecs];
            if (rootUris.ContainsKey(ServiceType.Basecs)) baseUrl = rootUris[ServiceType.Basecs];
            lock (channelManagers)
            {
                channelManagers.Clear();
                rootUris.Clear();
                if (baseUrl != null) rootUris.Add(ServiceType.Basecs, baseUrl);
                if (manager != null) channelManagers[ServiceType.Basecs] = manager;
            }
        }
    }

    public static class ServiceTypeEx
    {
        /// <summary>
        /// Used in SetRootUri's error message. Unnamed values return a prefix plus the enum name.
        /// </summary>
        public static string ServiceName(this ServiceType serviceType)
        {
            switch (serviceType)
            {
                case ServiceType.Basecs: return "基础服务";
                case ServiceType.Business: return "业务服务";
                case ServiceType.App: return "App服务";
                case ServiceType.AppUpdate: return "App更新服务";
                case ServiceType.ResourceService: return "资源服务";
                default: return "未知服务" + serviceType;

            }
        }
    }
}
