/*
 * Adds a nullable ServerAddress column to raw ACD and SMDR event rows and removes LastACDHeartbeat
 * from SystemConfig; Down undoes these steps in reverse order.
 */
namespace MiVBCommon.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddedServerAddress : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.RawACDEvents", "ServerAddress", c => c.String());
            AddColumn("dbo.RawSMDREvents", "ServerAddress", c => c.String());
            DropColumn("dbo.SystemConfig", "LastACDHeartbeat");
        }
        
        public override void Down()
        {
            // The column comes back as a nullable DateTime with no data.
            AddColumn("dbo.SystemConfig", "LastACDHeartbeat", c => c.DateTime());
            DropColumn("dbo.RawSMDREvents", "ServerAddress");
            DropColumn("dbo.RawACDEvents", "ServerAddress");
        }
    }
}
