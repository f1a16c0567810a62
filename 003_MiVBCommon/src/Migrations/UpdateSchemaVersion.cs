/*
 * Up and Down are both empty, so applying or reverting this migration alters no tables.
 */
namespace MiVBCommon.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class UpdateSchemaVersion : DbMigration
    {
        public override void Up()
        {
        }
        
        public override void Down()
        {
        }
    }
}
