/*
 * Persists one raw ACD line together with its server, optional event type and creation stamps. Its
 * navigation properties link it to whichever parsed event was built from it. The shorter
 * constructors all chain into the five-argument one, which fills in the current local time and a
 * zero offset when they are not given.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiVBCommon.DataObjects
{
    [Table("RawACDEvents")]
    public class RawACDEvent : RawRecord
    {
        public virtual ACDEvent ACDEvent { get; set; }
        public virtual PathReportEvent PathReportEvent { get; set; }
        public virtual GroupReportEvent GroupReportEvent { get; set; }

        public ACDEventType? EventType { get; set; }

        public RawACDEvent()
        {
        }

        /// <summary>
        /// Used for lines with no known server, so ServerAddress stays null.
        /// </summary>
        public RawACDEvent(string rawEvent, ACDEventType? eventType)
            : this(null, eventType, rawEvent, DateTime.Now, default(TimeSpan))
        {
        }

        public RawACDEvent(
            string serverAddress,
            ACDEventType? eventType,
            string rawEvent)
            : this(serverAddress, eventType, rawEvent, DateTime.Now, default(TimeSpan))
        {
        }

        public RawACDEvent(
            string serverAddress,
            ACDEventType? eventType,
            string rawEvent,
            TimeSpan timeOffset)
            : this(serverAddress, eventType, rawEvent, DateTime.Now, timeOffset)
        {
        }

        public RawACDEvent(
            string serverAddress,
            ACDEventType? eventType,
            string rawEvent,
            DateTime createdDate,
            TimeSpan timeOffset)
        {
            this.ServerAddress = serverAddress;

            this.EventType = eventType;
            this.Record = rawEvent;
            this.CreatedDate = createdDate;
            // ToUniversalTime leaves a Utc-kind value unchanged and treats Local or Unspecified
            // values as local time.
            this.CreatedDateUTC = createdDate.ToUniversalTime();
            // The cast truncates partial minutes toward zero, so an offset of 90 seconds stores 1
            // and an offset of -90 seconds stores -1.
            this.TimeOffsetMins = (long)timeOffset.TotalMinutes;
        }
    }
}
