/*
 * Adds two report tables, dbo.GroupReportEvents and dbo.PathReportEvents, whose Id is both the
 * primary key and a foreign key to dbo.RawACDEvents. Each report row therefore extends the
 * RawACDEvents row with the same Id. Up builds both tables and Down removes them in reverse.
 */
namespace MiVBCommon.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddPathAndGroupReports : DbMigration
    {
        /// <summary>
        /// Id is not an identity column, so its value must come from an existing RawACDEvents row.
        /// Inserting a report row with no matching parent fails on the foreign key.
        /// </summary>
        public override void Up()
        {
            // GroupNumber is the only nullable column, since c.String() is not given nullable:
            // false. IntervalReportStartTime is a SQL time(7) column, while the period bounds are
            // full datetimes.
            CreateTable(
                "dbo.GroupReportEvents",
                c => new
                    {
                        Id = c.Long(nullable: false),
                        GroupNumber = c.String(),
                        GroupPeriodNumber = c.Int(nullable: false),
                        GroupIntervalNumber = c.Int(nullable: false),
                        IntervalReportStartTime = c.Time(nullable: false, precision: 7),
                        ReferenceDuration = c.Long(nullable: false),
                        GroupPeriodReportStartTime = c.DateTime(nullable: false),
                        GroupPeriodReportEndTime = c.DateTime(nullable: false),
                        SplineCount = c.Int(nullable: false),
                        LogonAgentCount = c.Int(nullable: false),
                        CreateTime = c.DateTime(nullable: false),
                        ModifyTime = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.RawACDEvents", t => t.Id)
                .Index(t => t.Id);
            
            // Same columns as the group table, with Path in place of Group in the names.
            CreateTable(
                "dbo.PathReportEvents",
                c => new
                    {
                        Id = c.Long(nullable: false),
                        PathNumber = c.String(),
                        PathPeriodNumber = c.Int(nullable: false),
                        PathIntervalNumber = c.Int(nullable: false),
                        IntervalReportStartTime = c.Time(nullable: false, precision: 7),
                        ReferenceDuration = c.Long(nullable: false),
                        PathPeriodReportStartTime = c.DateTime(nullable: false),
                        PathPeriodReportEndTime = c.DateTime(nullable: false),
                        SplineCount = c.Int(nullable: false),
                        LogonAgentCount = c.Int(nullable: false),
                        CreateTime = c.DateTime(nullable: false),
                        ModifyTime = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.RawACDEvents", t => t.Id)
                .Index(t => t.Id);
        }
        
        public override void Down()
        {
            // Foreign keys are removed first, then the indexes on Id, then the tables, undoing Up
            // step by step.
            DropForeignKey("dbo.PathReportEvents", "Id", "dbo.RawACDEvents");
            DropForeignKey("dbo.GroupReportEvents", "Id", "dbo.RawACDEvents");
            DropIndex("dbo.PathReportEvents", new[] { "Id" });
            DropIndex("dbo.GroupReportEvents", new[] { "Id" });
            DropTable("dbo.PathReportEvents");
            DropTable("dbo.GroupReportEvents");
        }
    }
}
