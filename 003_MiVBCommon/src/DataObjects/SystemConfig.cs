/*
 * The single system configuration row. It holds the server connection settings, per-feed disable
 * switches, heartbeat stamps, an SMDR cutoff date, and the schema version recorded for each event
 * type. Both constructors fix Id to ConfigId, so every instance addresses the same row.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using AgentPluginCommon;

namespace MiVBCommon.DataObjects
{
    [Table("SystemConfig")]
    public class SystemConfig
    {
        /// <summary>
        /// The fixed key of the only configuration row.
        /// </summary>
        public const int ConfigId = 1;

        public int Id { get; set; }

        public string ServerName { get; set; }

        public string MiVBServerAddress { get; set; }
        public string MiVBUsername { get; set; }
        public string MiVBPassword { get; set; }

        public string MiCollabServerAddress { get; set; }
        public string MiCollabUsername { get; set; }
        public string MiCollabPassword { get; set; }

        public string MiXmlServiceAddress { get; set; }

        public string ServerBlacklist { get; set; }

        public bool DisableSMDREvents { get; set; }
        public bool DisableACDEvents { get; set; }
        public bool DisableMiTaiEvents { get; set; }

        public DateTime? LastHeartbeat { get; set; }
        public DateTime? LastMiTaiHeartbeat { get; set; }
        public DateTime? SMDRCutoffDate { get; set; }

        public long CurrentSMDREventSchema { get; set; }
        public long CurrentACDEventSchema { get; set; }
        public long CurrentPathReportEventSchema { get; set; }
        public long CurrentGroupReportEventSchema { get; set; }

        public SystemConfig()
        {
            this.Id = ConfigId;
        }

        /// <summary>
        /// Seeds a new configuration. Both heartbeats get the current UTC time, the SMDR cutoff
        /// gets a fixed UTC date, and each schema field copies the matching event class's
        /// CurrentSchemaVersion. The three disable switches keep their default of false, so all
        /// feeds start enabled.
        /// </summary>
        public SystemConfig(string serverName)
            : this()
        {
            this.ServerName = serverName;
            this.LastHeartbeat = DateTimeProvider.UtcNow;
            this.LastMiTaiHeartbeat = DateTimeProvider.UtcNow;
            this.SMDRCutoffDate = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            this.CurrentSMDREventSchema = SMDREvent.CurrentSchemaVersion;
            this.CurrentACDEventSchema = ACDEvent.CurrentSchemaVersion;
            this.CurrentPathReportEventSchema = PathReportEvent.CurrentSchemaVersion;
            this.CurrentGroupReportEventSchema = GroupReportEvent.CurrentSchemaVersion;
        }
    }
}
