/*
 * Sets up Entity Framework migrations for SMDRDbContext, with a 900-second command timeout and a
 * SQLite SQL generator for the System.Data.SQLite provider.
 */
using System.Data.Entity.Migrations;
using MiVBCommon.EntityFrameworkPatches;
using System.Data.Entity.Migrations.Sql;

namespace MiVBCommon.Migrations
{
    public sealed class Configuration : DbMigrationsConfiguration<SMDRDbContext>
    {
        #region Constructors

        public Configuration()
        {
            CommandTimeout = 900;
            // Schema changes must come from explicit migration classes.
            AutomaticMigrationsEnabled = false;
            MigrationsDirectory = "Migrations";
            SetSqlGenerator("System.Data.SQLite", new SQLiteMigrationSqlGenerator());
        }

        #endregion

        protected override void Seed(SMDRDbContext context)
        {
        }
    }
}
