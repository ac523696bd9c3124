/*
 * Seeds the client, service and client-service tables, inserting only rows not already stored, so
 * a repeated run adds nothing. Each step reads the existing keys and takes the set difference
 * against the wanted values. It then inserts what remains in one batch and prints the affected row
 * count.
 */
using Selnevio.Common.Api.Client;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevio.SystemAuthorization.Entities.Migrate
{
    class AppMigrate
    {
        public static void Migrate(IFreeSql freeSql)
        {
            MigrateCleint(freeSql);
            MigrateService(freeSql);
            MigrateClientService(freeSql);
        }

        /// <summary>
        /// 迁移客户端
        /// </summary>
        /// <param name="freeSql"></param>
        private static void MigrateCleint(IFreeSql freeSql)
        {
            var cache = freeSql.Select<AppClient>().ToList(o => o.ClientType);
            // Every ClientType member except zero is wanted, and Except drops those already
            // stored. For example, with WinForm and App present, only WxDkXcx and BasisExchange
            // remain.
            var noMigrates = Enum.GetValues(typeof(ClientType)).Cast<ClientType>().Where(o => o != 0).Except(cache).ToArray();
            if (noMigrates.Length > 0)
            {
                // Names come from ClientName, so BasisExchange is stored with the unknown-client
                // text.
                var items = noMigrates.Select(o => new AppClient() { ClientType = o, Name = o.ClientName() }).ToArray();
                var count = freeSql.Insert(items).ExecuteAffrows();
                Console.WriteLine($"MigrateCleint : {count}");
            }
        }

        /// <summary>
        /// 迁移服务器
        /// </summary>
        /// <param name="freeSql"></param>
        private static void MigrateService(IFreeSql freeSql)
        {
            var cache = freeSql.Select<AppService>().ToList(o => o.ServiceType);
            // The same difference is taken over the ServiceType members, leaving out None.
            var noMigrates = Enum.GetValues(typeof(ServiceType))
                                .Cast<ServiceType>()
                                .Where(o => o != ServiceType.None)
                                .Except(cache).ToArray();
            if (noMigrates.Length > 0)
            {
                var items = noMigrates.Select(o => new AppService() { ServiceType = o, Name = o.ServiceName() }).ToArray();
                var count = freeSql.Insert(items).ExecuteAffrows();
                Console.WriteLine($"MigrateService : {count}");
            }
        }


        /// <summary>
        /// Matches pairs by value, since rows read back are separate instances that reference
        /// equality would never match.
        /// </summary>
        class ClientServiceComparer : IEqualityComparer<ClientService>
        {
            public bool Equals(ClientService x, ClientService y)
            {
                if (x == null && y == null) return true;
                if (x == null || y == null) return false;
                return x.ClientType == y.ClientType && x.ServiceType == y.ServiceType;
            }

            public int GetHashCode(ClientService obj)
            {
                // Packs the service type into the bits above 16 and the client type into the low
                // bits, so equal pairs hash alike.
                return ((int)obj.ServiceType) << 16 | (int)obj.ClientType;
            }
        }
        private static void MigrateClientService(IFreeSql freeSql)
        {
            // The required pairs; only those missing from the table are inserted, so the unique
            // pair index does not reject the batch.
            var dSets = new List<ClientService>()
            {
                new ClientService(){ClientType=ClientType.App ,  ServiceType=ServiceType.Server_App},
                new ClientService(){ClientType=ClientType.App ,  ServiceType=ServiceType.Server_Task},
                new ClientService(){ClientType=ClientType.App ,  ServiceType=ServiceType.Server_Pms_WebApi},

                new ClientService(){ClientType=ClientType.WinForm ,  ServiceType=ServiceType.AnqiaoDesktop},
                new ClientService(){ClientType=ClientType.WinForm ,  ServiceType=ServiceType.Server_Task},
                new ClientService(){ClientType=ClientType.WinForm ,  ServiceType=ServiceType.Server_Pms_WebApi},
            };
            var cache = freeSql.Select<ClientService>().ToList();
            var noMigrates = dSets.Except(cache , new ClientServiceComparer()).ToArray();
             
            if (noMigrates.Length > 0)
            {
                var count = freeSql.Insert(noMigrates).ExecuteAffrows();
                Console.WriteLine($"MigrateClientService : {count}");
            }
        }
    }
}
