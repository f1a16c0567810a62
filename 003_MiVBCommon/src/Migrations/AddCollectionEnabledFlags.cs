namespace MiVBCommon.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class AddCollectionEnabledFlags : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata
    {
        public override void Up()
        {
            AddColumn("dbo.SystemConfig", "DisableSMDREvents", c => c.Boolean(nullable: false));
            AddColumn("dbo.SystemConfig", "DisableACDEvents", c => c.Boolean(nullable: false));
            AddColumn("dbo.SystemConfig", "DisableMiTaiEvents", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.SystemConfig", "DisableMiTaiEvents");
            DropColumn("dbo.SystemConfig", "DisableACDEvents");
            DropColumn("dbo.SystemConfig", "DisableSMDREvents");
        }

        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id
        {
            get { return "202309122242156_AddCollectionEnabledFlags"; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        private readonly ResourceManager Resources = new ResourceManager(typeof(AddCollectionEnabledFlags));
    }
}
