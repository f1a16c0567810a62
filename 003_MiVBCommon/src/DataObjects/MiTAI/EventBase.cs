/*
 * Holds the columns shared by every stored monitor event; FeatureEvent and MonitorStateEvent
 * inherit it and fill it through its second constructor. That constructor copies the SDK event,
 * keeping the unsigned serial in a signed column and splitting PbxTime into a local time plus an
 * offset in minutes.
 */
using AgentPluginCommon;
using MiTaiSdk.DataObjects;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace MiVBCommon.DataObjects.MiTAI
{
    public class EventBase
    {
        /**
         * These later get unified into the CallEvents table, by adding an ID column.
         */
        [Key]
        public long EventId { get; set; }

        public string MonitoredDevice { get; set; }
        public EventType Type { get; set; }
        /// <summary>
        /// Signed column for Serial; the uint wrapper reinterprets the bits in both directions.
        /// </summary>
        public int _Serial { get; set; }
        [NotMapped]
        public uint Serial
        {
            get => (uint)_Serial;
            set => _Serial = (int)value;
        }

        public DateTime Time { get; set; }
        [NotMapped]
        public UtcDateTime TimeUTC { get => MiVBUtil.Universalize<EventBase>(this, e => e.Time); }

        public long MonitorHandle { get; set; }
        public int IcpId { get; set; }
        public int ObjectId { get; set; }
        public int DataLost { get; set; }
        public DateTime PbxTime { get; set; }
        public int PbxTimeOffset { get; set; }

        /**
         * Creates an empty EventBase for serialization purposes.
         */
        public EventBase()
        {
        }

        /**
         * Create an EventBase instance from a Sdk.Event instance.
         */
        public EventBase(string monitoredDevice, Event ev)
        {
            this.MonitoredDevice = monitoredDevice;

            this.Type = ev.Type;
            this.Serial = ev.Serial;
            // Time is sanitized against UtcNow but PbxTime against local Now, so the two use
            // different reference clocks.
            this.Time = MiVBUtil.SanitizeDateTime(ev.Time, DateTimeProvider.UtcNow);

            this.MonitorHandle = ev.MonitorHandle.ToInt64();
            this.IcpId = ev.IcpId;
            this.ObjectId = ev.ObjectId;
            this.DataLost = ev.DataLost;
            this.PbxTime = MiVBUtil.SanitizeDateTime(ev.PbxTime.DateTime, DateTimeProvider.Now);
            // TotalMinutes is cast to int, dropping any fraction: an offset of +05:30 gives 330,
            // and -03:30 gives -210.
            this.PbxTimeOffset = (int)ev.PbxTime.Offset.TotalMinutes;
        }

    }
}
