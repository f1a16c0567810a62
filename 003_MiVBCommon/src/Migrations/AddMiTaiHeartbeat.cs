namespace MiVBCommon.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class AddMiTaiHeartbeat : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata
    {
        public override void Up()
        {
            AddColumn("dbo.Servers", "LastSMDRHeartbeat", c => c.DateTime());
            AddColumn("dbo.Servers", "LastMiTaiHeartbeat", c => c.DateTime());
            DropColumn("dbo.Servers", "LastHeartbeat");
        }
        
        public override void Down()
        {
            AddColumn("dbo.Servers", "LastHeartbeat", c => c.DateTime());
            DropColumn("dbo.Servers", "LastMiTaiHeartbeat");
            DropColumn("dbo.Servers", "LastSMDRHeartbeat");
        }

        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id
        {
            get { return "202307131740313_AddMiTaiHeartbeat"; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        private readonly ResourceManager Resources = new ResourceManager(typeof(AddMiTaiHeartbeat));
    }
}
