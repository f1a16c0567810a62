// Stand-in for the telephony SDK, which can't be had here. It holds only the device, number and
// name types and members that the project's code reads (worked out from its callers).

namespace MiTaiSdk.DataObjects
{
    public class Device
    {
        public Number Number { get; set; }
        public uint DataType { get; set; }
        public Name Name { get; set; }
        public string DialedDigits { get; set; }
        public string AdvisoryMessage { get; set; }
        public ushort CallId { get; set; }
        public string SuitePilotNumber { get; set; }
        public string LineAppearance { get; set; }
        public short NumberPrivacy { get; set; }
        public short NamePrivacy { get; set; }
        public Name SuitePilotName { get; set; }
        public string PersonalRingGroupNumber { get; set; }
        public Name PersonalRingGroupName { get; set; }
        public string TrunkOutpulsedDigits { get; set; }
        public string ExtHostDeskUserDn { get; set; }
        public Name PeerName { get; set; }
        public string PeerId { get; set; }
    }

    public class ExternalDevice : Device
    {
        public Name TrunkName { get; set; }
        public Number TrunkNumber { get; set; }
        public int CallingLineCategory { get; set; }
    }

    public class InternalDevice : Device
    {
        public ushort RingGroupLgmr { get; set; }
        public ushort RingGroupMode { get; set; }
        public string TwinName { get; set; }
        public string TwinNumber { get; set; }
    }

    public class Number
    {
        public string Value { get; set; }
        public string NetworkNumber { get; set; }
        public string MainDn { get; set; }
        public string SubDn { get; set; }
        public uint? TrunkNumber { get; set; }
        public NumberType? NumberType { get; set; }
    }

    public class Name
    {
        public string Value { get; set; }
    }
}
