/*
 * Stores a call state change of a monitored device, adding call id, state and cause to EventBase;
 * the caller supplies the monitored device name.
 */
using MiTaiSdk.DataObjects;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace MiVBCommon.DataObjects.MiTAI
{
    public class MonitorStateEvent : EventBase
    {
        /// <summary>
        /// CallId is 32-bit here, unlike Device's 16-bit CallId; values above int.MaxValue are
        /// stored as negative ints and restored by the uint cast.
        /// </summary>
        public int _CallId { get; set; }
        [NotMapped]
        public uint CallId
        {
            get => (uint)_CallId;
            set => _CallId = (int)value;
        }
        public CallState State { get; set; }
        public Cause Cause { get; set; }

        /**
         * Creates an empty MonitorStateEvent for serialization purposes.
         */
        public MonitorStateEvent()
        {
        }

        /**
         * <summary>
         * Create a MonitorStateEvent instance from a Sdk.MonitorStateEvent instance.
         * </summary>
         */
        public MonitorStateEvent(string monitoredDevice, MiTaiSdk.DataObjects.MonitorStateEvent ev) : base(monitoredDevice, ev)
        {
            this.CallId = ev.CallId;
            this.State = ev.State;
            this.Cause = ev.Cause;
        }
    }
}
