/*
 * Links one call to one event, and equality uses only CallId and EventId, ignoring the Call
 * reference.
 */
namespace MiVBCommon.DataObjects
{
	public class CallEventRelation
	{
		public Call Call { get; set; }
		public string CallId { get; set; }
		public long EventId {get; set;}
	
		public override bool Equals(object obj)
		{
			CallEventRelation other = obj as CallEventRelation;
			return other != null && other.EventId == EventId && other.CallId == CallId;
		}

		public override int GetHashCode()
		{
			// A null CallId hashes as 0, which matches Equals.
			return (CallId?.GetHashCode() ?? 0) * 33 ^ EventId.GetHashCode();
		}

	}
}
