/*
 * Copies an SDK activate-feature event into this library's FeatureEvent type. It adds the
 * make-busy code and the three transducer values to the shared feature fields, and the
 * parameterless constructor leaves all four at their defaults.
 */
using MiTaiSdk;

namespace MiVBCommon.DataObjects.MiTAI
{
    public class ActivateFeatureEvent : FeatureEvent
    {
        public int MakeBusyCode { get; set; }
        public MiTaiSdk.DataObjects.TransducerUsage TransducerUsage { get; set; }
        public MiTaiSdk.DataObjects.TransducerType TransducerType { get; set; }
        public MiTaiSdk.DataObjects.TransducerStatus TransducerStatus { get; set; }

        public ActivateFeatureEvent()
        {

        }

        /// <summary>
        /// The base constructor copies the shared feature fields first, and this body then takes
        /// the four extra values unchanged from the SDK event.
        /// </summary>
        public ActivateFeatureEvent(MiTaiSdk.DataObjects.ActivateFeatureEvent ev) : base(ev)
        {
            MakeBusyCode = ev.MakeBusyCode;
            TransducerStatus = ev.TransducerStatus;
            TransducerType = ev.TransducerType;
            TransducerUsage = ev.TransducerUsage;
        }
    }
}
