/*
 * Stores a feature event. The event's device number serves both as the monitored device given to
 * EventBase and as the Number columns, and the feature and its state are copied alongside.
 */
using MiTaiSdk.DataObjects;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace MiVBCommon.DataObjects.MiTAI
{
    public class FeatureEvent : EventBase
    {
        public int State { get; set; }
        public string Number { get; set; }
        public string Number_TrunkNumber { get; set; }
        public MiTaiSdk.DataObjects.NumberType? Number_NumberType { get; set; }
        public string Number_NetworkNumber { get; set; }
        public string Number_MainDn { get; set; }
        public string Number_SubDn { get; set; }
        public Feature Feature { get; set; }

        /**
         * Creates an empty FeatureEvent for serialization purposes.
         */
        public FeatureEvent()
        {
        }
        
        /**
         * Create a FeatureEvent instance from a Sdk.FeatureEvent instance.
         */
        public FeatureEvent(MiTaiSdk.DataObjects.FeatureEvent ev) : base(ev.DeviceNumber?.Value, ev)
        {
            this.State = ev.State;
            // If DeviceNumber is null, MonitoredDevice and every Number column are null.
            this.Number = ev.DeviceNumber?.Value;
            this.Number_NetworkNumber = ev.DeviceNumber?.NetworkNumber;
            // Unlike Device, the trunk number is kept as text: 12 becomes "12", and a null trunk
            // number stays null.
            this.Number_TrunkNumber = ev.DeviceNumber?.TrunkNumber?.ToString();
            this.Number_NumberType = ev.DeviceNumber?.NumberType;
            this.Number_MainDn = ev.DeviceNumber?.MainDn;
            this.Number_SubDn = ev.DeviceNumber?.SubDn;
            this.Feature = ev.Feature;
        }
    }
}
