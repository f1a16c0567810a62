/*
 * Phases a call segment can be in, such as queued, ringing, talk, hold and work; Unknown is the
 * default.
 */
namespace MiVBCommon.DataObjects
{
    public enum SegmentType
    {
        Unknown,
        Queued,
        Ringing,
        Talk,
        Hold,
        WorkTimer,
        PrimHandling,
        SecHandling,
        Work,
        External,
        Business
    }
}
