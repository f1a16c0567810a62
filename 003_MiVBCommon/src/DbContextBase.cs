/*
 * Base classes for EF6 contexts: the two-parameter form applies a 300-second command timeout, can
 * register a database initializer for TContext, and migrates to a named version through TConfig.
 * The one-parameter form supplies GetSubContext for work sharing a connection.
 */
using System;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Migrations;

namespace MiVBCommon
{
    public abstract class DbContextBase<TContext, TConfig> : DbContextBase<TContext>
        where TContext : DbContext, new()
        where TConfig : DbMigrationsConfiguration<TContext>, new()
    {
        public DbContextBase(string connectionString) : base(connectionString)
        {
            InitDefaults(true);
        }

        public DbContextBase(string connectionString, bool autoMigrate) : base(connectionString)
        {
            InitDefaults(autoMigrate);
        }

        /// <summary>
        /// A context built on an existing connection never registers an initializer through this
        /// constructor.
        /// </summary>
        public DbContextBase(DbConnection connection) : base(connection)
        {
            InitDefaults(false);
        }

        public DbContextBase(DbConnection connection, bool autoMigrate, bool contextOwnsConnection) : base(connection, contextOwnsConnection)
        {
            InitDefaults(autoMigrate);
        }

        /// <summary>
        /// SetInitializer is static per context type, so the most recently built context's choice
        /// applies to every later TContext instance in the process; with autoMigrate false nothing
        /// is registered, and any earlier registration stays in place.
        /// </summary>
        public virtual void InitDefaults(bool autoMigrate)
        {
            Database.CommandTimeout = 300;
            // SQLite can't run the migrations, so its tables come from the shipped schema script.
            if (autoMigrate && Database.Connection is System.Data.SQLite.SQLiteConnection)
                System.Data.Entity.Database.SetInitializer(new SqliteSchemaInitializer<TContext>());
            else if (autoMigrate)
                System.Data.Entity.Database.SetInitializer(new MigrateDatabaseToLatestVersion<TContext, TConfig>(true));
        }

        public override void MigrateToSpecificVersion(string targetVersion)
        {
            var migrator = new DbMigrator(new TConfig(), this);
            migrator.Update(targetVersion);
        }
    }

    public abstract class DbContextBase<TContext> : DbContext
        where TContext : DbContext, new()
    {
        public abstract void MigrateToSpecificVersion(string targetVersion);

        public DbContextBase(string connectionString) : base(connectionString) { }
        public DbContextBase(DbConnection connection, bool contextOwnsConnection) : base(connection, contextOwnsConnection) { }
        public DbContextBase(DbConnection connection) : base(connection, true) { }

        public DbContext GetSubContext()
        {
            // Shares this context's connection and joins its current transaction if one exists;
            // otherwise UseTransaction receives null.
            var subContext = (TContext)Activator.CreateInstance(typeof(TContext), Database.Connection, false);
            subContext.Database.UseTransaction(Database.CurrentTransaction?.UnderlyingTransaction);
            return subContext;
        }
    }
}
