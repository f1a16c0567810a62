/*
 * Creates the ConfigSnapshotRecords table on upgrade and drops it on rollback, so reverting
 * discards every stored snapshot.
 */
namespace MiVBCommon.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddConfigSnapshotRecords : DbMigration
    {
        public override void Up()
        {
            // Id is a database-generated long identity and both timestamps are required, while
            // Config and ServerAddress are unbounded nullable strings.
            CreateTable(
                "dbo.ConfigSnapshotRecords",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SnapshotTime = c.DateTime(nullable: false),
                        ConfigTime = c.DateTime(nullable: false),
                        Config = c.String(),
                        ServerAddress = c.String(),
                    })
                .PrimaryKey(t => t.Id);
            
        }
        
        public override void Down()
        {
            DropTable("dbo.ConfigSnapshotRecords");
        }
    }
}
