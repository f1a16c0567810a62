/*
 * Entity Framework context for MiTAI call, monitor-state and feature events, with migrations
 * configured by MiTaiMigrations.Configuration.
 */
using MiVBCommon.DataObjects.MiTAI;
using System.Data.Common;

namespace MiVBCommon
{
    public class MiTaiDbContext : DbContextBase<MiTaiDbContext, MiTaiMigrations.Configuration>
    {
        public System.Data.Entity.DbSet<CallEvent> CallEvents { get; set; }
        public System.Data.Entity.DbSet<MonitorStateEvent> MonitorStateEvents { get; set; }
        public System.Data.Entity.DbSet<FeatureEvent> FeatureEvents { get; set; }

        /// <summary>
        /// The parameterless constructor satisfies the new() constraints and auto-migrates against
        /// the local database connection constant.
        /// </summary>
        public MiTaiDbContext() : base(Constants.MiTaiLocalDBConnection) { }
        public MiTaiDbContext(string connectionString) : base(connectionString) { }
        public MiTaiDbContext(string connectionString, bool autoMigrate) : base(connectionString, autoMigrate) { }
        /// <summary>
        /// A context built from this constructor does not auto-migrate.
        /// </summary>
        public MiTaiDbContext(DbConnection connection) : base(connection) { }
        public MiTaiDbContext(DbConnection connection, bool autoMigrate, bool contextOwnsConnection) : base(connection, autoMigrate, contextOwnsConnection) { }
   
    }
}
