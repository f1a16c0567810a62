/*
 * Creates and removes the Entity Framework 6 schema for four event tables that hold call, device,
 * feature and monitor-state records. Up builds the tables and links Devices to CallEvents through
 * a nullable foreign key. Down undoes this in reverse dependency order, removing the key and its
 * index before the tables. Each table has its own auto-incrementing long key, and every time field
 * is stored as an integer rather than a date type.
 */
namespace MiVBCommon.MiTaiMigrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class InitialMigration : DbMigration
    {
        /// <summary>
        /// Runs when the migration is applied. CallEvents is created before Devices because the
        /// Devices foreign key must point at a table that already exists.
        /// </summary>
        public override void Up()
        {
            CreateTable(
                "dbo.CallEvents",
                c => new
                    {
                        EventId = c.Long(nullable: false, identity: true),
                        DialString = c.String(),
                        CallIDString = c.String(),
                        ConfID = c.String(),
                        ConfNum = c.String(),
                        IPMonitorNum = c.String(),
                        StartTime = c.Int(nullable: false),
                        Code = c.Int(nullable: false),
                        SubCode = c.Int(nullable: false),
                        DateTime = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.EventId);
            
            // EventId here is nullable, so a device row can exist without a parent call event. The
            // index on it speeds up finding all devices of one call. RetCode and ErrorCode are
            // smallint columns.
            CreateTable(
                "dbo.Devices",
                c => new
                    {
                        EventDeviceId = c.Long(nullable: false, identity: true),
                        DeviceType = c.Int(nullable: false),
                        DeviceId = c.String(),
                        DevState = c.Int(nullable: false),
                        DeviceName = c.String(),
                        DriverId = c.Int(nullable: false),
                        RetCode = c.Short(nullable: false),
                        ErrorCode = c.Short(nullable: false),
                        User = c.String(),
                        UserName = c.String(),
                        UserNumber = c.String(),
                        CallerNumber = c.String(),
                        ANI_Number = c.String(),
                        CS_Number = c.String(),
                        LAN_IP = c.String(),
                        DialString = c.String(),
                        CallIDString = c.String(),
                        CS_State = c.Int(nullable: false),
                        CloseType = c.String(),
                        CallTime = c.Int(nullable: false),
                        EventId = c.Long(),
                    })
                .PrimaryKey(t => t.EventDeviceId)
                .ForeignKey("dbo.CallEvents", t => t.EventId)
                .Index(t => t.EventId);
            
            // FeatureEvents and MonitorStateEvents have no keys to other tables, so their place
            // among the creates does not matter.
            CreateTable(
                "dbo.FeatureEvents",
                c => new
                    {
                        EventId = c.Long(nullable: false, identity: true),
                        IPMonitorNum = c.String(),
                        Code = c.Int(nullable: false),
                        DateTime = c.Int(nullable: false),
                        StartTime = c.Int(nullable: false),
                        CallIDString = c.String(),
                        TransType = c.Int(nullable: false),
                        TransID = c.Int(nullable: false),
                        EventType = c.Int(nullable: false),
                        EventReason = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.EventId);
            
            // User is an integer here, unlike the string User column in Devices. DevState and
            // CS_State are smallint here but int in Devices.
            CreateTable(
                "dbo.MonitorStateEvents",
                c => new
                    {
                        EventId = c.Long(nullable: false, identity: true),
                        User = c.Int(nullable: false),
                        DevState = c.Short(nullable: false),
                        CS_State = c.Short(nullable: false),
                        DeviceName = c.String(),
                        DFlags = c.Int(nullable: false),
                        User_Type = c.Int(nullable: false),
                        State_Code = c.Int(nullable: false),
                        DateTime = c.Int(nullable: false),
                        Time_Sec = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.EventId);
            
        }
        
        /// <summary>
        /// Runs on rollback and reverses Up, so the database returns to the schema it had before
        /// this migration.
        /// </summary>
        public override void Down()
        {
            // The foreign key is removed first so that no constraint ties Devices to CallEvents
            // when the tables are dropped. The index on the same column goes next.
            DropForeignKey("dbo.Devices", "EventId", "dbo.CallEvents");
            DropIndex("dbo.Devices", new[] { "EventId" });
            DropTable("dbo.MonitorStateEvents");
            DropTable("dbo.FeatureEvents");
            // Devices is dropped before CallEvents, the table it referenced.
            DropTable("dbo.Devices");
            DropTable("dbo.CallEvents");
        }
    }
}
