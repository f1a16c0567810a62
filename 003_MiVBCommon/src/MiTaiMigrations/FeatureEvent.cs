namespace MiVBCommon.MiTaiMigrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class FeatureEvent : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata
    {
        public override void Up()
        {
            AddColumn("dbo.FeatureEvents", "State", c => c.Int(nullable: false));
            AddColumn("dbo.FeatureEvents", "Number", c => c.String());
            AddColumn("dbo.FeatureEvents", "Number_TrunkNumber", c => c.String());
            AddColumn("dbo.FeatureEvents", "Number_NumberType", c => c.Int());
            AddColumn("dbo.FeatureEvents", "Number_NetworkNumber", c => c.String());
            AddColumn("dbo.FeatureEvents", "Number_MainDn", c => c.String());
            AddColumn("dbo.FeatureEvents", "Number_SubDn", c => c.String());
            AddColumn("dbo.FeatureEvents", "Feature", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.FeatureEvents", "Feature");
            DropColumn("dbo.FeatureEvents", "Number_SubDn");
            DropColumn("dbo.FeatureEvents", "Number_MainDn");
            DropColumn("dbo.FeatureEvents", "Number_NetworkNumber");
            DropColumn("dbo.FeatureEvents", "Number_NumberType");
            DropColumn("dbo.FeatureEvents", "Number_TrunkNumber");
            DropColumn("dbo.FeatureEvents", "Number");
            DropColumn("dbo.FeatureEvents", "State");
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id
        {
            get { return "202307062239252_FeatureEvent"; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(FeatureEvent));
    }
}
