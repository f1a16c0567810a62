/*
 * Adds a nullable EventType to RawACDEvents and two non-null schema columns to SystemConfig, then
 * tags existing raw rows whose Id appears in PathReportEvents or GroupReportEvents; Down drops the
 * columns in reverse order.
 */
namespace MiVBCommon.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class SchemaMigrationChanges : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.RawACDEvents", "EventType", c => c.Int());
            AddColumn("dbo.SystemConfig", "CurrentPathReportEventSchema", c => c.Long(nullable: false));
            AddColumn("dbo.SystemConfig", "CurrentGroupReportEventSchema", c => c.Long(nullable: false));
            // Rows matched by neither subquery keep a null EventType.
            Sql("UPDATE dbo.RawACDEvents SET EventType = 19 WHERE Id IN (SELECT Id FROM dbo.PathReportEvents)");
            Sql("UPDATE dbo.RawACDEvents SET EventType = 18 WHERE Id IN (SELECT Id FROM dbo.GroupReportEvents)");
        }
        
        public override void Down()
        {
            DropColumn("dbo.SystemConfig", "CurrentGroupReportEventSchema");
            DropColumn("dbo.SystemConfig", "CurrentPathReportEventSchema");
            DropColumn("dbo.RawACDEvents", "EventType");
        }
    }
}
