/*
 * Sets up Entity Framework migrations for MiTaiDbContext: only explicit migrations run, commands
 * get a 15-minute timeout, and SQLite connections use a custom SQL generator.
 */
namespace MiVBCommon.MiTaiMigrations
{
    using System;
    using System.Data.Entity.Migrations;
    using MiVBCommon.EntityFrameworkPatches;

    public sealed class Configuration : DbMigrationsConfiguration<MiTaiDbContext>
    {
        public Configuration()
        {
            TimeSpan timeout = TimeSpan.FromMinutes(15);
            // CommandTimeout takes whole seconds, so 15 minutes becomes 900.
            CommandTimeout = (int)timeout.TotalSeconds;

            AutomaticMigrationsEnabled = false;

            MigrationsDirectory = "MiTaiMigrations";

            // The key is the provider's invariant name, so SQLite migrations get their SQL from
            // this generator.
            SetSqlGenerator("System.Data.SQLite", new SQLiteMigrationSqlGenerator());
        }

        protected override void Seed(MiTaiDbContext context)
        {
        }
    }
}
