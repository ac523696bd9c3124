/*
 * Tests for the service root registry and WCF channels. SetRootUri normalises addresses per
 * service type, and ClearRootUris wipes all roots but the base service. GetApi builds a channel
 * for a contract at a type's root and reuses the manager built for that type until roots are
 * cleared. Roots are shared static state, so each test sets the roots it reads.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Selnevio.Common.Api.Client;
using Selnevio.SystemAuthorization.Api;
using Selnevio.SystemAuthorization.Entities;
using Xunit;

namespace Security.Tests
{
    /// <summary>Service roots and WCF channels.</summary>
    public class ApiClientTests
    {
        [Fact]
        public void SetRootUri_normalises_and_GetRootUri_refuses_an_unset_type()
        {
            // Starts from empty roots so an App root set by an earlier test cannot leak in.
            ServiceChannelEx.ClearRootUris();
            ServiceType.App.SetRootUri("127.0.0.1:1/app");
            // A bare host and path gains an http scheme and a trailing slash.
            Assert.Equal("http://127.0.0.1:1/app/", ServiceType.App.GetRootUri());
            ServiceType.App.SetRootUri("https://127.0.0.1:2/");
            // An address that already has a scheme and a trailing slash is kept as given.
            Assert.Equal("https://127.0.0.1:2/", ServiceType.App.GetRootUri());
            Assert.Throws<ArgumentNullException>(() => ServiceType.App.SetRootUri(" "));

            // Reading a type that was never set throws rather than returning null, and the message
            // begins with the service's display name.
            var error = Assert.Throws<RootUriNotSetException>(() => ServiceType.ResourceService.GetRootUri());
            Assert.StartsWith("资源服务", error.Message);
        }

        [Fact]
        public void ClearRootUris_keeps_only_the_base_service()
        {
            ServiceType.Basics.SetRootUri(TestSupport.BasicRoot);
            ServiceType.Business.SetRootUri("http://127.0.0.1:3/");
            ServiceChannelEx.ClearRootUris();
            // The base service root can still be read after the clear, while other types must be
            // set again.
            Assert.Equal(TestSupport.BasicRoot, ServiceType.Basecs.GetRootUri());
            Assert.Throws<RootUriNotSetException>(() => ServiceType.Business.GetRootUri());
        }

        [Fact]
        public void GetApi_calls_the_contract_at_the_root_and_keeps_its_manager_until_cleared()
        {
            var answer = new Dictionary<int, string> { { 1, "http://127.0.0.1:9/" } };
            var service = new TestAuthorization();
            service.Reset();
            service.Codes["c"] = answer;
            // A live service host on port 17670 answers VerifyAuthCode with the prepared map for
            // code "c".
            var host = TestSupport.Host<IAuthorization>(service, "http://127.0.0.1:17670/");
            try
            {
                ServiceChannelEx.ClearRootUris();
                // Set without a scheme, so this call also relies on the http normalisation.
                ServiceType.Business.SetRootUri("127.0.0.1:17670");
                var api = ServiceType.Business.GetApi<IAuthorization>();
                Assert.Equal(answer, api.VerifyAuthCode("c", ClientType.App));
                api.Close();

                // The manager holds the root it was made with: a new root takes effect after ClearRootUris.
                ServiceType.Business.SetRootUri("127.0.0.1:17679");
                api = ServiceType.Business.GetApi<IAuthorization>();
                Assert.Equal(answer, api.VerifyAuthCode("c", ClientType.App));
                api.Close();

                ServiceChannelEx.ClearRootUris();
                ServiceType.Business.SetRootUri("127.0.0.1:17679");
                api = ServiceType.Business.GetApi<IAuthorization>();
                // After clearing, the manager is rebuilt for 17679, where nothing listens, so the
                // call finds no endpoint.
                Assert.Throws<EndpointNotFoundException>(() => api.VerifyAuthCode("c", ClientType.App));
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public void GetApi_refuses_a_type_that_is_not_an_interface_and_Close_a_non_channel()
        {
            ServiceType.App.SetRootUri("http://127.0.0.1:4/");
            // Only interface types can be requested as contracts.
            Assert.Throws<ArgumentException>(() => ServiceType.App.GetApi<string>());
            // Close is refused for an object that is not a channel.
            Assert.Throws<ArgumentException>(() => "x".Close());
        }
    }
}
