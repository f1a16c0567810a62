/*
 * One timed piece of a Session, chained to its neighbours by id. PreviousSegment and NextSegment
 * store only the neighbour's SegmentId and resolve it again by searching the owning Session's
 * Segments list. Lookups therefore need Session to be set and the neighbour to be present in that
 * list.
 */
using System;

namespace MiVBCommon.DataObjects
{
    public class Segment
    {
        public Guid SegmentId { get; set; }

        public Session Session { get; set; }
        public Guid SessionId { get; set; }

        public int SegmentIndex { get; set; }

        public Guid? PreviousSegmentId { get; set; }
        public Segment PreviousSegment
        {
            get { return FindSegment(this.PreviousSegmentId); }
            // The setters store only the id, so assigning a segment from another session is not
            // checked.
            set { this.PreviousSegmentId = value?.SegmentId; }
        }

        public Guid? NextSegmentId { get; set; }
        public Segment NextSegment
        {
            get { return FindSegment(this.NextSegmentId); }
            set { this.NextSegmentId = value?.SegmentId; }
        }

        private Segment FindSegment(Guid? segmentId)
        {
            if (segmentId == null)
                return null;

            // Returns null when no segment in the list has that id; a null Session makes this
            // throw.
            return Session.Segments.Find(s => s.SegmentId == segmentId);
        }

        public SegmentType SegmentType { get; set; }

        public DateTime SegmentStartTime { get; set; }
        public DateTime SegmentEndTime { get; set; }

        public Segment() { }
        /// <summary>
        /// Makes a copy with a fresh sequential id in the same session. The neighbour links are
        /// resolved through origSeg's session and stored as ids. A null origSeg gives an Unknown
        /// segment with index 0, no neighbours, and both times set to the current UTC time.
        /// </summary>
        public Segment(Segment origSeg)
        {
            this.Session = origSeg?.Session;
            this.SegmentId = SqlGuidUtil.NewSequentialId();
            this.SegmentIndex = origSeg?.SegmentIndex ?? default(int);
            this.PreviousSegment = origSeg?.PreviousSegment;
            this.NextSegment = origSeg?.NextSegment;
            this.SegmentType = origSeg?.SegmentType ?? SegmentType.Unknown;
            this.SegmentStartTime = origSeg?.SegmentStartTime ?? AgentPluginCommon.DateTimeProvider.UtcNow;
            this.SegmentEndTime = origSeg?.SegmentEndTime ?? AgentPluginCommon.DateTimeProvider.UtcNow;
        }
    }
}
