/*
 * Persists one raw SMDR line the same way RawACDEvent does, but without an event type and with a
 * link to the parsed SMDREvent. The shorter constructors chain to the four-argument one, using the
 * current local time and a zero offset as defaults.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using AgentPluginCommon;

namespace MiVBCommon.DataObjects
{
    [Table("RawSMDREvents")]
    public class RawSMDREvent : RawRecord
    {
        public virtual SMDREvent SMDREvent { get; set; }

        public RawSMDREvent()
        {
        }

        /// <summary>
        /// Leaves ServerAddress null. SMDREvent(string) uses this constructor, so those events
        /// carry no server and no offset.
        /// </summary>
        public RawSMDREvent(string rawEvent)
            : this(null, rawEvent, DateTime.Now, default(TimeSpan))
        {
        }

        public RawSMDREvent(
            string serverAddress,
            string rawEvent)
            : this(serverAddress, rawEvent, DateTime.Now, default(TimeSpan))
        {
        }

        public RawSMDREvent(
            string serverAddress,
            string rawEvent,
            TimeSpan timeOffset)
            : this(serverAddress, rawEvent, DateTime.Now, timeOffset)
        {
        }

        public RawSMDREvent(
            string serverAddress,
            string rawEvent,
            DateTime createdDate,
            TimeSpan timeOffset)
        {
            this.ServerAddress = serverAddress;

            this.Record = rawEvent;
            this.CreatedDate = createdDate;
            // Local or Unspecified values are converted as local time, while a Utc-kind value
            // passes through unchanged.
            this.CreatedDateUTC = createdDate.ToUniversalTime();
            // Partial minutes are dropped toward zero, so 150 seconds becomes 2.
            this.TimeOffsetMins = (long)timeOffset.TotalMinutes;
        }
    }
}
