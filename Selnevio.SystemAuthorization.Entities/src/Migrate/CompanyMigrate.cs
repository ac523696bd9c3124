/*
 * Seeds a test company only when no company row exists. It gets one enabled service per stored
 * AppService, each pointing at a local root address.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevio.SystemAuthorization.Entities.Migrate
{
    class CompanyMigrate
    {
        public static void Migrate(IFreeSql freeSql)
        {
            var first = freeSql.Select<CompanyBaseInfo>().ToOne();
            if (first == null)
            {
                // Reads the services inserted by AppMigrate; if there are none, the company is
                // created without services.
                var services = freeSql.Select<AppService>().ToList();
                var testServices = new List<CompanyServiceInfo>();
                foreach (var service in services)
                {
                    testServices.Add(new CompanyServiceInfo() {Enable=true,  ServiceType = service.ServiceType, RootUri = "http://localhost:9003" });
                }
                // The company and its services are inserted in one transaction, so a failure
                // leaves neither behind.
                freeSql.Transaction(() =>
                {
                    // ExecuteInserted returns the stored row, which carries the identity Id that
                    // each service needs as its CompanyId.
                    var company = freeSql.Insert(new CompanyBaseInfo()
                    {
                        Name = "测试",
                        AuthCode = "Test",
                        TelNum = "028"
                    }).ExecuteInserted().First();

                    foreach (var item in testServices)
                    {
                        item.CompanyId = company.Id;
                    }
                    var count  = freeSql.Insert(testServices).ExecuteAffrows();
                    Console.WriteLine($"CompanyMigrate : {count}");
                });
            }
        }
    }
}
