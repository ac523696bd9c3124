/*
 * Builds and caches one WCF ChannelFactory per service contract under a single base URI, and hands
 * out new client channels from those factories. GetApi keys the cache by the contract type's full
 * name, and GetFactory creates, opens and stores a factory on first use. A factory that is no
 * longer Opened is dropped and rebuilt on the next lookup. When a channel faults, ChannelFaulted
 * removes that contract's factory from the cache. All changes to the cache go through lockObj.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Selnevio.Common.Api.Client
{
    internal class ChannelManager
    {
        /// <summary>
        /// Keyed by contract type full name; entries are added only after Open succeeds.
        /// </summary>
        private ConcurrentDictionary<string, ChannelFactory> channelFactories = new ConcurrentDictionary<string, ChannelFactory>();
        string baseUri;
        BasicHttpBinding httpBindConfig;
        readonly object lockObj = new object();
        public ChannelManager(string baseUri)
        {
            this.baseUri = baseUri;
            // Loads the binding named "HttpBindConfig" from the application's WCF configuration,
            // so every factory here shares those settings.
            httpBindConfig = new BasicHttpBinding("HttpBindConfig");
        }

        /// <summary>
        /// Double-checked lookup: the key is re-tested inside the lock so two threads cannot both
        /// build and store a factory for the same key.
        /// </summary>
        private ChannelFactory<Api> GetFactory<Api>(string contractName) where Api : class
        {

            if (!channelFactories.ContainsKey(contractName))
            {
                lock (lockObj)
                {
                    if (!channelFactories.ContainsKey(contractName))
                    {
                        var ef = new EndpointAddress(baseUri + contractName + ".svc");
                        var factory = new ChannelFactory<Api>(httpBindConfig, ef);
                        try
                        {
                            factory.Open();
                        }
                        catch
                        {
                            // A factory that failed to open is closed and never cached, so the
                            // next call tries again from scratch.
                            try
                            {
                                factory?.Close();
                            }
                            catch { }
                            throw;
                        }
                        channelFactories[contractName] = factory;
                    }
                }
            }
            // If another thread removed the entry after the checks above, this rebuilds it by
            // calling GetFactory again.
            var f = (channelFactories.TryGetValue(contractName, out var cached) ? cached : GetFactory<Api>(contractName)) as ChannelFactory<Api>;
            if (f != null && f.State != CommunicationState.Opened)
            {

                lock (lockObj)
                {
                    if (f != null && f.State != CommunicationState.Opened)
                    {
                        channelFactories.TryRemove(contractName, out _);
                        try
                        {
                            f?.Close();
                        }
                        catch { }
                    }
                }
                f = GetFactory<Api>(contractName);
            }
            return f;
        }

        public Api GetApi<Api>()
            where Api : class
        {
            var type = typeof(Api);
            // Each call makes a new channel; only the factory is shared.
            var api = GetFactory<Api>(type.FullName).CreateChannel();
            var cm = api as IClientChannel;
            // Lets a faulted channel evict its factory so the next GetApi gets a new one.
            cm.Faulted += ChannelFaulted; ;
            return api;
        }
        private void ChannelFaulted(object sender, EventArgs e)
        {
            (sender as ICommunicationObject).Abort();
            (sender as ICommunicationObject).Close();

            // Finds the cached contract type that the faulted proxy implements, which gives the
            // key to remove.
            var type = channelFactories.Values.Select(t => t.Endpoint.Contract.ContractType).FirstOrDefault(t => t.IsInstanceOfType(sender));

            lock (lockObj)
            {
                (sender as ICommunicationObject).Faulted -= ChannelFaulted;
                if (type != null) channelFactories.TryRemove(type.FullName, out _);
            }
        }

    }
}
