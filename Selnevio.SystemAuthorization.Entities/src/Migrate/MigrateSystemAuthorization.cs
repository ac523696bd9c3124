/*
 * Runs the seeding in order: AppMigrate goes first because CompanyMigrate builds its services from
 * the AppService rows.
 */
using System;
using System.Linq;

namespace Selnevio.SystemAuthorization.Entities.Migrate
{
    public class MigrateSystemAuthorization
    {
        public static void Migrate(IFreeSql freeSql)
        {
            Console.WriteLine("Migrate Beging");
            AppMigrate.Migrate(freeSql);
            CompanyMigrate.Migrate(freeSql);
            freeSql.Select<AppClientAuthInfo>();
            Console.WriteLine("Migrate End");
        }
    }
}
