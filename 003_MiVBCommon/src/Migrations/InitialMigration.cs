namespace MiVBCommon.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class InitialMigration : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            CreateTable(
                "dbo.ACDEvents",
                c => new
                    {
                        Id = c.Long(nullable: false),
                        RawId = c.Long(nullable: false),
                        StartTime = c.DateTime(nullable: false),
                        EndTime = c.DateTime(nullable: false),
                        EventType = c.Int(nullable: false),
                        RawEventType = c.Int(nullable: false),
                        RecordCreated = c.DateTime(nullable: false),
                        RecordUpdated = c.DateTime(nullable: false),
                        RawEventTypes = c.String(),
                        EventData = c.String(),
                        SecondaryData = c.String(),
                        ProblemStatus = c.String(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.RawACDEvents", t => t.Id)
                .Index(t => t.Id);
            
            CreateTable(
                "dbo.RawACDEvents",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        ImportId = c.Long(nullable: false),
                        EventData = c.String(),
                        RecordCreated = c.DateTime(nullable: false),
                        RecordUpdated = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "dbo.RawSMDREvents",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        ImportId = c.Long(nullable: false),
                        EventData = c.String(),
                        RecordCreated = c.DateTime(nullable: false),
                        RecordUpdated = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "dbo.SMDREvents",
                c => new
                    {
                        Id = c.Long(nullable: false),
                        RawId = c.Long(nullable: false),
                        EventTime = c.DateTime(nullable: false),
                        EventDate = c.DateTime(nullable: false),
                        EventType = c.String(),
                        RecordCreated = c.DateTime(nullable: false),
                        RecordUpdated = c.DateTime(nullable: false),
                        Duration = c.Long(nullable: false),
                        EventData = c.String(),
                        ProblemStatus = c.Boolean(nullable: false),
                        CallDuration = c.Int(nullable: false),
                        Acct = c.String(),
                        AcctCode = c.String(),
                        AlternateNumber = c.String(),
                        Cali = c.String(),
                        CallUDFData = c.String(),
                        CallingDevDesc = c.String(),
                        CallingParty = c.String(),
                        CallingPartyNumber = c.String(),
                        Cau = c.String(),
                        Cda = c.String(),
                        Cdi = c.String(),
                        Cdp = c.String(),
                        Cga = c.String(),
                        CissReportingGroupID = c.String(),
                        CissReportingGroupName = c.String(),
                        CoinageFeature = c.String(),
                        ConfDataOut = c.String(),
                        ConvCallingPartyNumber = c.String(),
                        CsdUDFData = c.String(),
                        Cua = c.String(),
                        DestDevDesc = c.String(),
                        DestSkill = c.String(),
                        DestSkillPri = c.String(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.RawSMDREvents", t => t.Id)
                .Index(t => t.Id);
            
            CreateTable(
                "dbo.SystemConfig",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        DataType = c.String(),
                        RecordCreated = c.DateTime(),
                        RecordUpdated = c.DateTime(),
                        ACDLastStatus = c.Long(nullable: false),
                        SMDRLastStatus = c.Long(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.SMDREvents", "Id", "dbo.RawSMDREvents");
            DropForeignKey("dbo.ACDEvents", "Id", "dbo.RawACDEvents");
            DropIndex("dbo.SMDREvents", new[] { "Id" });
            DropIndex("dbo.ACDEvents", new[] { "Id" });
            DropTable("dbo.SystemConfig");
            DropTable("dbo.SMDREvents");
            DropTable("dbo.RawSMDREvents");
            DropTable("dbo.RawACDEvents");
            DropTable("dbo.ACDEvents");
        }
        
        string IMigrationMetadata.Id
        {
            get { return "202103172319568_InitialMigration"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        private readonly ResourceManager Resources = new ResourceManager(typeof(InitialMigration));
    }
}
