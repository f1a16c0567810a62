// Stand-in for the telephony SDK, which can't be had here. It holds only the event types and
// members that the project's code reads (worked out from its callers), as plain settable data.
using System;
using System.Collections.Generic;

namespace MiTaiSdk.DataObjects
{
    public class Event
    {
        public EventType Type { get; set; }
        public uint Serial { get; set; }
        public DateTime Time { get; set; }
        public IntPtr MonitorHandle { get; set; }
        public int IcpId { get; set; }
        public int ObjectId { get; set; }
        public int DataLost { get; set; }
        public DateTimeOffset PbxTime { get; set; }
    }

    public class CallEvent : Event
    {
        public ushort CallId { get; set; }
        public CallState State { get; set; }
        public Cause Cause { get; set; }
        public int WorkTimerActive { get; set; }
        public int ServiceType { get; set; }
        public string CurrentGlobalCallId { get; set; }
        public string PrimaryGlobalCallId { get; set; }
        public string SecondaryGlobalCallId { get; set; }
        public string CallLegCallId { get; set; }
        public IEnumerable<Device> Devices { get; set; }
    }

    public class MonitorStateEvent : Event
    {
        public uint CallId { get; set; }
        public CallState State { get; set; }
        public Cause Cause { get; set; }
    }

    public class FeatureEvent : Event
    {
        public Number DeviceNumber { get; set; }
        public int State { get; set; }
        public Feature Feature { get; set; }
    }

    public class AcdAgentFeatureEvent : FeatureEvent
    {
        public string AcdAgentId { get; set; }
    }

    public class ActivateFeatureEvent : FeatureEvent
    {
        public int MakeBusyCode { get; set; }
        public TransducerStatus TransducerStatus { get; set; }
        public TransducerType TransducerType { get; set; }
        public TransducerUsage TransducerUsage { get; set; }
    }

    public class UserIdFeatureEvent : FeatureEvent
    {
        public Number UserDn { get; set; }
        public Number RegDn { get; set; }
        public UserType UserType { get; set; }
    }
}
