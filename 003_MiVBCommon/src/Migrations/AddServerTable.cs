/*
 * Adds a Servers table keyed by server address, and drops it on rollback.
 */
namespace MiVBCommon.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddServerTable : DbMigration
    {
        public override void Up()
        {
            // The key column is non-null and capped at 128 characters so it can be the primary
            // key; both timestamps are nullable and may stay empty.
            CreateTable(
                "dbo.Servers",
                c => new
                    {
                        ServerAddress = c.String(nullable: false, maxLength: 128),
                        FirstSeen = c.DateTime(),
                        LastReport = c.DateTime(),
                    })
                .PrimaryKey(t => t.ServerAddress);
            
        }
        
        public override void Down()
        {
            DropTable("dbo.Servers");
        }
    }
}
