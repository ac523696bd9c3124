// Example for the licence server's entity library: migrates an in-memory database (the FreeSql
// stand-in) twice and prints what it holds; the second run adds nothing.
using System;
using System.Linq;
using FreeSql;
using Selnevio.Common.Api.Client;
using Selnevio.SystemAuthorization.Entities;
using Selnevio.SystemAuthorization.Entities.Migrate;

static class Program
{
    static void Main()
    {
        IFreeSql freeSql = new MemoryFreeSql();
        MigrateSystemAuthorization.Migrate(freeSql);
        MigrateSystemAuthorization.Migrate(freeSql);

        Console.WriteLine("Clients: " + string.Join(", ", AppClient.GetAll(freeSql).Select(t => $"{t.ClientType} {t.Name}")));
        Console.WriteLine("Services: " + string.Join(", ", AppService.GetAll(freeSql).Select(t => $"{t.ServiceType} {t.Name}")));
        Console.WriteLine("Services of App: " + string.Join(", ", ClientType.App.GetAllServiceTypes(freeSql)));
        var company = freeSql.Select<CompanyBaseInfo>().ToOne();
        var services = freeSql.Select<CompanyServiceInfo>().Where(t => t.CompanyId == company.Id).ToList();
        Console.WriteLine($"Company {company.Id} {company.Name} {company.AuthCode}: " + string.Join(", ", services.Select(t => $"{t.ServiceName} {t.RootUri}")));
    }
}
