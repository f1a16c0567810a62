namespace MiVBCommon.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class AddServerBlacklist : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata
    {
        public override void Up()
        {
            AddColumn("dbo.SystemConfig", "ServerBlacklist", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.SystemConfig", "ServerBlacklist");
        }

        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id
        {
            get { return "202211112304223_AddServerBlacklist"; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        private readonly ResourceManager Resources = new ResourceManager(typeof(AddServerBlacklist));
    }
}
