/*
 * Entity Framework 6 context built on DbContextBase, typed by itself and Migrations.Configuration.
 * Its constructors only choose where the connection comes from and pass that choice to the base
 * class. Each DbSet property exposes one entity's table for LINQ queries, inserts and updates.
 */
using MiVBCommon.DataObjects;
using System.Data.Common;
using System.Data.Entity;

namespace MiVBCommon
{
    /// <summary>
    /// The collector's database: servers, system settings, raw and parsed SMDR and ACD events and
    /// the configuration snapshots. Table names come from the entities' [Table] attributes.
    /// </summary>
    public class SMDRDbContext : DbContextBase<SMDRDbContext, Migrations.Configuration>
    {
        public DbSet<Server> Servers { get; set; }
        public DbSet<SystemConfig> SystemConfig { get; set; }
        public DbSet<RawSMDREvent> RawSMDREvents { get; set; }
        public DbSet<SMDREvent> SMDREvents { get; set; }
        public DbSet<BadSMDREvent> BadSMDREvents { get; set; }
        public DbSet<RawACDEvent> RawACDEvents { get; set; }
        public DbSet<ACDEvent> ACDEvents { get; set; }
        public DbSet<GroupReportEvent> GroupReportEvents { get; set; }
        public DbSet<PathReportEvent> PathReportEvents { get; set; }
        public DbSet<ConfigSnapshotRecord> ConfigSnapshotRecords { get; set; }

        /// <summary>
        /// With no arguments, the connection comes from Constants.SMDRLocalDBConnection, whatever
        /// that holds.
        /// </summary>
        public SMDRDbContext() : base(Constants.SMDRLocalDBConnection) { }
        public SMDRDbContext(string connectionString) : base(connectionString) { }
        public SMDRDbContext(string connectionString, bool autoMigrate) : base(connectionString, autoMigrate) { }
        public SMDRDbContext(DbConnection connection) : base(connection) { }
        /// <summary>
        /// The two-flag base constructor gets false in the slot that the three-argument overload
        /// below fills with autoMigrate, so callers who want migration must use that overload.
        /// </summary>
        public SMDRDbContext(DbConnection connection, bool contextOwnsConnection) : base(connection, false, contextOwnsConnection) { }
        public SMDRDbContext(DbConnection connection, bool autoMigrate, bool contextOwnsConnection) : base(connection, autoMigrate, contextOwnsConnection) { }
    }
}
