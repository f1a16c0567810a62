namespace MiVBCommon.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class AddBadSMDREvents : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata
    {
        public override void Up()
        {
            CreateTable(
                "dbo.BadSMDREvents",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        RawData = c.String(),
                        ExceptionMessage = c.String(),
                        ServerId = c.Long(nullable: false),
                        ThreadName = c.String(),
                        EventTime = c.DateTime(nullable: false),
                        EventTimeUTC = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
        }
        
        public override void Down()
        {
            DropTable("dbo.BadSMDREvents");
        }

        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id
        {
            get { return "202211112025055_AddBadSMDREvents"; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        private readonly ResourceManager Resources = new ResourceManager(typeof(AddBadSMDREvents));
    }
}
