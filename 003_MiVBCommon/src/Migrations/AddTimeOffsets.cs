/*
 * Adds TimeOffsetMins to the three event tables and to Servers, then fills it for existing event
 * rows from a SQL expression built for the local time zone; Down drops all four columns.
 */
namespace MiVBCommon.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddTimeOffsets : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.RawACDEvents", "TimeOffsetMins", c => c.Long(nullable: false));
            AddColumn("dbo.BadSMDREvents", "TimeOffsetMins", c => c.Long(nullable: false));
            AddColumn("dbo.RawSMDREvents", "TimeOffsetMins", c => c.Long(nullable: false));
            AddColumn("dbo.Servers", "TimeOffsetMins", c => c.Long());
            // The window runs from three years before today to two days after, taken from the
            // clock and zone of the machine that runs the migration.
            var createdDateConversionSql = TimeOffsetSqlGenerator
                .AdjustForTimeZone("CreatedDateUTC",
                TimeZoneInfo.Local,
                DateTime.Now.Date.AddYears(-3),
                DateTime.Now.Date.AddDays(2));
            // DATEDIFF subtracts CreatedDateUtc from the expression, so a result 300 minutes
            // earlier stores -300.
            Sql($"UPDATE dbo.RawACDEvents SET TimeOffsetMins = DATEDIFF(MINUTE, CreatedDateUtc, {createdDateConversionSql})");
            Sql($"UPDATE dbo.BadSMDREvents SET TimeOffsetMins = DATEDIFF(MINUTE, CreatedDateUtc, {createdDateConversionSql})");
            Sql($"UPDATE dbo.RawSMDREvents SET TimeOffsetMins = DATEDIFF(MINUTE, CreatedDateUtc, {createdDateConversionSql})");
        }
        
        public override void Down()
        {
            DropColumn("dbo.Servers", "TimeOffsetMins");
            DropColumn("dbo.RawSMDREvents", "TimeOffsetMins");
            DropColumn("dbo.BadSMDREvents", "TimeOffsetMins");
            DropColumn("dbo.RawACDEvents", "TimeOffsetMins");
        }
    }
}
