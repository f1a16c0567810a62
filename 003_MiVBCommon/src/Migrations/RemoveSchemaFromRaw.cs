namespace MiVBCommon.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class RemoveSchemaFromRaw : DbMigration
    {
        // Adding separate idle-sliced data in sep protocol events didn't actually cause much
        // additional bloat when it goes through SQL compression in the raw acd table (the Event Data column)
        // Additionally, adding a separate SchemaVersion field actually made things worse since the GUID for
        // InvalidOperation states then became unique, thus no longer getting compressed in SQL.
        // So, to save space, we remove that column from the raw table
        public override void Up()
        {
            // Any values stored here are lost; Down cannot bring them back.
            DropColumn("dbo.RawACDEvents", "SchemaVersion");
            DropColumn("dbo.BadSMDREvents", "SchemaVersion");
            DropColumn("dbo.RawSMDREvents", "SchemaVersion");
        }
        
        public override void Down()
        {
            // Restores only the columns, not the dropped values, so every row gets a default
            // SchemaVersion.
            AddColumn("dbo.RawSMDREvents", "SchemaVersion", c => c.Long(nullable: false));
            AddColumn("dbo.BadSMDREvents", "SchemaVersion", c => c.Long(nullable: false));
            AddColumn("dbo.RawACDEvents", "SchemaVersion", c => c.Long(nullable: false));
        }
    }
}
