/*
 * Common base for stored raw log lines. It holds a database-generated id, the source server, the
 * line text, local and UTC creation stamps, and the clock offset in whole minutes.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiVBCommon.DataObjects
{
    public abstract class RawRecord
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        public string ServerAddress { get; set; }

        public string Record { get; set; }

        public DateTime CreatedDate { get; set; }

        public DateTime CreatedDateUTC { get; set; }

        public long TimeOffsetMins { get; set; }

        /// <summary>
        /// Computed from TimeOffsetMins and not mapped, so only the minutes column is stored.
        /// </summary>
        [NotMapped]
        public TimeSpan TimeOffset { get { return TimeSpan.FromMinutes(TimeOffsetMins); } }
    }
}
