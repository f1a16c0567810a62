/*
 * Replaces the single PrimaryServerAddress column in SystemConfig with separate MiVB and MiCollab
 * server address columns.
 */
namespace MiVBCommon.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class UpdateServerNames : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.SystemConfig", "MiVBServerAddress", c => c.String());
            AddColumn("dbo.SystemConfig", "MiCollabServerAddress", c => c.String());
            // Dropping the old column loses its values, because nothing here copies them into the
            // new columns.
            DropColumn("dbo.SystemConfig", "PrimaryServerAddress");
        }
        
        public override void Down()
        {
            AddColumn("dbo.SystemConfig", "PrimaryServerAddress", c => c.String());
            DropColumn("dbo.SystemConfig", "MiCollabServerAddress");
            DropColumn("dbo.SystemConfig", "MiVBServerAddress");
        }
    }
}
