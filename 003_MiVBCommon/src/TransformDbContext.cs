/*
 * Entity Framework 6 context built on DbContextBase with the TransformMigrations configuration.
 * Its constructors choose the connection and pass it to the base class. OnModelCreating changes
 * the conventional mapping before the base class's own model setup runs.
 */
using MiVBCommon.DataObjects;
using System.Data.Common;
using System.Data.Entity;

namespace MiVBCommon
{
    /// <summary>
    /// The call store: calls with their participants, sessions and segments, the events each call
    /// was built from and the date ranges already processed.
    /// </summary>
    public class TransformDbContext : DbContextBase<TransformDbContext, TransformMigrations.Configuration>
    {
        public DbSet<Call> Calls { get; set; }
        public DbSet<CallParticipant> CallParticipants { get; set; }
        public DbSet<Session> Sessions { get; set; }
        public DbSet<Segment> Segments { get; set; }
        public DbSet<CallEventRelation> CallEventRelations { get; set; }
        public DbSet<ProcessedDateRange> ProcessedDateRanges { get; set; }
        public DbSet<IndexUpdate> IndexUpdates { get; set; }

        /// <summary>
        /// With no arguments, the connection comes from Constants.TransformLocalDBConnection.
        /// </summary>
        public TransformDbContext() : base(Constants.TransformLocalDBConnection) { }
        public TransformDbContext(string connectionString) : base(connectionString) { }
        public TransformDbContext(string connectionString, bool autoMigrate) : base(connectionString, autoMigrate) { }
        public TransformDbContext(DbConnection connection) : base(connection) { }
        public TransformDbContext(DbConnection connection, bool contextOwnsConnection) : base(connection, false, contextOwnsConnection) { }
        public TransformDbContext(DbConnection connection, bool autoMigrate, bool contextOwnsConnection) : base(connection, autoMigrate, contextOwnsConnection) { }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // The calls are stored as plain Calls; the source-specific subclasses stay in memory.
            modelBuilder.Ignore<SMDRCall>();
            modelBuilder.Ignore<MiTaiCall>();
            // The composite key lets one event link to many calls, but each call and event pair
            // can be stored only once.
            modelBuilder.Entity<CallEventRelation>().HasKey(r => new { r.CallId, r.EventId });
            modelBuilder.Entity<CallParticipant>().HasKey(p => p.CallParticipantId);
            // Every session must have a participant, joined through CallParticipantId. The
            // participant's Sessions collection is the other side of that link.
            modelBuilder.Entity<Session>().HasRequired(s => s.Participant).WithMany(p => p.Sessions).HasForeignKey(s => s.CallParticipantId);
            // The previous and next links are not mapped, so they are never stored and stay unset
            // after a load until code fills them in memory.
            modelBuilder.Entity<Session>().Ignore(s => s.PreviousSession).Ignore(s => s.NextSession);
            modelBuilder.Entity<Segment>().Ignore(s => s.PreviousSegment).Ignore(s => s.NextSegment);
            // The base call comes last, so its model setup runs after these mappings.
            base.OnModelCreating(modelBuilder);
        }
    }
}
