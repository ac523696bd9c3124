/*
 * Tests for the licence server's entities and service addresses. MigrateSystemAuthorization seeds
 * client types, services, client-service pairs and a sample company in an in-memory FreeSql store,
 * and adds nothing on a second run. Name helpers fall back to a generic label plus the enum name.
 * Sys_AppKey validity and Result defaults are checked, and ConstConfigMgr reads a setting or falls
 * back to ServiceConfig.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ConstConfig;
using FreeSql;
using GenerateTool;
using Selnevio.Common.Api.Client;
using Selnevio.SystemAuthorization.Entities;
using Selnevio.SystemAuthorization.Entities.Migrate;
using Selnevio.SystemAuthorization.Entities.WebApi;
using Xunit;

namespace Security.Tests
{
    /// <summary>The licence server's entities and the service addresses.</summary>
    public class EntitiesTests
    {
        [Fact]
        public void Migrate_seeds_clients_services_pairs_and_a_sample_company_once()
        {
            IFreeSql freeSql = new MemoryFreeSql();
            MigrateSystemAuthorization.Migrate(freeSql);
            // Row counts after the first run, compared with the counts after a second run to show
            // the seeding adds nothing twice.
            var counts = new[] { AppClient.GetAll(freeSql).Count, AppService.GetAll(freeSql).Count, freeSql.Select<ClientService>().ToList().Count,
                freeSql.Select<CompanyBaseInfo>().ToList().Count, freeSql.Select<CompanyServiceInfo>().ToList().Count };
            MigrateSystemAuthorization.Migrate(freeSql);
            Assert.Equal(counts, new[] { AppClient.GetAll(freeSql).Count, AppService.GetAll(freeSql).Count, freeSql.Select<ClientService>().ToList().Count,
                freeSql.Select<CompanyBaseInfo>().ToList().Count, freeSql.Select<CompanyServiceInfo>().ToList().Count });

            // There is one client row per ClientType value.
            Assert.Equal(Enum.GetValues(typeof(ClientType)).Length, counts[0]);
            Assert.DoesNotContain(AppService.GetAll(freeSql), t => t.ServiceType == ServiceType.None);
            // Distinct drops names that share a value, and one is taken off for None, which gets
            // no service row.
            Assert.Equal(Enum.GetValues(typeof(ServiceType)).Cast<ServiceType>().Distinct().Count() - 1, counts[1]);
            // The App client is paired with exactly these three services, in this order.
            Assert.Equal(new List<ServiceType> { ServiceType.Server_App, ServiceType.Server_Task, ServiceType.Server_Pms_WebApi }, ClientType.App.GetAllServiceTypes(freeSql));
            Assert.Equal("微信打卡", AppClient.GetAll(freeSql).Single(t => t.ClientType == ClientType.WxDkXcx).Name);

            var company = freeSql.Select<CompanyBaseInfo>().ToOne();
            Assert.Equal("Test", company.AuthCode);
            var services = freeSql.Select<CompanyServiceInfo>().Where(t => t.CompanyId == company.Id).ToList();
            // The sample company "Test" gets one service entry per seeded service.
            Assert.Equal(counts[1], services.Count);
            Assert.Equal("基础服务", services.Single(t => t.ServiceType == ServiceType.Basics).ServiceName);
        }

        [Fact]
        public void Names_keys_and_results()
        {
            Assert.Equal("App客户端", ClientType.App.ClientName());
            // Values without a display name get a generic unknown-client or unknown-service label
            // followed by the enum name.
            Assert.Equal("未知客户端BasisExchange", ClientType.BasisExchange.ClientName());
            Assert.Equal("未知服务PERMISSION", ServiceType.PERMISSION.ServiceName());

            // A key with no expiry date is valid, and so is one expiring tomorrow; one dated today
            // at midnight has already run out.
            Assert.True(new Sys_AppKey().IsValid);
            Assert.True(new Sys_AppKey() { OutDate = DateTime.Now.AddDays(1) }.IsValid);
            Assert.False(new Sys_AppKey() { OutDate = DateTime.Today }.IsValid);

            // A new result counts as success and holds no data, while the two-argument constructor
            // takes the data and the success flag.
            var result = new Result<string>();
            Assert.True(result.Success);
            Assert.Null(result.Data);
            Assert.False(new Result<int>(5, false).Success);
        }

        [Fact]
        public void GetConst_takes_the_setting_else_the_ServiceConfig_address()
        {
            // With this test assembly's own configuration, the base service root is read from
            // settings.
            Assert.Equal(TestSupport.BasicRoot, ConstConfigMgr.GetConst(ConstName.BasicServiceRoot));
            // A separate app domain pointed at a configuration file that does not exist has no
            // settings, so both constants fall back to the ServiceConfig addresses.
            var domain = AppDomain.CreateDomain("no settings", null, new AppDomainSetup()
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = "none.config"
            });
            try
            {
                // The reading code runs in that domain and returns its joined values through the
                // domain's data slots, since static state is not shared across domains.
                domain.DoCallBack(ReadConsts);
                Assert.Equal(ServiceConfig.Host + "|" + ServiceConfig.UpdateService, domain.GetData("consts"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// Runs inside the domain without settings.
        /// </summary>
        static void ReadConsts() =>
            AppDomain.CurrentDomain.SetData("consts", ConstConfigMgr.GetConst(ConstName.BasicServiceRoot) + "|" + ConstConfigMgr.GetConst("UpdateService"));
    }
}
