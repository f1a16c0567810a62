namespace MiVBCommon.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class ACDEventIndexAndMaxLen : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata
    {
        public override void Up()
        {
            AlterColumn("dbo.ACDEvents", "AgentId", c => c.String(maxLength: 7));
            CreateIndex("dbo.ACDEvents", new[] { "AgentId", "EventTimeUTC" }, name: "IX_AgentIdAndUTCEventTime");
            CreateIndex("dbo.ACDEvents", "EventTimeUTC");
            CreateIndex("dbo.ACDEvents", "EventTime");
            CreateIndex("dbo.GroupReportEvents", "EventTime");
            CreateIndex("dbo.GroupReportEvents", "EventTimeUTC");
            CreateIndex("dbo.PathReportEvents", "EventTime");
            CreateIndex("dbo.PathReportEvents", "EventTimeUTC");
        }
        
        public override void Down()
        {
            DropIndex("dbo.PathReportEvents", new[] { "EventTimeUTC" });
            DropIndex("dbo.PathReportEvents", new[] { "EventTime" });
            DropIndex("dbo.GroupReportEvents", new[] { "EventTimeUTC" });
            DropIndex("dbo.GroupReportEvents", new[] { "EventTime" });
            DropIndex("dbo.ACDEvents", new[] { "EventTime" });
            DropIndex("dbo.ACDEvents", new[] { "EventTimeUTC" });
            DropIndex("dbo.ACDEvents", "IX_AgentIdAndUTCEventTime");
            AlterColumn("dbo.ACDEvents", "AgentId", c => c.String());
        }

        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id
        {
            get { return "202402010027109_ACDEventIndexAndMaxLen"; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        private readonly ResourceManager Resources = new ResourceManager(typeof(ACDEventIndexAndMaxLen));
    }
}
