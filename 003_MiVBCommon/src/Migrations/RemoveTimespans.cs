/*
 * Replaces the time-typed LongestCallWaiting columns on group and path report events with integer
 * second counts, and makes SMDREvents.TimeToAnswer nullable; Down reverses each step in the
 * opposite order.
 */
namespace MiVBCommon.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class RemoveTimespans : DbMigration
    {
        public override void Up()
        {
            // No values are carried over: the old time columns are dropped below without being
            // copied into these non-nullable ints.
            AddColumn("dbo.GroupReportEvents", "LongestCallWaitingSeconds", c => c.Int(nullable: false));
            AddColumn("dbo.PathReportEvents", "LongestCallWaitingSeconds", c => c.Int(nullable: false));
            AlterColumn("dbo.SMDREvents", "TimeToAnswer", c => c.Int());
            DropColumn("dbo.GroupReportEvents", "LongestCallWaiting");
            DropColumn("dbo.PathReportEvents", "LongestCallWaiting");
        }
        
        public override void Down()
        {
            AddColumn("dbo.PathReportEvents", "LongestCallWaiting", c => c.Time(nullable: false, precision: 7));
            AddColumn("dbo.GroupReportEvents", "LongestCallWaiting", c => c.Time(nullable: false, precision: 7));
            // Reverting to non-nullable needs every existing TimeToAnswer to hold a value, or the
            // alter fails.
            AlterColumn("dbo.SMDREvents", "TimeToAnswer", c => c.Int(nullable: false));
            DropColumn("dbo.PathReportEvents", "LongestCallWaitingSeconds");
            DropColumn("dbo.GroupReportEvents", "LongestCallWaitingSeconds");
        }
    }
}
