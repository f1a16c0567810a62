/*
 * Adds five nullable string columns to the SystemConfig table: a primary server address, plus MiVB
 * and MiCollab user names and passwords. Down drops them in the reverse order.
 */
namespace MiVBCommon.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class AddCredentialInfo : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.SystemConfig", "PrimaryServerAddress", c => c.String());
            AddColumn("dbo.SystemConfig", "MiVBUsername", c => c.String());
            AddColumn("dbo.SystemConfig", "MiVBPassword", c => c.String());
            AddColumn("dbo.SystemConfig", "MiCollabUsername", c => c.String());
            AddColumn("dbo.SystemConfig", "MiCollabPassword", c => c.String());
        }
        
        /// <summary>
        /// Rolling back drops these columns, so any addresses and credentials stored in them are
        /// lost.
        /// </summary>
        public override void Down()
        {
            DropColumn("dbo.SystemConfig", "MiCollabPassword");
            DropColumn("dbo.SystemConfig", "MiCollabUsername");
            DropColumn("dbo.SystemConfig", "MiVBPassword");
            DropColumn("dbo.SystemConfig", "MiVBUsername");
            DropColumn("dbo.SystemConfig", "PrimaryServerAddress");
        }
    }
}
