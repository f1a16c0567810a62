/*
 * Converts an SDK call event into a mapped entity. The scalar call fields are copied across, and
 * each non-null SDK device becomes a Device that points back to this event. The call id is stored
 * as a signed short with an unsigned view on top of it, so the mapping uses _CallId while the rest
 * of the code uses CallId.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

using MiTaiSdk.DataObjects;

namespace MiVBCommon.DataObjects.MiTAI
{
    public class CallEvent : EventBase
    {
        /// <summary>
        /// Backing column for CallId, holding the same 16 bits read as a signed value.
        /// </summary>
        public short _CallId { get; set; }
        /// <summary>
        /// This unsigned view of _CallId is not mapped. In the default unchecked context, 40000 is
        /// stored as -25536 and reads back as 40000.
        /// </summary>
        [NotMapped]
        public ushort CallId
        {
            get
            {
                return (ushort)_CallId;
            }
            set
            {
                _CallId = (short)value;
            }
        }
        public MiTaiSdk.DataObjects.CallState State { get; set; }
        public MiTaiSdk.DataObjects.Cause Cause { get; set; }
        public int WorkTimerActive { get; set; }
        /// <summary>
        /// Pairs with Device.CallEvent, so each Device in this collection navigates back to this
        /// event.
        /// </summary>
        [InverseProperty("CallEvent")]
        public virtual ICollection<Device> Devices { get; set; }

        public string CurrentGlobalCallId { get; set; }
        public string PrimaryGlobalCallId { get; set; }
        public string SecondaryGlobalCallId { get; set; }
        public int ServiceType { get; set; }
        public string CallLegCallId { get; set; }

        public CallEvent()
        {

        }

        public CallEvent(string monitoredDevice, MiTaiSdk.DataObjects.CallEvent ev) : base(monitoredDevice, ev)
        {
            CallId = ev.CallId;
            State = ev.State;
            Cause = ev.Cause;
            WorkTimerActive = ev.WorkTimerActive;
            CurrentGlobalCallId = ev.CurrentGlobalCallId;
            PrimaryGlobalCallId = ev.PrimaryGlobalCallId;
            SecondaryGlobalCallId = ev.SecondaryGlobalCallId;
            ServiceType = ev.ServiceType;
            CallLegCallId = ev.CallLegCallId;

            // The index i given to each Device is its position in the SDK list before nulls are
            // dropped. For [a, null, c], the kept devices get indices 0 and 2.
            Devices = ev.Devices.Select((MiTaiSdk.DataObjects.Device d, int i) =>
            {
                if (d != null)
                {
                    return new MiVBCommon.DataObjects.MiTAI.Device(this, d, i);
                }

                return null;
            }).Where(d => d != null).ToList();
        }
    }
}
