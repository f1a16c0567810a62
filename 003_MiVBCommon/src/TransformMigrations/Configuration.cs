/*
 * Sets up Entity Framework migrations for TransformDbContext, which run only when requested
 * explicitly.
 */
using System.Data.Entity.Migrations;
using MiVBCommon.EntityFrameworkPatches;

namespace MiVBCommon.TransformMigrations
{
    public sealed class Configuration : DbMigrationsConfiguration<TransformDbContext>
    {
        public Configuration()
        {
            // Allows 900 seconds per migration command.
            CommandTimeout = 900;
            AutomaticMigrationsEnabled = false;
            MigrationsDirectory = "TransformMigrations";
            // Migrations for the System.Data.SQLite provider use this SQLite generator.
            SetSqlGenerator("System.Data.SQLite", new SQLiteMigrationSqlGenerator());
        }

        protected override void Seed(TransformDbContext context)
        {
        }
    }
}
