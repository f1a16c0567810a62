/*
 * Schema migration that adds eleven underscore-prefixed columns to CallEvents, Devices,
 * FeatureEvents and MonitorStateEvents, and removes them on rollback. The Entity Framework
 * migrator identifies this step by the Id and Target snapshot in the companion partial class.
 */
namespace MiVBCommon.MiTaiMigrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AddUnsignedProperties : DbMigration
    {
        /// <summary>
        /// Nine columns are non-nullable; the two trunk-number columns use Int() without a nullable
        /// argument, so they allow nulls.
        /// </summary>
        public override void Up()
        {
            AddColumn("dbo.CallEvents", "_CallId", c => c.Short(nullable: false));
            AddColumn("dbo.CallEvents", "_Serial", c => c.Int(nullable: false));
            AddColumn("dbo.Devices", "_Number_TrunkNumber", c => c.Int());
            AddColumn("dbo.Devices", "_DataType", c => c.Int(nullable: false));
            AddColumn("dbo.Devices", "_CallId", c => c.Short(nullable: false));
            AddColumn("dbo.Devices", "_TrunkNumber_TrunkNumber", c => c.Int());
            AddColumn("dbo.Devices", "_RingGroupLgmr", c => c.Short(nullable: false));
            AddColumn("dbo.Devices", "_RingGroupMode", c => c.Short(nullable: false));
            AddColumn("dbo.FeatureEvents", "_Serial", c => c.Int(nullable: false));
            // This _CallId is an int, while the same-named columns in CallEvents and Devices are
            // Short.
            AddColumn("dbo.MonitorStateEvents", "_CallId", c => c.Int(nullable: false));
            AddColumn("dbo.MonitorStateEvents", "_Serial", c => c.Int(nullable: false));
        }
        
        /// <summary>
        /// Drops exactly the columns Up added, in reverse order, losing any data stored in them.
        /// </summary>
        public override void Down()
        {
            DropColumn("dbo.MonitorStateEvents", "_Serial");
            DropColumn("dbo.MonitorStateEvents", "_CallId");
            DropColumn("dbo.FeatureEvents", "_Serial");
            DropColumn("dbo.Devices", "_RingGroupMode");
            DropColumn("dbo.Devices", "_RingGroupLgmr");
            DropColumn("dbo.Devices", "_TrunkNumber_TrunkNumber");
            DropColumn("dbo.Devices", "_CallId");
            DropColumn("dbo.Devices", "_DataType");
            DropColumn("dbo.Devices", "_Number_TrunkNumber");
            DropColumn("dbo.CallEvents", "_Serial");
            DropColumn("dbo.CallEvents", "_CallId");
        }
    }
}
