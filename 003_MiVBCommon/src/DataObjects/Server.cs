/*
 * One row per monitored server, keyed by address. It holds the last heartbeat seen on each feed
 * and an optional clock offset in minutes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiVBCommon.DataObjects
{
    [Table("Servers")]
    public class Server
    {
        [Key]
        public string ServerAddress { get; set; }

        public DateTime? LastSMDRHeartbeat { get; set; }
        public DateTime? LastACDHeartbeat { get; set; }
        public DateTime? LastMiTaiHeartbeat { get; set; }

        public long? TimeOffsetMins { get; set; }

        /// <summary>
        /// Null when no offset is stored; otherwise it is the stored minutes as a TimeSpan, so 90
        /// gives 01:30:00. This property is not mapped.
        /// </summary>
        [NotMapped]
        public TimeSpan? TimeOffset
        {
            get
            {
                return TimeOffsetMins == null ? (TimeSpan?)null : TimeSpan.FromMinutes(TimeOffsetMins.Value);
            }
        }

        public Server() { }
        /// <summary>
        /// Stamps only the SMDR heartbeat, with the current UTC time, and leaves the ACD and MiTAI
        /// heartbeats null.
        /// </summary>
        public Server(string serverAddress)
        {
            this.ServerAddress = serverAddress;
            this.LastSMDRHeartbeat = AgentPluginCommon.DateTimeProvider.UtcNow;
        }
    }
}
