/*
 * Wraps an SDK ACD agent feature event in this library's FeatureEvent type, copying the agent id
 * on top of the base feature fields.
 */
using MiTaiSdk;

namespace MiVBCommon.DataObjects.MiTAI
{
    public class AcdAgentFeatureEvent : FeatureEvent
    {
        public string AcdAgentId { get; set; }

        public AcdAgentFeatureEvent()
        {

        }

        public AcdAgentFeatureEvent(MiTaiSdk.DataObjects.AcdAgentFeatureEvent ev) : base(ev)
        {
            this.AcdAgentId = ev.AcdAgentId;
        }
    }
}
