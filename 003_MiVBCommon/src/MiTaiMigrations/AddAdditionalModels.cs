namespace MiVBCommon.MiTaiMigrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class AddAdditionalModels : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata
    {
        public override void Up()
        {
            AddColumn("dbo.FeatureEvents", "AcdAgentId", c => c.String());
            AddColumn("dbo.FeatureEvents", "MakeBusyCode", c => c.Int());
            AddColumn("dbo.FeatureEvents", "TransducerUsage", c => c.Int());
            AddColumn("dbo.FeatureEvents", "TransducerType", c => c.Int());
            AddColumn("dbo.FeatureEvents", "TransducerStatus", c => c.Int());
            AddColumn("dbo.FeatureEvents", "UserDn", c => c.String());
            AddColumn("dbo.FeatureEvents", "RegDn", c => c.String());
            AddColumn("dbo.FeatureEvents", "UserType", c => c.Int());
            AddColumn("dbo.FeatureEvents", "Discriminator", c => c.String(nullable: false, maxLength: 128));
        }
        
        public override void Down()
        {
            DropColumn("dbo.FeatureEvents", "Discriminator");
            DropColumn("dbo.FeatureEvents", "UserType");
            DropColumn("dbo.FeatureEvents", "RegDn");
            DropColumn("dbo.FeatureEvents", "UserDn");
            DropColumn("dbo.FeatureEvents", "TransducerStatus");
            DropColumn("dbo.FeatureEvents", "TransducerType");
            DropColumn("dbo.FeatureEvents", "TransducerUsage");
            DropColumn("dbo.FeatureEvents", "MakeBusyCode");
            DropColumn("dbo.FeatureEvents", "AcdAgentId");
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id
        {
            get { return "202307141729407_AddAdditionalModels"; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(AddAdditionalModels));
    }
}
