namespace MiVBCommon.TransformMigrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class TransformInitial : DbMigration
    {
        public override void Up()
        {
            CreateTable(
                "dbo.Calls",
                c => new
                    {
                        CallId = c.String(nullable: false, maxLength: 128),
                        StartTime = c.DateTime(nullable: false),
                        EndTime = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.CallId)
                .Index(t => t.StartTime);
            
            CreateTable(
                "dbo.CallParticipants",
                c => new
                    {
                        CallParticipantId = c.Guid(nullable: false),
                        RoomName = c.String(maxLength: 256),
                        DisplayName = c.String(maxLength: 256),
                        TotalWatchDuration = c.Int(nullable: false),
                        CallId = c.String(nullable: false, maxLength: 128),
                    })
                .PrimaryKey(t => t.CallParticipantId)
                .ForeignKey("dbo.Calls", t => t.CallId, cascadeDelete: true)
                .Index(t => t.CallId);
            
            CreateTable(
                "dbo.Sessions",
                c => new
                    {
                        SessionId = c.Guid(nullable: false),
                        ConnectionId = c.Guid(),
                        CallParticipantId = c.Guid(),
                        RoomName = c.String(maxLength: 128),
                        StartTime = c.DateTime(nullable: false),
                        EndTime = c.DateTime(nullable: false),
                        TotalTimeMilliseconds = c.Int(nullable: false),
                        Jitter = c.Int(),
                        AverageBandwidth = c.Int(nullable: false),
                        MachineName = c.String(maxLength: 32),
                        UserName = c.String(maxLength: 32),
                        OS = c.String(maxLength: 32),
                        VerId = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.SessionId)
                .ForeignKey("dbo.CallParticipants", t => t.CallParticipantId, cascadeDelete: true)
                .Index(t => t.CallParticipantId);
            
            CreateTable(
                "dbo.Segments",
                c => new
                    {
                        SegmentId = c.Guid(nullable: false),
                        SegmentIdx = c.Int(nullable: false),
                        StreamConnectionId = c.Guid(),
                        MamaConnectionId = c.Guid(),
                        StreamId = c.Int(nullable: false),
                        Start = c.DateTime(nullable: false),
                        End = c.DateTime(nullable: false),
                        SessionId = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.SegmentId)
                .ForeignKey("dbo.Sessions", t => t.SessionId, cascadeDelete: true)
                .Index(t => t.SessionId);
            
            CreateTable(
                "dbo.ProcessedDateRanges",
                c => new
                    {
                        ProcessingVersion = c.Int(nullable: false),
                        Start = c.DateTime(nullable: false),
                        End = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => new { t.ProcessingVersion, t.Start, t.End });
            
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.CallParticipants", "CallId", "dbo.Calls");
            DropForeignKey("dbo.Sessions", "CallParticipantId", "dbo.CallParticipants");
            DropForeignKey("dbo.Segments", "SessionId", "dbo.Sessions");
            DropIndex("dbo.Segments", new[] { "SessionId" });
            DropIndex("dbo.Sessions", new[] { "CallParticipantId" });
            DropIndex("dbo.CallParticipants", new[] { "CallId" });
            DropIndex("dbo.Calls", new[] { "StartTime" });
            DropTable("dbo.ProcessedDateRanges");
            DropTable("dbo.Segments");
            DropTable("dbo.Sessions");
            DropTable("dbo.CallParticipants");
            DropTable("dbo.Calls");
        }
    }
}
